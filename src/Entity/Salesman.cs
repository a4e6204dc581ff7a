/*
 * Holds one salesman's id, name and contact fields as plain settable properties.
 */
namespace ERPService.Entity
{
    public class Salesman
    {
        public int SalesmanId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string NoHp { get; set; }
        public string Email { get; set; }
    }
}
