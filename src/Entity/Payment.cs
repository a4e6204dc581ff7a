/*
 * Holds one payment against an invoice for a customer; Amount and PaidCash are separate decimals,
 * and PayDate and TglJatuhTempo are strings whose format depends on the code that fills them.
 */
namespace ERPService.Entity
{
    public class Payment
    {
        public long PaymentId { get; set; }
        public long InvoiceId { get; set; }
        public long CustomerId { get; set; }
        public string PayRefNo { get; set; }
        public string PayDate { get; set; }
        public string PayGroup { get; set; }
        public string PayMethodTypeCode { get; set; }
        public decimal Amount { get; set; }
        public decimal PaidCash { get; set; }
        public string Remarks { get; set; }
        public string NamaPembayar { get; set; }
        public string TglJatuhTempo { get; set; }
        public int CreateBy { get; set; }
    }
}
