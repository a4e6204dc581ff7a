/*
 * Holds one product's master data: codes, name and type, three separate price fields, unit and
 * container references, minimum and starting stock as ints, and two unit cost values, HppUnit and
 * HppUnitReal, which nothing here relates to each other.
 */
namespace ERPService.Entity
{
    public class ProductMaster
    {
        public int  ProductId { get; set; }
        public string BarcodeNo { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string ProductTypeCode { get; set; }
        public string ProductTypeName { get; set; }
        public decimal Price { get; set; }
        public decimal PriceGrosir { get; set; }
        public decimal PriceRetail { get; set; }
        public int UomId { get; set; }
        public string ContainerCode { get; set; }
        public int StokMin { get; set; }
        public int QtyAwal { get; set; }
        public decimal HppUnit { get; set; }
        public decimal HppUnitReal { get; set; }
    }
}
