/*
 * One role's AccessControl flags for one menu item; AccessDao.RoleAccessUpdate saves a list of
 * these.
 */
namespace ERPService.Entity
{
    public class RolePermission
    {
        public int MenuId { get; set; }
        public int RoleId { get; set; }
        public AccessControl Acl { get; set; }
    }
}
