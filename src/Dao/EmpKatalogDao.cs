/*
 * Returns every row of a caller-named table or view, sorted by its first column, through the db
 * connection set by the caller.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using ERPService.Entity;

namespace ERPService.Dao
{
    public class EmpKatalogDao
    {
        private string SQL;
        public PgConn.ClsPgConn db { get; set; }

        public DataTable execSqlTableOrView(string viewName)
        {
            try
            {
                // A table name cannot be bound as a parameter, so it must match an identifier with
                // at most one schema prefix and dot. For example, "stock_view" and
                // "sales.stock_view" pass, while "stock view" or null raise ArgumentException,
                // which is caught and rethrown to the caller.
                if (viewName == null || !Regex.IsMatch(viewName, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
                    throw new ArgumentException("Invalid table or view name.", "viewName");

                return db.execSQL(string.Format("SELECT * FROM {0} ORDER BY 1", viewName));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
