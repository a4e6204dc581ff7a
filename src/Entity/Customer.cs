/*
 * Holds one customer's identifying and contact fields as plain settable properties, with IsAutoID
 * a bool flag that defaults to false.
 */
namespace ERPService.Entity
{
    public class Customer
    {
        public int CustomerId { get; set; }
        public string CustomerCode { get; set; }
        public string Name { get; set; }
        public string PersonName { get; set; }
        public string Address { get; set; }
        public string Telp { get; set; }
        public string Email { get; set; }
        public bool IsAutoID { get; set; }
    }
}
