/*
 * Data access for payment documents in the DbContext.Payments MongoDB collection. Lookups filter
 * by order, bag, id, reference id or an UpdatedAt range; single-item lookups return null when
 * nothing matches. Inserts stamp CreatedAt and UpdatedAt, and the two update methods stamp
 * UpdatedAt and return the document as stored after the change, or null if the filter matched
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeTo.Repository.Mongo.Entities;
using EvmeTo.Repository.Mongo.Interfaces;
using MongoDB.Driver;

namespace EvmeTo.Repository.Mongo
{
    public class PaymentRepository : IPaymentRepository
    {
        private readonly DbContext _dbContext;

        public PaymentRepository(DbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns every payment of the order, or an empty list if there are none.
        /// </summary>
        public async Task<IEnumerable<Payment>> GetPaymentDetailsOfAnOrder(string orderId)
        {
            var paymentDetails = await _dbContext.Payments.FindAsync(x => x.OrderId == orderId);
            return await paymentDetails.ToListAsync();
        }

        /// <summary>
        /// FirstOrDefaultAsync gives null when no payment has this id.
        /// </summary>
        public async Task<Payment> GetPaymentDetails(string paymentId)
        {
            var paymentDetails = await _dbContext.Payments.FindAsync(x => x.Id == paymentId);
            return await paymentDetails.FirstOrDefaultAsync();
        }

        public async Task<IEnumerable<Payment>> GetPaymentDetailsOfABag(int bagId)
        {
            var paymentDetails = await _dbContext.Payments.FindAsync(x => x.BagId == bagId);
            return await paymentDetails.ToListAsync();
        }

        /// <summary>
        /// If several payments share a reference id, only the first one the server returns is given
        /// back; null when none match.
        /// </summary>
        public async Task<Payment> GetPaymentDetailsUsingReferenceId(string paymentReferenceId)
        {
            var paymentDetails = await _dbContext.Payments.FindAsync(x => x.PaymentReferenceId == paymentReferenceId);
            return await paymentDetails.FirstOrDefaultAsync();
        }

        /// <summary>
        /// Bounds on UpdatedAt are inclusive and either may be omitted: from alone gives UpdatedAt
        /// &gt;= from, to alone gives UpdatedAt &lt;= to. With both null no query runs and an empty
        /// list is returned.
        /// </summary>
        public async Task<IEnumerable<Payment>> GetPayments(DateTime? fromDateTime, DateTime? toDateTime)
        {
            IAsyncCursor<Payment> paymentDetails = null;
            if(fromDateTime.HasValue && toDateTime.HasValue)
            {
                paymentDetails = await _dbContext.Payments.FindAsync(x => x.UpdatedAt >= fromDateTime && x.UpdatedAt <= toDateTime);
            }
            else if(toDateTime.HasValue && !fromDateTime.HasValue)
            {
                paymentDetails = await _dbContext.Payments.FindAsync(x => x.UpdatedAt <= toDateTime);

            }
            else if(fromDateTime.HasValue && !toDateTime.HasValue)
            {
                paymentDetails = await _dbContext.Payments.FindAsync(x => x.UpdatedAt >= fromDateTime.Value);

            }
            if (paymentDetails == null)
            {
                return new List<Payment>();
            }
            return await paymentDetails.ToListAsync() ?? new List<Payment>();
        }

        /// <summary>
        /// Sets both timestamps to UTC now, overwriting any values the caller passed, and returns
        /// the same object after the insert.
        /// </summary>
        public async Task<Payment> InsertPaymentDetails(Payment payment)
        {
            payment.CreatedAt = DateTime.UtcNow;
            payment.UpdatedAt = DateTime.UtcNow;
            await _dbContext.Payments.InsertOneAsync(payment);
            return payment;
        }

        /// <summary>
        /// Overwrites the listed fields of the document whose _id is payment.Id; CreatedAt and
        /// PaymentReferenceId are left as stored. ObjectId.Parse throws if Id is not a valid
        /// ObjectId string.
        /// </summary>
        public async Task<Payment> UpdatePaymentDetails(Payment payment)
        {
            payment.UpdatedAt = DateTime.UtcNow;
            var filter = Builders<Payment>.Filter.Eq("_id", MongoDB.Bson.ObjectId.Parse(payment.Id));
            var updateDefinition = Builders<Payment>.Update.Set(p => p.OrderId, payment.OrderId)
                                                            .Set(p => p.PaymentDetails, payment.PaymentDetails)
                                                            .Set(p => p.BagId, payment.BagId)
                                                            .Set(p => p.PaymentStatus, payment.PaymentStatus)
                                                            .Set(p => p.PaymentType, payment.PaymentType)
                                                            .Set(p => p.PaymentOrigin, payment.PaymentOrigin)
                                                            .Set(p => p.TransactionAmount, payment.TransactionAmount)
                                                            .Set(p => p.UpdatedAt, payment.UpdatedAt);
            // ReturnDocument.After makes the call return the updated document; with no match it
            // returns null.
            var updatedPayment = await _dbContext.Payments.FindOneAndUpdateAsync(filter, updateDefinition, new FindOneAndUpdateOptions<Payment>() { ReturnDocument = ReturnDocument.After });
            return updatedPayment;
        }

        /// <summary>
        /// Filters by OrderId, not _id, and FindOneAndUpdate changes only one document, so when an
        /// order has several payments only the first match gets the new status and reference id.
        /// </summary>
        public async Task<Payment> UpdatePaymentStatus(Payment payment)
        {
            payment.UpdatedAt = DateTime.UtcNow;
            var filter = Builders<Payment>.Filter.Eq("OrderId", payment.OrderId);
            var updateDefinition = Builders<Payment>.Update.Set(p => p.PaymentStatus, payment.PaymentStatus)
                                                            .Set(p => p.PaymentReferenceId, payment.PaymentReferenceId)
                                                            .Set(p => p.UpdatedAt, payment.UpdatedAt);
            var updatedPayment = await _dbContext.Payments.FindOneAndUpdateAsync(filter, updateDefinition, new FindOneAndUpdateOptions<Payment>() { ReturnDocument = ReturnDocument.After });
            return updatedPayment;
        }
    }
}
