/*
 * Fronts SaleDao for sales, invoices, shipments, print logs, store data and sale returns over one
 * ClsPgConn built per instance and shared with the DAO. Reads pass straight through. Writes that
 * return a message or a ResultValue begin a ReadCommitted transaction, commit when the message is
 * blank and roll back otherwise. InvoicePrintLogAdd and AddRemarksShipmentItems commit whenever no
 * exception occurs, and StoreDataUpdate runs with no transaction begun here. Every transaction is
 * rolled back and the exception rethrown on failure.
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
    public class SaleService
    {
        ClsPgConn db;
        SaleDao saleDao;
        public SaleService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            saleDao = new SaleDao();
            saleDao.db = db;
        }

        public ResultValue SaleMasterAdd(SaleMaster sale)
        {
            // The preset empty RetMsg is overwritten by the DAO's ResultValue before any check, so
            // the commit decision rests wholly on what the DAO returns.
            ResultValue res = new ResultValue(); res.RetMsg = string.Empty;
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);

            try
            {
                res = saleDao.SaleMasterAdd(sale);

                // Blank RetMsg commits; any other text rolls back and the ResultValue, message
                // included, is returned. A null RetMsg throws in Trim and is rolled back in the
                // catch.
                if (res.RetMsg.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable SaleListByRangeDate(string strFilter)
        {
            try
            {
                // strFilter goes to the DAO unchanged; this layer neither parses nor checks it.
                return saleDao.SaleListByRangeDate(strFilter);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable SaleInfoBySaleId(long saleId)
        {
            try
            {
                return saleDao.SaleInfoBySaleId(saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public Invoice InvoiceDataBySaleId(long saleId)
        {
            try
            {
                // Read outside any transaction, like the other lookups by saleId.
                return saleDao.InvoiceDataBySaleId(saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public Shipment ShipmentDetailBySaleId(long saleId)
        {
            try
            {
                return saleDao.ShipmentDetailBySaleId(saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable SaleDetailById(long saleId)
        {
            try
            {
                return saleDao.SaleDetailById(saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue ShipmentAddUpdate(Shipment sp)
        {
            ResultValue res = new ResultValue(); res.RetMsg = string.Empty;
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);

            try
            {
                // Same commit-on-blank-RetMsg handling as SaleMasterAdd.
                res = saleDao.ShipmentAddUpdate(sp);

                if (res.RetMsg.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public int InvoiceGetPrintCount(long invId)
        {
            try
            {
                // A plain read: the count is returned as the DAO gives it, with no transaction.
                return saleDao.InvoiceGetPrintCount(invId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int InvoicePrintLogAdd(InvoicePrintLog log)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            int result = 0;

            try
            {
                // No result check: the log entry is committed whenever the DAO returns without
                // throwing, whatever int it returns.
                result = saleDao.InvoicePrintLogAdd(log);
                db.commitTrans();
                return result;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public void AddRemarksShipmentItems(SaleItem itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);

            try
            {
                // Likewise committed as soon as the DAO returns, since this call reports nothing
                // back to check.
                saleDao.AddRemarksShipmentItems(itm);
                db.commitTrans();
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string SaleProductRevisiAdd(SaleItemChange item)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string result = string.Empty;

            try
            {
                // A string result: blank commits, and any other text rolls back and is returned as
                // the message.
                result = saleDao.SaleProductRevisiAdd(item);

                if (result.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();
                
                return result;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string InvoiceSalesmanChange(SaleMaster sale)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string result = string.Empty;
            try
            {
                // Blank or whitespace-only text commits; other text rolls back and is returned.
                result = saleDao.InvoiceSalesmanChange(sale);
                if (result.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();

                return result;

            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string InvoiceHeaderChange(SaleMaster sale, string updateType)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string result = string.Empty;
            try
            {
                // updateType goes to the DAO unchanged, in the same transaction as the header
                // change.
                result = saleDao.InvoiceHeaderChange(sale, updateType);
                if (result.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();

                return result;

            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public Cstore GetStoreData()
        {
            try
            {
                return saleDao.GetStoreData();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void StoreDataUpdate(Cstore store)
        {
            try
            {
                // No transaction is begun here, so this class does not roll back the update if it
                // fails partway.
                saleDao.StoreDataUpdate(store);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue SaleReturnAdd(SaleMaster sale)
        {
            // Unlike SaleMasterAdd, RetMsg is not preset here. It is replaced by the DAO's result
            // before it is read, so the effect is the same.
            ResultValue res = new ResultValue();
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);

            try
            {
                res = saleDao.SaleReturnAdd(sale);

                if (res.RetMsg.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable GetInvoiceSaleList(string filter, int CustId, string saleDate, string saleCode)
        {
            try
            {
                // All four filters go to the DAO unchanged, CustId as an int and saleDate as text.
                return saleDao.GetInvoiceSaleList(filter, CustId, saleDate, saleCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string InvoiceDiscountChange(Invoice inv)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string result = string.Empty;
            try
            {
                // Same blank-string rule as InvoiceSalesmanChange.
                result = saleDao.InvoiceDiscountChange(inv);
                if (result.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();

                return result;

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
