/*
 * User record filled by AccessDao.AuthUser and sent by UserAddUpdate; IsActive is a string, which
 * the queries compare against 'Y'.
 */
namespace ERPService.Entity
{
    public class UserLogin
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public string IsActive { get; set; }
    }
}
