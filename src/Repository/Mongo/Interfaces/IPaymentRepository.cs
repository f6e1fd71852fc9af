using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeTo.Repository.Mongo.Entities;

namespace EvmeTo.Repository.Mongo.Interfaces
{
    /// <summary>
    /// Works on stored Payment entities rather than PaymentModel. Lookup by PaymentReferenceId
    /// exists only at this level, not on IPaymentService. Either date given to GetPayments may be
    /// null, but the controller never passes both as null. UpdatePaymentStatus, when reached from
    /// the controller, always gets a non-blank reference id and status, with OrderId taken from the
    /// route.
    /// </summary>
    public interface IPaymentRepository
    {
        /// <summary>
        /// Gets all the payments using the from and to date
        /// </summary>
        /// <param name="fromDateTime">From Date</param>
        /// <param name="toDateTime">To Date</param>
        /// <returns>IEnumerable of Payment entities</returns>
        Task<IEnumerable<Payment>> GetPayments(DateTime? fromDateTime, DateTime? toDateTime);

        /// <summary>
        /// Gets all the payments for a particular bag
        /// </summary>
        /// <param name="bagId">Bag id</param>
        /// <returns>Returns a IEnumerable of payments</returns>
        Task<IEnumerable<Payment>> GetPaymentDetailsOfABag(int bagId);

        /// <summary>
        /// Gets all the payments for an order
        /// </summary>
        /// <param name="orderId">Order Id</param>
        /// <returns>Returns an IEnumerable of Payments</returns>
        Task<IEnumerable<Payment>> GetPaymentDetailsOfAnOrder(string orderId);
        /// <summary>
        /// Gets the payment details using the payment reference id
        /// </summary>
        /// <param name="paymentReferenceId">Payment reference id from PayU</param>
        /// <returns>Returns the payment details</returns>
        Task<Payment> GetPaymentDetailsUsingReferenceId(string paymentReferenceId);
        /// <summary>
        /// Gets the payment details using the id
        /// </summary>
        /// <param name="paymentId">Payment Id</param>
        /// <returns>Returns the payment details</returns>
        Task<Payment> GetPaymentDetails(string paymentId);

        /// <summary>
        /// Inserts the payment details.
        /// </summary>
        /// <param name="payment">Payment Entity</param>
        /// <returns>The saved payment detail</returns>
        Task<Payment> InsertPaymentDetails(Payment payment);

        /// <summary>
        /// Updates the payment details
        /// </summary>
        /// <param name="payment">Payment entity</param>
        /// <returns>Returns the updated payment</returns>
        Task<Payment> UpdatePaymentDetails(Payment payment);

        /// <summary>
        /// Payment status to be updated from callback
        /// </summary>
        /// <param name="payment">Payment entity</param>
        /// <returns>Returns the payment object</returns>
        Task<Payment> UpdatePaymentStatus(Payment payment);
    }
}
