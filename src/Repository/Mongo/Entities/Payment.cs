/*
 * MongoDB document for one payment, read and written by PaymentRepository.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace EvmeTo.Repository.Mongo.Entities
{
    public partial class Payment
    {
        /// <summary>
        /// Id is a string in C# but stored as a BSON ObjectId in _id, so it must be a 24-character
        /// hex string; UpdatePaymentDetails parses it the same way.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        public int BagId { get; set; }
        public string OrderId { get; set; }
        public float TransactionAmount { get; set; }
        public string PaymentReferenceId { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public string PaymentDetails { get; set; }
        public System.DateTime CreatedAt { get; set; }
        public System.DateTime UpdatedAt { get; set; }
        public string PaymentOrigin { get; set; }
    }
}
