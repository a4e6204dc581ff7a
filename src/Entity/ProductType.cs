/*
 * Code-and-description pair for a product type, both plain strings.
 */
namespace ERPService.Entity
{
    public class ProductType
    {
        public string Kode { get; set; }
        public string Deskripsi { get; set; }
    }
}
