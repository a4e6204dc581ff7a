/*
 * Holds one invoice for posting: client, activity and invoice identifiers, dates kept as plain
 * strings, customer and salesman names, a day count in jt_days, and decimal figures for the
 * invoice amount, the paid amount and the balance.
 */
namespace ERPService.ApiEntity
{
    public class PostInvoice
    {
        public string client_id { get; set; }
        public long activity_id { get; set; }
        public long invoice_id { get; set; }
        public string invoice_no { get; set; }
        public string post_date { get; set; }
        public string post_type_code { get; set; }
        public string invoice_date { get; set; }
        public string customer_name { get; set; }
        public string salesman_name { get; set; }
        public int jt_days { get; set; }
        public string jt_date { get; set; }
        public decimal invoice_amount { get; set; }
        public decimal paid_amount { get; set; }
        public decimal invoice_balance { get; set; }
    }
}
