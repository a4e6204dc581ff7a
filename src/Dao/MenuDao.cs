/*
 * Reads menu items from menu_items as DataTables, either alone or with one role's rights. It
 * changes items through the database functions menu_item_addupdate and menu_remove on the db
 * connection, which must be set first.
 */
using System;
using PgConn;
using System.Data;
using ERPService.Entity;

namespace ERPService.Dao
{
    public class MenuDao
    {
 
        public ClsPgConn db { get; set; }

        public DataTable GetMenuItemList()
        {
            // COALESCE turns a null parent_id into 0, so top-level items carry parent 0 rather
            // than DBNull.
            string sql = @"
                            select 
	                             mm.id
	                            ,COALESCE(mm.parent_id,0) as parent_id
	                            ,mm.seq_no
	                            ,mm.caption
	                            ,mm.dll_name
	                            ,mm.module_name
	                            ,mm.icon
                            from menu_items mm
                           ";

            try
            {

                return db.execSQL(sql);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        
        public DataTable GetMenuItemByRoleId(int RoleId)
        {
            // Every menu item, with the role's rights on it ('N', read as false, where it has none).
            string sql = @"
                            select 
	                             mm.id
	                            ,COALESCE(mm.parent_id,0) as parent_id
	                            ,mm.seq_no
	                            ,mm.caption
	                            ,mm.dll_name
	                            ,mm.module_name
	                            ,mm.icon
	                            ,COALESCE(ra.allow_view,'N') as allow_view
	                            ,COALESCE(ra.allow_save,'N') as allow_save
	                            ,COALESCE(ra.allow_edit,'N') as allow_edit
	                            ,COALESCE(ra.allow_delete,'N') as allow_delete
	                            ,COALESCE(ra.allow_print,'N') as allow_print
                            from menu_items mm
                            left join role_access ra on mm.id = ra.menu_item_id and ra.role_id = @1
                            ";

            try
            {

                // RoleId fills the @1 placeholder as a parameter, not as text spliced into the
                // SQL.
                return db.execSQL(sql, RoleId);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public void MenuAddUpdate(MenuData menu)
        {
            try
            {

                // Arguments go in by position, so their order must match the function's
                // parameters; seq_no is not among them.
                db.execUpdate("menu_item_addupdate", menu.Id, menu.ParentId, menu.Caption, menu.DllName
                              , menu.ModuleName, menu.Icon);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string MenuDelete(int MenuId)
        {
            try
            {
                // The function's scalar result is returned as text; a null result would make
                // ToString throw NullReferenceException.
                return db.execScalar("menu_remove", MenuId).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }


}
