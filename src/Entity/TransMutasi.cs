/*
 * One stock movement line: a product, a Gudang code, an IOFlag string and a quantity, with unit
 * and total cost and price stored side by side; nothing here derives the totals from Qty.
 */
namespace ERPService.Entity
{
    public class TransMutasi
    {
        public int  ProductId { get; set; }
        public string TransDate { get; set; }
        public string IOFlag { get; set; }
        public string GudangCode { get; set; }
        public string TransTypeCode { get; set; }
        public long RefTransId { get; set; }
        public int Qty { get; set; }
        public decimal UnitCost { get; set; }
        public decimal TotalCost { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
    }
}
