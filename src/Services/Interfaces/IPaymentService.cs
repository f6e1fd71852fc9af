using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeTo.Models;

namespace EvmeTo.Services.Interfaces
{
    /// <summary>
    /// Works on PaymentModel, while the repository works on Payment entities. The controller
    /// validates before calling. Inserts arrive with a non-zero BagId, a non-empty OrderId, a blank
    /// Id and a status. Updates arrive with the same fields but a non-blank Id. Status updates
    /// arrive with a reference id, a status and the route's OrderId. GetPayments never receives two
    /// null dates from the controller.
    /// </summary>
    public interface IPaymentService
    {
        /// <summary>
        /// Gets all the payments using the from and to date
        /// </summary>
        /// <param name="fromDateTime">From Date</param>
        /// <param name="toDateTime">To Date</param>
        /// <returns>IEnumerable of Payment details</returns>
        Task<IEnumerable<PaymentModel>> GetPayments(DateTime? fromDateTime, DateTime? toDateTime);
        /// <summary>
        /// Gets all the payments for a particular bag
        /// </summary>
        /// <param name="bagId"></param>
        /// <returns></returns>
        Task<IEnumerable<PaymentModel>> GetPaymentDetailsOfABag(int bagId);
        /// <summary>
        /// Gets all the payments for an order
        /// </summary>
        /// <param name="orderId">Order Id</param>
        /// <returns>Returns an IEnumerable of order</returns>
        Task<IEnumerable<PaymentModel>> GetPaymentDetailsOfAnOrder(string orderId);
        /// <summary>
        /// Gets the payment detail using the payment id
        /// </summary>
        /// <param name="paymentId"></param>
        /// <returns></returns>
        Task<PaymentModel> GetPaymentDetails(string paymentId);
        /// <summary>
        /// Inserts the payment info
        /// </summary>
        /// <param name="payment">Payment model</param>
        /// <returns>Returns the payment</returns>
        Task<PaymentModel> InsertPaymentDetails(PaymentModel payment);

        /// <summary>
        /// Updates the payment details
        /// </summary>
        /// <param name="payment">Payment model</param>
        /// <returns>Returns the updated payment details</returns>
        Task<PaymentModel> UpdatePaymentDetails(PaymentModel payment);

        /// <summary>
        /// Updates the payment status response
        /// </summary>
        /// <param name="paymentModel">Payment Model</param>
        /// <returns>Returns the payment response</returns>
        Task<PaymentModel> UpdatePaymentStatus(PaymentModel paymentModel);
    }
}
