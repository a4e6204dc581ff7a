/*
 * Holds one supplier's id, code, name and contact fields, with no behavior of its own.
 */
namespace ERPService.Entity
{
    public class Supplier
    {
        public int SupplierId { get; set; }
        public string SupplierCode { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Telp { get; set; }
        public string Email { get; set; }
    }
}
