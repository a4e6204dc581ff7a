/*
 * Lists, saves and deletes menu items through a MenuDao that shares this instance's connection.
 * Only MenuDelete wraps its call in a ReadCommitted transaction. It commits when the DAO returns
 * an empty or whitespace-only string, and rolls back on any other text or on an exception.
 */
using ERPService.Dao;
using ERPService.Entity;
using ERPService.Utils;
using PgConn;
using System;
using System.Data;

namespace ERPService.Service
{
    public class MenuService
    {
        private ClsPgConn db;
        private MenuDao menuDao;

        public MenuService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            menuDao = new MenuDao();
            menuDao.db = db;
        }

        public DataTable GetMenuItemList()
        {
            try
            {
                return menuDao.GetMenuItemList();
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Unlike MenuDelete, no transaction is begun and nothing is returned, so a failure shows
        /// only as an exception.
        /// </summary>
        public void MenuAddUpdate(MenuData menu)
        {
            try
            {
                menuDao.MenuAddUpdate(menu);
            }
            catch (Exception) { throw; }
        }
        
        public string MenuDelete(int MenuId)
        {
            string ret = string.Empty;
            // Begun after ret is set but before the try, so a failure in beginTransaction reaches
            // the caller without a rollback.
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                ret = menuDao.MenuDelete(MenuId);
                // As in EmpHistoryService, trimmed empty text commits, any message rolls back and
                // goes back to the caller, and a null result throws into the catch.
                if (ret.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return ret;
            }
            catch (Exception)
            {
                db.rollBackTrans();
                throw;
            }
        }
    }
}
