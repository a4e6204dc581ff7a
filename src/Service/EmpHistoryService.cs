/*
 * Lists, saves and deletes an employee's history records of four kinds by delegating to an
 * EmpHistoryDao that shares this instance's ClsPgConn. The list methods pass straight through.
 * Each save and delete begins a ReadCommitted transaction on the shared connection and calls the
 * DAO. It commits only when the DAO's string is empty after trimming. Any other text is treated as
 * a message: the transaction is rolled back and the text is returned. On an exception it rolls
 * back and rethrows; only the AddUpdate methods and HstPendidikanDelete log the message first.
 */
using System;
using System.Data;
using PgConn;
using ERPService.Dao;
using ERPService.Entity;
using ERPService.Utils;

namespace ERPService.Service
{
    public class EmpHistoryService
    {
        /// <summary>
        /// Handed to hstDao in the constructor, so the DAO's statements run on the same connection
        /// this class begins, commits and rolls back.
        /// </summary>
        private ClsPgConn db;
        private EmpHistoryDao hstDao;
        /// <summary>
        /// Each instance creates its own connection from AppFactory.GetDbCnnString() and assigns it
        /// to the DAO before any method can be called.
        /// </summary>
        public EmpHistoryService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            hstDao = new EmpHistoryDao();
            hstDao.db = db;
        }

        /// <summary>
        /// Returns the DAO's table as is; reads begin no transaction.
        /// </summary>
        public DataTable HstPendidikanList(long empId)
        {
            try
            {
                return hstDao.HstPendidikanList(empId);
            }
            catch (Exception) { throw; }
        }

        public string HstPendidikanAddUpdate(HstPendidikan pddk)
        {
            // Begun before the try, so if beginTransaction itself throws, no rollback runs and the
            // exception goes straight to the caller.
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstPendidikanAddUpdate(pddk);
                // Empty or whitespace-only means success: "  " trims to empty and commits, while a
                // text such as "exists" rolls back and is returned; a null ret makes Trim throw,
                // which lands in the catch, rolls back and rethrows.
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
            catch (Exception er)
            {
                // Only the message is logged, prefixed with the method name; the bare throw below
                // keeps the original stack.
                AppFactory.Logger("HstPendidikanAddUpdate:"+er.Message);
                // Undoes whatever the DAO wrote before the failure, then rethrows.
                db.rollBackTrans();
                throw;
            }
        }

        /// <summary>
        /// Same commit-on-empty rule as the save, applied to deleting one history row by its id.
        /// </summary>
        public string HstPendidikanDelete(long hstId)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstPendidikanDelete(hstId);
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
            catch (Exception er)
            {
                AppFactory.Logger("HstPendidikanDelete:" + er.Message);
                db.rollBackTrans();
                throw;
            }
        }

        public DataTable HstBahasaJepangList(long empId)
        {
            try
            {
                return hstDao.HstBahasaJepangList(empId);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Same transaction pattern as HstPendidikanAddUpdate, with its own log prefix.
        /// </summary>
        public string HstBahasaJepangAddUpdate(HstBelajarJepang hst)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstBahasaJepangAddUpdate(hst);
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
            catch (Exception er)
            {
                AppFactory.Logger("HstBahasaJepangAddUpdate:" + er.Message);
                db.rollBackTrans();
                throw;
            }
        }

        /// <summary>
        /// Same pattern, but the catch rolls back and rethrows without logging, as
        /// HstPekerjaanDelete and HstKeluargaDelete also do.
        /// </summary>
        public string HstBahasaJepangDelete(long hstId)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstBahasaJepangDelete(hstId);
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

        public DataTable HstPekerjaanList(long empId)
        {
            try
            {
                return hstDao.HstPekerjaanList(empId);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Same transaction pattern; a non-empty DAO message rolls back and is returned unchanged.
        /// </summary>
        public string HstPekerjaanAddUpdate(HstPekerjaan hst)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstPekerjaanAddUpdate(hst);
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
            catch (Exception er)
            {
                AppFactory.Logger("HstPekerjaanAddUpdate:" + er.Message);
                db.rollBackTrans();
                throw;
            }
        }

        public string HstPekerjaanDelete(long hstId)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstPekerjaanDelete(hstId);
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

        public DataTable HstKeluargaList(long empId)
        {
            try
            {
                return hstDao.HstKeluargaList(empId);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Same transaction pattern, logging under its own method name on an exception.
        /// </summary>
        public string HstKeluargaAddUpdate(HstKeluarga hst)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstKeluargaAddUpdate(hst);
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
            catch (Exception er)
            {
                AppFactory.Logger("HstKeluargaAddUpdate:" + er.Message);
                db.rollBackTrans();
                throw;
            }
        }

        public string HstKeluargaDelete(long hstId)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret = hstDao.HstKeluargaDelete(hstId);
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
