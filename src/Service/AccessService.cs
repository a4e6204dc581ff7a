/*
 * Exposes AccessDao operations for users, roles, menu rights, report headers, parameters, raw SQL
 * and audit logs. Each instance builds one ClsPgConn from AppFactory's connection string and
 * shares it with its AccessDao. Most methods pass straight through and rethrow. RoleAccessUpdate
 * alone wraps its call in a transaction and commits only when the DAO returns blank text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ERPService.Dao;
using ERPService.Entity;
using System.Data;
using ERPService.Utils;
using PgConn;

namespace ERPService.Service
{
    public class AccessService
    {
        /// <summary>
        /// Shared with accDao, so the transaction that RoleAccessUpdate begins and ends is on the
        /// same connection the DAO uses.
        /// </summary>
        ClsPgConn db;
        AccessDao accDao;

        public AccessService()
        {
            try
            {
                // Any failure building the connection or DAO is rethrown from the constructor, so
                // no half-made service is returned.
                db = new ClsPgConn(AppFactory.GetDbCnnString());
               
                accDao = new AccessDao();
                accDao.db = db;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public DataTable GetAccessMenuBaseOnRoleId(int roleId)
        {
            try
            {
                return accDao.GetAccessMenuBaseOnRoleId(roleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetAccessMenuByRoleId(int roleId)
        {
            try
            {
                return accDao.GetAccessMenuByRoleId(roleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetUserLoginList()
        {
            try
            {
                return accDao.GetUserLoginList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UserLogin AuthUser(string un, string pwd)
        {
            try
            {
                return accDao.AuthUser(un, pwd);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string UserAddUpdate(UserLogin user)
        {
            try
            {
                return accDao.UserAddUpdate(user);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void RemoveUser(int userId)
        {
            try
            {
                accDao.RemoveUser(userId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public DataTable GetRoleList()
        {
            try
            {
                return accDao.GetRoleList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string RoleAccessUpdate(List<RolePermission> rpList)
        {
            // Begun before the try, so if beginTransaction itself throws, no rollback is
            // attempted.
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;
            try
            {
                strResult = accDao.RoleAccessUpdate(rpList);
                // A blank or whitespace-only string means success and commits. Any other text is
                // treated as an error message, rolled back and returned to the caller. A null
                // result makes Trim throw, which lands in the catch and rolls back.
                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;

            }
            catch (Exception ex)
            {
                // Rolls back before rethrowing so the connection is not left inside an open
                // transaction.
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable GetHeaderReport()
        {
            try
            {
                return accDao.GetHeaderReport();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string CstoreValueByParamCode(string prmCode)
        {
            try
            {
                return accDao.CstoreValueByParamCode(prmCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes caller-built SQL text and its parameter array to the DAO unchanged.
        /// </summary>
        public DataTable ExecSql4Report(string sql, object[] prm)
        {
            try
            {
                return accDao.ExecSql4Report(sql, prm);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ExecSqlUpdate(string sql, object[] prm)
        {
            try
            {
                accDao.ExecSqlUpdate(sql, prm);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public void AuditLogSave(AuditLog log)
        {
            try
            {
                accDao.AuditLogSave(log);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }





    }
}
