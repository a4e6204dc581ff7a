/*
 * Coordinates purchase, purchase return, correction and supplier-change operations over two
 * connections: db from the main connection string and dbOnline from AppFactory's online connection
 * string, both handed to one PurchaseDao. Each write begins a ReadCommitted transaction, commits
 * when the DAO's message trims to empty, rolls back otherwise, and rolls back then rethrows on an
 * exception. Only PurchaseAddUpdate_MutasiOnline opens its transaction on dbOnline; the other
 * writes open theirs on db. SupplierChangeTrans puts a purchase change and an audit log entry in
 * one transaction, so they succeed or fail together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ERPService.Entity;
using ERPService.Dao;
using ERPService.Utils;

namespace ERPService.Service
{
    public class PurchaseService
    {
        private PgConn.ClsPgConn db;
        /// <summary>
        /// A second connection built from a separate connection string. A transaction begun on one
        /// connection does not cover statements on the other.
        /// </summary>
        private PgConn.ClsPgConn dbOnline;

        private PurchaseDao purchDao;
        /// <summary>
        /// Not set in the constructor. It is created in SupplierChangeTrans and given db there.
        /// </summary>
        private AccessDao accDao;


        public PurchaseService()
        {
            db = new PgConn.ClsPgConn(AppFactory.GetDbCnnString());
            dbOnline = new PgConn.ClsPgConn(AppFactory.GetDbCnnString_Online());
            purchDao = new PurchaseDao();
            purchDao.db = db;
            // The DAO receives both connections, so which one a statement uses is chosen inside
            // the DAO, while the service chooses which connection has a transaction.
            purchDao.dbOnline = dbOnline;
        }


        public DataTable PurchaseMasterList(string awal, string akhir)
        {
            try
            {
                return purchDao.PurchaseMasterList(awal, akhir);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public DataTable SupplierList()
        {
            try
            {
                return purchDao.SupplierList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable PurchaseDetailListByPurchaseId(long purchaseId)
        {
            try
            {
                return purchDao.PurchaseDetailListByPurchaseId(purchaseId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<PurchaseItems> GetPurchaseItems(long purchaseId)
        {
            try
            {
                return purchDao.GetPurchaseItems(purchaseId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue PurchaseAddUpdate(PurchaseMaster pm)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                ResultValue ret = purchDao.PurchaseAddUpdate(pm);

                // A blank message commits the purchase on db, and any text rolls it back. Either
                // way the ResultValue is returned.
                if (ret.RetMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return ret;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }

        }

        public ResultValue PurchaseAddUpdate_MutasiOnline(PurchaseMaster pm)
        {
            // Only dbOnline's transaction is begun, committed or rolled back here; db has none
            // begun by this method.
            dbOnline.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                ResultValue ret = purchDao.PurchaseAddUpdate_MutasiOnline(pm);

                if (ret.RetMsg.Trim() == string.Empty)
                {
                    dbOnline.commitTrans();
                }
                else
                {
                    dbOnline.rollBackTrans();
                }

                return ret;
            }
            catch (Exception ex)
            {
                dbOnline.rollBackTrans();
                throw ex;
            }

        }

        public string IsExistProductInOnline(List<SaleItems> items)
        {
            try
            {
                // Hands the sale lines to the DAO and returns its string result, with no
                // transaction.
                return purchDao.IsExistProductInOnline(items);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetPaymentPurchaseList(long InvoiceId)
        {
            try
            {
                return purchDao.GetPaymentPurchaseList(InvoiceId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable PurchaseListBySupplier(int supplierId)
        {
            try
            {
                return purchDao.PurchaseListBySupplier(supplierId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetPurchaseItemsLookUp(long purchaseId)
        {
            try
            {
                return purchDao.GetPurchaseItemsLookUp(purchaseId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue PurchaseReturnAdd(PurchaseReturn prt)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            ResultValue ret = new ResultValue();

            try
            {
                // The new ResultValue created above is replaced by the DAO's result, whose trimmed
                // RetMsg decides commit or rollback.
                ret = purchDao.PurchaseReturnAdd(prt);

                if (ret.RetMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return ret;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable PurchaseReturnList(string Kriteria, string param1, string param2)
        {
            try
            {
                // Kriteria and both parameters go to the DAO as given.
                return purchDao.PurchaseReturnList(Kriteria, param1, param2);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public PurchaseReturn PurchaseReturnDataById(long PurchaseReturnId)
        {
            try
            {
                return purchDao.PurchaseReturnDataById(PurchaseReturnId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string PurchaseReturnApplyInvoiceBalance(PurchaseReturn prt)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string ret = string.Empty;
            try
            {
                ret=purchDao.PurchaseReturnApplyInvoiceBalance(prt);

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
                // After the rollback, the caught exception is rethrown as is with throw;.
                throw;
            }
        }

        public string PurchaseKoreksi(long purchaseId, List<ItemKoreksi> itmDets)
        {
            string ret = string.Empty;

            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // All correction lines go to the DAO in one call within one transaction, so a
                // non-blank message or an exception undoes every line together.
                ret = purchDao.PurchaseKoreksi(purchaseId, itmDets);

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
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string SupplierChangeTrans(AuditLog log, SupplierChangePurchase spc)
        {
            string ret = string.Empty;
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // No result is checked here, so only an exception from this call or the audit save
                // prevents the commit.
                purchDao.SupplierChangeTrans(spc);

                accDao = new AccessDao();
                // The AccessDao gets the same db, so the audit entry is written inside the
                // transaction begun above. An exception from either call rolls back both.
                accDao.db = db;
                accDao.AuditLogSave(log);

                db.commitTrans();
                // Returns an empty string whenever the commit succeeds.
                return string.Empty;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }
    }
}
