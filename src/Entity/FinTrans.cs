/*
 * Two plain data holders: FinTrans for one finance transaction, with a decimal Amount, an IOFlag
 * string and the creating user's id, and ReceivePayable for one payment against an invoice; dates
 * in both are strings.
 */
namespace ERPService.Entity
{
    public class FinTrans
    {
        public long TransId { get; set; }
        public string TransDate { get; set; }
        public string TransTypeCode { get; set; }
        public string IOFlag { get; set; }
        public string Remarks { get; set; }
        public decimal Amount { get; set; }
        public int CreateBy { get; set; }
    }
    public class ReceivePayable
    {
        public long InvoiceId { get; set; }
        public string SaleCode { get; set; }
        public string PayDate { get; set; }
        public string PayMethodCode { get; set; }
        public decimal PayAmount { get; set; }
    }
}
