/*
 * Adds amount, timing and audit fields to the partial Payment entity and defines numbered payment
 * type and status enums, each with Unknown as 0, so an unset enum value reads as Unknown.
 */
using System;

namespace EvmeTo.Repository.Mongo.Entities
{
    public partial class Payment
    {
        public string PaymentMode { get; set; }
        public DateTime InitiatedDateTime { get; set; }
        public DateTime? CompletedDateTime { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal SyvarexCommission { get; set; }
        public decimal PickerCommission { get; set; }
        public int CreatedBy { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        /// <summary>
        /// New instances start active unless set otherwise.
        /// </summary>
        public bool Active { get; set; } = true;
    }

    public enum PaymentType
    {
        Unknown = 0,
        Wallet = 1,
        Card = 2,
        NetBanking = 3,
        Upi = 4
    }

    public enum PaymentStatus
    {
        Unknown = 0,
        Initiated = 1,
        Success = 2,
        Failed = 3,
        VerificationFailed = 4
    }
}
