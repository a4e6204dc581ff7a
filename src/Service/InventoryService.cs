/*
 * Fronts InventoryDao for stock adjustments, product stock lists, MutasiBarang records and batch
 * adjustments, over one ClsPgConn built per instance and given to the DAO. Reads pass straight
 * through. MutasiBarangAdd, AdjustStokAdd, AdjustStokAddRev1 and InventoryBatchAdjustUpdate each
 * run in a ReadCommitted transaction that is committed only on a blank result.
 * InventoryBatchAdjustAdd and InventoryAdjustBatchDelete call the DAO with no transaction begun
 * here.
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
    public class InventoryService
    {
        ClsPgConn db;        
        InventoryDao invDao;
        public InventoryService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            invDao = new InventoryDao();
            invDao.db = db;
        }

        /// <summary>
        /// awal and akhir are passed as strings, so their format is whatever the DAO expects;
        /// nothing is parsed here.
        /// </summary>
        public DataTable AdjustStokList(string awal, string akhir)
        {
            try
            {
                return invDao.AdjustStokList(awal, akhir);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable ProductStokList(string gudangCode)
        {
            try
            {
                return invDao.ProductStokList(gudangCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string MutasiBarangAdd(MutasiBarang mutasi)
        {
            string strResult = string.Empty;
            // Begun outside the try, so a failure to start the transaction skips the rollback in
            // the catch.
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                strResult = invDao.MutasiBarangAdd( mutasi);

                // Blank or whitespace-only text commits. Any other text is an error message,
                // rolled back and handed back to the caller.
                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string AdjustStokAdd(AdjustStok adj)
        {
            string strResult = string.Empty;
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                strResult = invDao.AdjustStokAdd(adj);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Same transaction handling as AdjustStokAdd; only the DAO method called differs.
        /// </summary>
        public string AdjustStokAddRev1(AdjustStok adj)
        {
            string strResult = string.Empty;
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                strResult = invDao.AdjustStokAddRev1(adj);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable AdjustTypesList()
        {
            try
            {
                return invDao.AdjustTypesList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetInventoryBatchList(int productId)
        {
            try
            {
                return invDao.GetInventoryBatchList(productId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string InventoryBatchAdjustAdd(AdjustBatchExpired exp)
        {
            try
            {
                // No transaction is begun here, so this method does not group whatever the DAO
                // writes. Its returned text is passed back with no commit or rollback decision.
                return invDao.InventoryBatchAdjustAdd(exp);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void InventoryAdjustBatchDelete(AdjustBatchExpired exp)
        {
            try
            {
                // Also runs without a transaction at this level; exceptions are simply rethrown.
                invDao.InventoryAdjustBatchDelete(exp);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string InventoryBatchAdjustUpdate(List<AdjustBatchExpired> expList)
        {
            string strResult = string.Empty;
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                // The whole list goes to the DAO in one call inside one transaction. An error
                // message for any entry therefore rolls back the work for every entry, not just
                // the failing one.
                strResult = invDao.InventoryBatchAdjustUpdate(expList);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                // Rolls back before rethrowing so the transaction is not left open.
                db.rollBackTrans();
                throw ex;
            }
        }



    }
}
