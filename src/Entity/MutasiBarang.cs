/*
 * Carries a move of a quantity of one product from one Gudang code to another, with the on-hand
 * quantity, unit cost and creating user; quantities are int, while cost is decimal.
 */
namespace ERPService.Entity
{
    public class MutasiBarang
    {
        public long MutasiId { get; set; }
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string FromGudangCode { get; set; }
        public string FromGudangName { get; set; }
        public string ToGudangCode { get; set; }
        public string ToGudangName { get; set; }
        public int QtyStokOnHand { get; set; }
        public int QtyMutasi { get; set; }
        public decimal UnitCost { get; set; }
        public int CreateBy { get; set; }
    }
}
