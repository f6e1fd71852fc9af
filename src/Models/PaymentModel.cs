/*
 * Data-annotated payment model mirroring the Mongo Payment entity, but with PaymentStatus and
 * PaymentType as plain strings. BagId, OrderId and PaymentStatus carry [Required] for model
 * validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvmeTo.Models
{
    public class PaymentModel
    {
        public string Id { get; set; }
        [Required]
        public int BagId { get; set; }
        [Required]
        public string OrderId { get; set; }
        public float TransactionAmount { get; set; }
        public string PaymentReferenceId { get; set; }
        [Required]
        public string PaymentStatus { get; set; }
        public string PaymentType { get; set; }
        public string PaymentDetails { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string PaymentOrigin { get; set; }
    }
}
