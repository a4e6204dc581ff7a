/*
 * Reads and writes user logins, roles, per-role menu access rights, store parameters and audit log
 * rows through the ClsPgConn in the db property. The caller must assign db before any method runs.
 * Each method builds a SQL string or a routine name and passes its arguments in the order of the
 * @1, @2 placeholders. It then returns the DataTable as given, or a value taken from its first
 * row. Every catch block rethrows the exception unchanged, so errors reach the caller with their
 * original stack.
 */
using System;
using System.Data;
using PgConn;
using System.Collections.Generic;
using ERPService.Entity;

namespace ERPService.Dao
{
    public class AccessDao
    {
        /// <summary>
        /// Scratch holder for the query text in AuthUser, GetUserLoginList and RemoveUser; each
        /// call overwrites it, so it carries nothing from one call to the next, and the local
        /// variables named SQL in other methods hide it.
        /// </summary>
        private string SQL;

        /// <summary>
        /// Must be assigned before any call, or the first db access throws NullReferenceException;
        /// the services shown set a DAO's db right after constructing it, so the DAO's statements
        /// run on the same connection the service begins and commits transactions on.
        /// </summary>
        public ClsPgConn db { get; set; }

        /// <summary>
        /// Finds an active, not removed user whose login equals the lowercased un and whose pwd
        /// equals pwd exactly as given; when nothing matches it still returns a UserLogin, with Id
        /// 0 and null strings, so callers must test Id or Login rather than null.
        /// </summary>
        public UserLogin AuthUser(string un, string pwd)
        {
            SQL = @"
                            select 
	                             un.id
	                            ,un.login
	                            ,un.pwd
	                            ,un.full_name
	                            ,un.role_id
	                            ,rl.role_name
	                            ,un.is_active
                            from user_login un
                            left join roles rl on un.role_id = rl.id
                            where
	                            un.login = @1
                            AND un.pwd = @2
                            AND un.remove_date IS NULL
                            AND un.is_active = 'Y'
                        ";

            // Created before the query so that the no-match path returns this default object
            // instead of null.
            UserLogin auth = new UserLogin();
           

            try
            {
                // un.ToLower() throws on a null un before any query runs; for example "Admin" is
                // searched as "admin", matching UserAddUpdate, which lowercases Login on save.
                DataTable rs = db.execSQL(SQL,un.ToLower(),pwd);
                // Only the first row is read; any further matches are ignored.
                if (rs.Rows.Count > 0)
                {
                    // The (int) casts need non-null integer values; a DBNull id or role_id would
                    // throw InvalidCastException, while a missing role from the left join gives a
                    // DBNull role_name, whose ToString is an empty string.
                    auth.Id = (int)rs.Rows[0]["id"];
                    auth.Login = rs.Rows[0]["login"].ToString();
                    auth.Password = rs.Rows[0]["pwd"].ToString();
                    auth.FullName = rs.Rows[0]["full_name"].ToString();
                    auth.RoleId = (int)rs.Rows[0]["role_id"];
                    auth.RoleName = rs.Rows[0]["role_name"].ToString();
                    auth.IsActive = rs.Rows[0]["is_active"].ToString();
                }
               
                return auth;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Lists users that are not removed, leaving out the login 'super'; is_active becomes a
        /// boolean that is true only for 'Y', so null or any other value reads as false.
        /// </summary>
        public DataTable GetUserLoginList()
        {
            SQL = @"
                            select 
	                             un.id
	                            ,un.login
	                            ,un.pwd
	                            ,un.full_name
	                            ,un.role_id
	                            ,rl.role_name
	                            ,CASE WHEN COALESCE(un.is_active,'N') = 'Y' THEN true ELSE false END is_active
                            from user_login un
                            left join roles rl on un.role_id = rl.id
                            WHERE 
                                un.remove_date IS NULL
                            AND un.login <> 'super'
                        ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns only the menu items this role may view: the CTE keeps role_access rows with
        /// allow_view true, and the inner join drops items without such a row, so the COALESCE
        /// calls only replace null flags inside kept rows; a null parent_id becomes 0, so top-level
        /// items have parent 0, and with no ORDER BY the row order is left to the database.
        /// </summary>
        public DataTable GetAccessMenuBaseOnRoleId(int roleId)
        {
            string sql = @"
                            WITH acl AS
                            (
                                SELECT 
                                     ra.id
                                    ,ra.role_id
                                    ,ra.menu_item_id
                                    ,ra.allow_view
                                    ,ra.allow_save
                                    ,ra.allow_edit
                                    ,ra.allow_delete
                                    ,ra.allow_print
                                FROM role_access ra
                                WHERE
                                    ra.role_id = @1 
                                AND ra.allow_view = true		
                            )

                            SELECT 
	                             mm.id
	                            ,COALESCE(mm.parent_id,0) as parent_id
	                            ,mm.seq_no
	                            ,mm.caption
	                            ,mm.dll_name
	                            ,mm.module_name
	                            ,mm.icon
	                            ,COALESCE(ra.allow_view,false) as allow_view
	                            ,COALESCE(ra.allow_save,false) as allow_save
	                            ,COALESCE(ra.allow_edit,false) as allow_edit
	                            ,COALESCE(ra.allow_delete,false) as allow_delete
	                            ,COALESCE(ra.allow_print,false) as allow_print
	                            ,'N' as is_edit
                            FROM menu_items mm
                            INNER JOIN acl ra on mm.id = ra.menu_item_id
                        ";
            

            try
            {
               return db.execSQL(sql, roleId);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns every menu item, whether or not the role has access. Because of the left join,
        /// an item with no role_access row for this role comes back with all five flags false. An
        /// item with two such rows appears twice. Unlike GetAccessMenuBaseOnRoleId, allow_view is
        /// not filtered.
        /// </summary>
        public DataTable GetAccessMenuByRoleId(int roleId)
        {
            string sql = @"
                            WITH acl as
                            (
                                select 
                                     ra.id
                                    ,ra.role_id
                                    ,ra.menu_item_id
                                    ,ra.allow_view
                                    ,ra.allow_save
                                    ,ra.allow_edit
                                    ,ra.allow_delete
                                    ,ra.allow_print
                                from role_access ra
                                where
                                ra.role_id = @1		
                            )

                            select 
                                 mm.id
                                ,COALESCE(mm.parent_id,0) as parent_id
                                ,mm.seq_no
                                ,mm.caption
                                ,mm.dll_name
                                ,mm.module_name
                                ,mm.icon
                                ,COALESCE(ra.allow_view,false) as allow_view
                                ,COALESCE(ra.allow_save,false) as allow_save
                                ,COALESCE(ra.allow_edit,false) as allow_edit
                                ,COALESCE(ra.allow_delete,false) as allow_delete
                                ,COALESCE(ra.allow_print,false) as allow_print
                                ,'N' as is_edit
                            from menu_items mm
                            left join acl ra on mm.id = ra.menu_item_id	
                         ";

            try
            {
                return db.execSQL(sql,roleId);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Soft-deletes a user by stamping remove_date with the current time; the row stays, but
        /// AuthUser and GetUserLoginList filter on remove_date IS NULL, so the user can no longer
        /// log in or be listed, and a repeat call only moves the date.
        /// </summary>
        public void RemoveUser(int userId)
        {
            SQL = "UPDATE user_login SET remove_date = NOW() WHERE id = @1";
            try
            {
                db.execUpdateSQL(SQL, userId);
            }
            catch (Exception) { throw; }
        }
        
        /// <summary>
        /// Puts a row with id 0 in front of the real roles, for use as the unselected choice; ORDER
        /// BY id keeps it first as long as real role ids are positive, e.g. roles 1 and 2 give rows
        /// 0, 1, 2.
        /// </summary>
        public DataTable GetRoleList()
        {
            string SQL = @"
                            select 0 as id, '==Pilih==' as role_name
                            union  all
                            select id, role_name from roles
                            order by id
                          ";

            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Passes the name user_addupdate with Id, lowercased Login, Password, FullName, RoleId and
        /// IsActive in that order, and returns the scalar result as a string; a null Login throws
        /// before the call, and a null scalar result would throw on ToString.
        /// </summary>
        public string UserAddUpdate(UserLogin user)
        {
            try
            {
                return db.execScalar("user_addupdate", user.Id, user.Login.ToLower(), user.Password, user.FullName, user.RoleId, user.IsActive).ToString();
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Makes one menu_role_access_update call per entry, in list order, with the five Acl
        /// flags. An entry with a null Acl throws NullReferenceException. This method begins no
        /// transaction. Whether earlier entries survive a failure mid-list depends on what the
        /// caller opened on db. An empty list writes nothing. Success returns an empty string,
        /// which is the success value the services test for.
        /// </summary>
        public string RoleAccessUpdate(List<RolePermission> rpList)
        {
            try
            {
                foreach (RolePermission  rp in rpList)
                {
                    db.execUpdate("menu_role_access_update"
                        , rp.RoleId
                        , rp.MenuId
                        , rp.Acl.AllowView
                        , rp.Acl.AllowSave
                        , rp.Acl.AllowEdit
                        , rp.Acl.AllowDelete
                        , rp.Acl.AllowPrint);
                }
                return string.Empty;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns one row built from scalar subqueries, so a param_code missing from cstore gives
        /// null in its column; in PostgreSQL a code stored more than once makes its subquery fail
        /// with a more-than-one-row error, and the logo is always taken from logo id 1.
        /// </summary>
        public DataTable GetHeaderReport()
        {
            string SQL = @"
                            SELECT 
	                              (SELECT param_value FROM cstore WHERE param_code = 'STORE_NAME') AS nama_toko
	                             ,(SELECT param_value FROM cstore WHERE param_code = 'STORE_ADDRESS') AS alamat
	                             ,(SELECT param_value FROM cstore WHERE param_code = 'STORE_PHONE') AS telp
	                             ,(SELECT param_value FROM cstore WHERE param_code = 'BANK_ACCOUNT_NO') AS bank_account_no
	                             ,(SELECT param_value FROM cstore WHERE param_code = 'BANK_ACCOUNT_OWNER') bank_account_owner
	                             ,(SELECT param_value FROM cstore WHERE param_code = 'ADM_GUDANG') AS adm_gudang
	                             ,(SELECT gambar FROM logo WHERE id = 1) AS logo
                            ";

            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns the first column of the first row as text, and an empty string both when no row
        /// matches and when param_value is null (DBNull.ToString() is empty), so callers can't tell
        /// these apart; LIMIT 1 without ORDER BY leaves the choice among duplicates to the
        /// database.
        /// </summary>
        public string CstoreValueByParamCode(string prmCode)
        {
            string sql = @"
	                      SELECT param_value FROM cstore WHERE param_code = @1
                          LIMIT 1  
                          ";
            try
            {
                DataTable rs = db.execSQL(sql, prmCode);
                if (rs.Rows.Count > 0)
                {
                    return rs.Rows[0][0].ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Runs caller-supplied SQL; a null prm selects the overload without arguments, and
        /// otherwise the array is handed on as the parameter list.
        /// </summary>
        public DataTable ExecSql4Report(string sql, object[] prm)
        {
            try
            {
                if (prm != null)
                {
                    return db.execSQL(sql, prm);
                }
                else
                {
                    return db.execSQL(sql);
                }
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// prm is passed on as given, null included; there is no null branch as in ExecSql4Report.
        /// </summary>
        public void ExecSqlUpdate(string sql, object[] prm)
        {
            try
            {
                 db.execUpdateSQL(sql, prm);
            }
            catch (Exception) { throw; }
        }

        public void AuditLogSave(AuditLog log)
        {
            try
            {
                string SQL = @"
                    INSERT INTO audit_log
                    (
                       create_at
                      ,log_type_code
                      ,content_log
                    )
                    VALUES (
                       NOW()
                      ,@1
                      ,@2
                    );
                ";
                db.execUpdateSQL(SQL, log.LogTypeCode, log.ContentLog);
            }
            catch (Exception) { throw; }
        }
    }
}
