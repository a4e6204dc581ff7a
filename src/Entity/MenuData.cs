/*
 * MenuData matches one row of the AccessDao menu queries, with the five allow_* flags grouped into
 * an AccessControl; RolePermission reuses AccessControl to carry a role's flags for one menu item
 * back for saving.
 */
namespace ERPService.Entity
{
    public class MenuData
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Caption { get; set; }
        public string DllName { get; set; }
        public string ModuleName { get; set; }
        public string Icon { get; set; }
        public AccessControl Acl { get; set; }
    }

    public class AccessControl
    {
        public bool AllowView { get; set; }
        public bool AllowSave { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowPrint { get; set; }
    }
}
