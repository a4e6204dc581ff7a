/*
 * Pairs a product with a price and a discount for a given QtyLevel.
 */
namespace ERPService.Entity
{
    public class ProductPrice
    {
        public int  ProductId { get; set; }
        public decimal Price { get; set; }
        public int QtyLevel { get; set; }
        public decimal Diskon { get; set; }
    }
}
