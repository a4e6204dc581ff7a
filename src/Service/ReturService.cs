/*
 * Fronts ReturDao for listing returns, finding a faktur and its products, saving a return and
 * changing a sale's return, over one ClsPgConn shared with the DAO. ReturBarangUpdate and
 * ReturSaleChange run in ReadCommitted transactions and commit only when the message they get back
 * is blank; the other methods are plain reads.
 */
using System;
using System.Web;
using ERPService.Dao;
using ERPService.Entity;
using System.Data;
using ERPService.Utils;
using PgConn;

namespace ERPService.Service
{
    public class ReturService
    {
        ClsPgConn db;
        ReturDao _returDao;
        public ReturService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            _returDao = new ReturDao();
            _returDao.db = db;
        }

        public DataTable ReturListFilter(string strFilter, string returType)
        {
            try
            {
                // strFilter and returType go to the DAO unchanged; this layer validates neither.
                return _returDao.ReturListFilter(strFilter, returType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable FakturDataFindByNo(string fakturNo, string fakturType)
        {
            try
            {
                return _returDao.FakturDataFindByNo(fakturNo, fakturType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable ProductListByFakturId(long fakturId, string fakturType)
        {
            try
            {
                return _returDao.ProductListByFakturId(fakturId, fakturType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue ReturBarangUpdate(ReturMaster retur)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                ResultValue hasil = _returDao.ReturBarangUpdate(retur);

                // Success is read from RetMsg on the returned ResultValue: blank commits and any
                // other text rolls back. Either way, the whole object, with whatever else the DAO
                // set, goes back to the caller. A null hasil or RetMsg throws here and is rolled
                // back in the catch.
                if (hasil.RetMsg.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return hasil;
            }
            catch (Exception ex)
            {
                // Rolls back before rethrowing so the transaction is not left open.
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable ReturDetailsBySaleId(long saleId)
        {
            try
            {
                return _returDao.ReturDetailsBySaleId(saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ReturSaleChange(ReturChange rc)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {                
                string hasil = _returDao.ReturSaleChange(rc);

                // Same rule on a plain string: blank commits, and anything else rolls back and is
                // returned.
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return hasil;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable ReturDetailListByReturId(long returId)
        {
            try
            {
                return _returDao.ReturDetailListByReturId(returId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
