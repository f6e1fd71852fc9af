/*
 * Exposes payment records over HTTP and hands every read and write to the injected
 * IPaymentService. Read actions turn a null or empty service result into 204 No Content and
 * otherwise return 200 with the result. Write actions check the PaymentModel body field by field
 * and throw CustomException with 400 and an error code at the first failure, so the check order
 * decides which error is reported when several fields are missing. Insert requires a blank Id and
 * update requires one; the status update takes its order id from the route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeTo.ExceptionHandling;
using EvmeTo.Models;
using EvmeTo.Services.Interfaces;
using EvmeTo.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace EvmeTo.Controllers
{
    /// <summary>
    /// The [controller] token becomes "Payment" (the class name minus "Controller"), so the literal
    /// "s" makes the base path api/Payments.
    /// </summary>
    [Route("api/[controller]s")]
    [ApiController]
    public class PaymentController : ControllerBase
    {
        /// <summary>
        /// This is the only data source for every action here; the controller holds no state of its
        /// own.
        /// </summary>
        private readonly IPaymentService _paymentService;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="paymentService"></param>
        public PaymentController(IPaymentService paymentService)
        {
            _paymentService = paymentService;
        }

        /// <summary>
        /// Gets all the payments using the from and to date
        /// </summary>
        /// <param name="fromDateTime">From Date</param>
        /// <param name="toDateTime">To Date</param>
        /// <returns>IEnumerable of Payment details</returns>
        [HttpGet]
        public async Task<ActionResult> GetAllAsync([FromQuery] DateTime? fromDateTime,
            [FromQuery] DateTime? toDateTime)
        {
            // Both dates missing would bring back all the data, which is not allowed
            if (!fromDateTime.HasValue && !toDateTime.HasValue)
            {
                // This fires only when both bounds are absent; with a single bound, the other
                // reaches the service as null.
                throw new CustomException(400, "Start and End dates are missing");
            }

            var serviceResponse = await _paymentService.GetPayments(fromDateTime, toDateTime);

            // A null result and an empty result are treated alike, so a range with no payments
            // gets 204 rather than an empty array.
            if (serviceResponse == null || !serviceResponse.Any())
            {
                return NoContent();
            }

            return Ok(serviceResponse);
        }

        /// <summary>
        /// Get payment details for a bag
        /// </summary>
        /// <param name="bagId"></param>
        /// <returns></returns>
        [HttpGet("Bags/{bagId}")]
        public async Task<IActionResult> GetPaymentDetailsForABagAsync([FromRoute] int bagId)
        {
            // The bag id is passed on without a range check, so 0 or a negative id reaches the
            // service.
            var serviceResponse = await _paymentService.GetPaymentDetailsOfABag(bagId);

            if (serviceResponse == null || !serviceResponse.Any())
            {
                return NoContent();
            }

            return Ok(serviceResponse);
        }

        /// <summary>
        /// Gets the payment details of an order
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [HttpGet("Orders/{orderId}")]
        public async Task<IActionResult> GetPaymentDetailsForAnOrderAsync([FromRoute] string orderId)
        {
            // The order id is not checked for blank values here; the service receives it as it
            // came from the route.
            var serviceResponse = await _paymentService.GetPaymentDetailsOfAnOrder(orderId);

            if (serviceResponse == null || !serviceResponse.Any())
            {
                return NoContent();
            }

            return Ok(serviceResponse);
        }

        /// <summary>
        /// Gets the payment detail using the payment id
        /// </summary>
        /// <param name="paymentId"></param>
        /// <returns></returns>
        [HttpGet("{paymentId}")]
        public async Task<IActionResult> GetPaymentDetailsAsync([FromRoute] string paymentId)
        {
            // This is a single record rather than a list, so null is the only case that maps to
            // 204.
            var serviceResponse = await _paymentService.GetPaymentDetails(paymentId);

            if (serviceResponse == null)
            {
                return NoContent();
            }

            return Ok(serviceResponse);
        }

        /// <summary>
        /// Inserts the payment detail to the Mongo DB
        /// </summary>
        /// <param name="payment">Payment model</param>
        /// <returns>Returns the inserted detail</returns>
        [HttpPost]
        public async Task<IActionResult> AddPaymentDetailsAsync([FromBody] PaymentModel payment)
        {
            // A BagId of 0 counts as missing.
            if (payment.BagId == 0)
            {
                Logger.LogInfo($"Bag Id is required to insert a payment for Order{payment.OrderId}");
                throw new CustomException(400, "Bag Id is required to insert a payment", "BAG_ID_REQUIRED");
            }

            // Only null or empty is rejected here, so an OrderId of " " passes, while Id and
            // PaymentStatus below are checked with IsNullOrWhiteSpace.
            if (string.IsNullOrEmpty(payment.OrderId))
            {
                Logger.LogInfo($"Order Id is required to insert a payment for Bag{payment.BagId}");
                throw new CustomException(400, "Order Id is required to insert a payment", "ORDER_ID_REQUIRED");
            }

            // A non-blank Id is rejected on insert; a whitespace-only Id counts as empty and
            // passes.
            if(!string.IsNullOrWhiteSpace(payment.Id))
            {
                Logger.LogInfo($"Payment Id should be empty for Bag{payment.BagId} and for Order {payment.OrderId}"); 
                throw new CustomException(400, "Payment Id should be empty", "PAYMENT_ID_SHOULD_BE_EMPTY");
            }

            if (string.IsNullOrWhiteSpace(payment.PaymentStatus))
            {
                Logger.LogInfo($"Payment status is empty for Bag {payment.BagId}");
                throw new CustomException(400, "Payment status is empty", "PAYMENT_STATUS_REQUIRED");
            }

            // This is reached only after all four checks pass; the service result is returned as
            // is.
            var serviceResponse = await _paymentService.InsertPaymentDetails(payment);

            Logger.LogInfo($"Completed insertion of payment info for Bag {payment.BagId}");

            return Ok(serviceResponse);
        }

        /// <summary>
        /// Updates the payment details
        /// </summary>
        /// <param name="payment">Payment model</param>
        /// <returns>Returns the updated payment details</returns>
        [HttpPatch]
        public async Task<IActionResult> UpdatePaymentDetailsAsync([FromBody] PaymentModel payment)
        {
            // These are the same four checks in the same order as insert, except that Id must now
            // be present.
            if (payment.BagId == 0)
            {
                Logger.LogInfo($"Bag Id is required to insert a payment for {payment.Id}");
                throw new CustomException(400, "Bag Id is required to insert a payment", "BAG_ID_REQUIRED");
            }

            if (string.IsNullOrEmpty(payment.OrderId))
            {
                Logger.LogInfo($"Order Id is required to insert a payment for {payment.Id}");
                throw new CustomException(400, "Order Id is required to insert a payment", "ORDER_ID_REQUIRED");
            }

            // This is the rule that separates update from insert: a blank Id is rejected here but
            // required on insert.
            if (string.IsNullOrWhiteSpace(payment.Id))
            {
                Logger.LogInfo($"Payment Id is required for {payment.Id}");
                throw new CustomException(400, "Payment Id is required", "PAYMENT_ID_REQUIRED");
            }

            if (string.IsNullOrWhiteSpace(payment.PaymentStatus))
            {
                Logger.LogInfo($"Payment status is required for {payment.Id}");
                throw new CustomException(400, "Payment status is required", "PAYMENT_STATUS_REQUIRED");
            }

            // The whole validated model is handed to the service.
            var updateResponse = await _paymentService.UpdatePaymentDetails(payment);

            Logger.LogInfo($"Completed updation of payment info for Payment id {payment.Id}");

            return Ok(updateResponse);
        }

        /// <summary>
        /// Updates the payment Response if any error happens
        /// </summary>
        /// <param name="orderId">Order Id</param>
        /// <param name="payment">Payment object</param>
        /// <returns>Returns the payments</returns>
        [HttpPut("{orderId}/UpdatePaymentStatus")]
        public async Task<IActionResult> UpdatePaymentStatusAsync([FromRoute] string orderId, [FromBody] PaymentModel payment)
        {
            // Only the reference id and the status are checked; BagId and Id in the body are not
            // validated on this route.
            if (string.IsNullOrWhiteSpace(payment.PaymentReferenceId))
            {
                throw new CustomException(400, "Payment Reference Id is required", "PAYMENT_REFERENCE_ID_REQUIRED");
            }

            if (string.IsNullOrWhiteSpace(payment.PaymentStatus))
            {
                throw new CustomException(400, "Payment status is required", "PAYMENT_STATUS_REQUIRED");
            }

            // The route value overwrites any OrderId sent in the body, so the URL alone decides
            // which order the status update targets.
            payment.OrderId = orderId;
            var updateResponse = await _paymentService.UpdatePaymentStatus(payment);

            return Ok(updateResponse);
        }
    }
}
