/*
 * Holds fixed counter key strings, so one spelling is shared wherever a counter is referenced.
 */
namespace ERPService.Entity
{
    public static class CounterType
    {
        public const string CUSTOMER_CODE = "CUSTOMER_CODE";
        public const string SUPPLIER_CODE = "SUPPLIER_CODE";
        public const string PURCHASE_CODE = "PURCHASE_CODE";
        public const string PURCHASE_RETURN = "PURCHASE_RETURN";
        /// <summary>
        /// The three payment keys hold values that differ from their constant names, so a search
        /// for a stored key must use the string value.
        /// </summary>
        public const string PAY_MX = "PAYMENT_MX";
        public const string PAY_REFUND_TO_DEPOSIT = "PAYMENT_RFDPST";
        public const string PAY_REFUND_TO_CUSTOMER = "PAYMENT_RFCUST";
        public const string INVOICE_CODE = "INVOICE_CODE";
        public const string ADJUST_CODE = "ADJUST_CODE";
        public const string SALE_CODE = "SALE_CODE";
        public const string SALE_RETURN = "SALE_RETURN";
        public const string SHIPMENT_TRACKNO = "SHIPMENT_NO";

    }
}
