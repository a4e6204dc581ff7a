namespace ERPService.Entity
{
    /// <summary>
    /// Payment group codes. These differ from the CounterType values with the same member names, so
    /// the two must not be swapped.
    /// </summary>
    public static class PaymentGroupType
    {
        public const string PAY_MX = "MX";
        public const string PAY_REFUND_TO_DEPOSIT = "RF_DEPOSIT";//aayar kembali ke deposit customer
        public const string PAY_REFUND_TO_CUSTOMER = "RF_CUSTOMER";//bayar kembali tunai ke customer

    }
}
