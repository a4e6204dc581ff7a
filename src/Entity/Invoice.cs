/*
 * Invoice carries a sale's header values, with the customer nested as a Customer object that stays
 * null until set. InvoicePrintLog records one print of an invoice by a user. Sale date and due
 * date each appear twice, once as a string and once as a long timestamp, and nothing here keeps
 * the two in step. All amounts are decimal.
 */
namespace ERPService.Entity
{
    public class Invoice
    {
        public long SaleId { get; set; }
        public long InvoiceId { get; set; }
        public string SaleCode { get; set; }
        public string SaleDate { get; set; }
        public long SaleDateTs { get; set; }
        public Customer custData { get; set; }
        public string StatusTypeCode { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalRetur { get; set; }
        public decimal Discount { get; set; }
        public decimal ChargeAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal InvoiceBalance { get; set; }
        public long DueDateTs { get; set; }
        public string DueDate { get; set; }
        public string Remarks { get; set; }
        public string OperatorName { get; set; }
        public int CreateBy { get; set; }
    }

    public class InvoicePrintLog
    {
        public long InvoiceId { get; set; }
        public int PrintBy { get; set; }
        public string Remarks { get; set; }
        public int PrintCount { get; set; }
    }
}
