/*
 * Translates between the API's PaymentModel and the stored Payment entity and passes each read and
 * write to the payment repository. Each write checks that the repository returned a record with a
 * non-blank Id. If it did not, the write logs an error and throws a CustomException with status
 * 500. InsertPaymentDetails acts as an upsert keyed on the payment reference id.
 * UpdatePaymentStatus inserts or updates depending on whether the order already has payments.
 */
using EvmeTo.ExceptionHandling;
using EvmeTo.Models;
using EvmeTo.Repository.Mongo.Entities;
using EvmeTo.Repository.Mongo.Interfaces;
using EvmeTo.Services.Interfaces;
using EvmeTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeTo.Services
{
    public class PaymentService : IPaymentService
    {
        private readonly IPaymentRepository _paymentRepository;

        public PaymentService(IPaymentRepository paymentRepository)
        {
            _paymentRepository = paymentRepository;
        }

        public async Task<IEnumerable<PaymentModel>> GetPaymentDetailsOfAnOrder(string orderId)
        {
            var paymentEntities = await _paymentRepository.GetPaymentDetailsOfAnOrder(orderId);
            // Select is lazy, so the mapping runs only when the caller enumerates the result.
            return paymentEntities.Select(GetPaymentModel);
        }

        public async Task<PaymentModel> GetPaymentDetails(string paymentId)
        {
            var paymentEntity = await _paymentRepository.GetPaymentDetails(paymentId);
            // A null entity from the repository maps to a null model instead of throwing.
            return GetPaymentModel(paymentEntity);
        }

        public async Task<IEnumerable<PaymentModel>> GetPaymentDetailsOfABag(int bagId)
        {
            var paymentEntities = await _paymentRepository.GetPaymentDetailsOfABag(bagId);
            return paymentEntities.Select(GetPaymentModel);
        }

        public async Task<IEnumerable<PaymentModel>> GetPayments(DateTime? fromDateTime, DateTime? toDateTime)
        {
            var paymentEntities = await _paymentRepository.GetPayments(fromDateTime, toDateTime);
            return paymentEntities.Select(GetPaymentModel);
        }

        public async Task<PaymentModel> InsertPaymentDetails(PaymentModel paymentModel)
        {
            Logger.LogInfo($"Fetching payment details using payment reference id {paymentModel.PaymentReferenceId}");
            // The reference id decides whether this call inserts a new record or merges into an
            // existing one.
            Payment paymentDataFromDb = await _paymentRepository.GetPaymentDetailsUsingReferenceId(paymentModel.PaymentReferenceId);

            if (paymentDataFromDb == null)
            {
                Logger.LogInfo($"Inserting payment details for {paymentModel.PaymentReferenceId}");
                // GetPaymentEntity parses the status text, so a missing or unreadable status
                // throws before anything is written.
                paymentDataFromDb = await _paymentRepository.InsertPaymentDetails(GetPaymentEntity(paymentModel));
            }
            else
            {
                Logger.LogInfo($"Updating payment details as data already exists for Payment Reference Id:{paymentModel.PaymentReferenceId}");
                // Stored values win here. Details, amount and origin come from the request only
                // where the stored one is null or zero, and other fields such as status stay as
                // stored.
                paymentDataFromDb.PaymentDetails = paymentDataFromDb.PaymentDetails ?? paymentModel.PaymentDetails;
                // For example, a stored amount of 0 with 25.5 in the request becomes 25.5, while a
                // stored 10 stays 10.
                paymentDataFromDb.TransactionAmount = paymentDataFromDb.TransactionAmount == 0.0f ? paymentModel.TransactionAmount : paymentDataFromDb.TransactionAmount;
                paymentDataFromDb.PaymentOrigin = paymentDataFromDb.PaymentOrigin ?? paymentModel.PaymentOrigin;
                paymentDataFromDb.UpdatedAt = DateTime.UtcNow;
                // The stored type is kept when the request has none, when the request's name
                // differs from the stored name ignoring case, or when it is not an exact enum
                // name. Only otherwise is it parsed. For example, a stored Unknown with "unknown"
                // in the request fails the case-sensitive TryParse and stays Unknown.
                paymentDataFromDb.PaymentType =
                    (string.IsNullOrEmpty(paymentModel.PaymentType)
                    || (!paymentDataFromDb.PaymentType.ToString().Equals(paymentModel.PaymentType, StringComparison.InvariantCultureIgnoreCase)
                        || !Enum.TryParse(typeof(PaymentType), paymentModel.PaymentType, out _))) ?
                    paymentDataFromDb.PaymentType : Enum.Parse<PaymentType>(paymentModel.PaymentType);

                paymentDataFromDb = await _paymentRepository.UpdatePaymentDetails(paymentDataFromDb);
            }

            // A record that comes back null or without an Id counts as a failed write and is
            // reported as a 500.
            if (paymentDataFromDb != null && !string.IsNullOrWhiteSpace(paymentDataFromDb.Id))
            {
                return GetPaymentModel(paymentDataFromDb);
            }
            else
            {
                Logger.LogError($"Service or Database failure, Could not insert payment for Bag {paymentModel.BagId}");
                throw new CustomException(500, $"Service or Database failure,  Could not insert payment for Bag {paymentModel.BagId}");
            }
        }

        public async Task<PaymentModel> UpdatePaymentDetails(PaymentModel paymentModel)
        {
            Logger.LogInfo($"Updating payment details for Id: {paymentModel.Id}, Order Id: {paymentModel.OrderId}");
            // The entity is built from the model alone, with no merge with stored values, and
            // GetPaymentEntity copies neither CreatedAt nor UpdatedAt.
            var payment = GetPaymentEntity(paymentModel);
            var updatedPayment = await _paymentRepository.UpdatePaymentDetails(payment);
            if (updatedPayment != null && !string.IsNullOrWhiteSpace(updatedPayment.Id))
            {
                Logger.LogInfo($"Successfully updated payment details for {updatedPayment.Id}");
                return GetPaymentModel(updatedPayment);
            }
            else
            {
                Logger.LogError($"Service or Database failure, Could not update payment details for {paymentModel.Id}");
                throw new CustomException(500, $"Service or Database failure, Could not update payment details for {paymentModel.Id}");
            }
        }

        /// <summary>
        /// Sets the status and reference id of the payment stored for the order, or inserts the
        /// model when the order has none.
        /// </summary>
        public async Task<PaymentModel> UpdatePaymentStatus(PaymentModel paymentModel)
        {
            var paymentList = await _paymentRepository.GetPaymentDetailsOfAnOrder(paymentModel.OrderId);

            Payment payment;
            // A null result and an empty list are both treated as an order without payments.
            if (paymentList == null || !paymentList.Any())
            {
                payment = GetPaymentEntity(paymentModel);
                payment = await _paymentRepository.InsertPaymentDetails(payment);
            }
            else
            {
                // The full entity is passed on, and the repository decides which stored record it
                // matches and which fields change.
                payment = await _paymentRepository.UpdatePaymentStatus(GetPaymentEntity(paymentModel));
            }

            if (payment != null && !string.IsNullOrWhiteSpace(payment.Id))
            {
                return GetPaymentModel(payment);
            }
            else
            {
                Logger.LogError($"Service or Database failure, Could not perform requested action");
                throw new CustomException(500, $"Service or Database failure, Could not perform requested action");
            }
        }

        /// <summary>
        /// Returns null for a null model. Status is parsed ignoring case, and a value Enum.Parse
        /// cannot read throws. A null or empty type becomes PaymentType.Unknown, while a non-empty
        /// unreadable type throws.
        /// </summary>
        private static Payment GetPaymentEntity(PaymentModel model)
        {
            if (model == null) return null;
            return new Payment()
            {
                BagId = model.BagId,
                Id = model.Id,
                OrderId = model.OrderId,
                PaymentDetails = model.PaymentDetails,
                PaymentStatus = (PaymentStatus)Enum.Parse(typeof(PaymentStatus), model.PaymentStatus, true),
                PaymentType = string.IsNullOrEmpty(model.PaymentType) ? PaymentType.Unknown : (PaymentType)Enum.Parse(typeof(PaymentType), model.PaymentType, true),
                PaymentReferenceId = model.PaymentReferenceId,
                PaymentOrigin = model.PaymentOrigin,
                TransactionAmount = model.TransactionAmount,
            };
        }

        /// <summary>
        /// Enums are returned as their names. The timestamps, which GetPaymentEntity does not set,
        /// are copied back to the model.
        /// </summary>
        private static PaymentModel GetPaymentModel(Payment entity)
        {
            if (entity == null) return null;
            return new PaymentModel()
            {
                BagId = entity.BagId,
                Id = entity.Id,
                OrderId = entity.OrderId,
                PaymentDetails = entity.PaymentDetails,
                PaymentStatus = entity.PaymentStatus.ToString(),
                PaymentType = entity.PaymentType.ToString(),
                PaymentReferenceId = entity.PaymentReferenceId,
                PaymentOrigin = entity.PaymentOrigin,
                TransactionAmount = entity.TransactionAmount,
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt,
            };
        }
    }
}
