/*
 * Builds document numbers from counter values. Each generator asks GetCounterById for the value
 * that the database function utils_master_counter returns for one CounterType key, then pads it
 * with zeros and adds a prefix. GenSaleNo instead adds a code read from the INV_CABANG_CODE
 * parameter and the invoice month. The db connection must be set before any call. dbOnline is read
 * only by GenPurchaseNo_Online, and GenSaleNo makes its own AccessDao on db.
 */
using System;
using System.Web;
using PgConn;
using ERPService.Utils;
using ERPService.Entity;

namespace ERPService.Dao
{
    public class CounterDao
    {
        public ClsPgConn db { get; set; }
        /// <summary>
        /// Second connection, used only by GenPurchaseNo_Online; it stays null unless the caller
        /// sets it.
        /// </summary>
        public ClsPgConn dbOnline { get; set; }
        string SQL;
        /// <summary>
        /// Replaced by a fresh AccessDao on every GenSaleNo call, so any instance set here
        /// beforehand is discarded.
        /// </summary>
        public AccessDao accDao { get; set; }

        public long GetCounterById(string Id)
        {
            try
            {
                // The cast unboxes, so the scalar must arrive as a boxed long. A boxed int raises
                // InvalidCastException, and a null result raises NullReferenceException.
                return (long)db.execScalar("utils_master_counter", Id);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string GenCustomerNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.CUSTOMER_CODE);
                // Pads to at least six digits, e.g. 42 gives "000042", while 1234567 prints all
                // seven digits.
                return hasil.ToString("000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string GenSupplierNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.SUPPLIER_CODE);
                return hasil.ToString("000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string GenPurchaseNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.PURCHASE_CODE);
                // E.g. 42 gives "PC000042".
                return string.Format("PC{0}", hasil.ToString("000000"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string GenPurchaseNo_Online()
        {
            try
            {
                // Reads the counter through dbOnline rather than GetCounterById, so this number
                // comes from the second connection's counter.
                long hasil = (long)dbOnline.execScalar("utils_master_counter", CounterType.PURCHASE_CODE);
                return string.Format("PC{0}", hasil.ToString("000000"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenPurchaseReturnNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.PURCHASE_RETURN);
                return string.Format("PR{0}", hasil.ToString("000000"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ShipmentTrackNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.SHIPMENT_TRACKNO);
                return string.Format("SJ{0}", hasil.ToString("000000"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenPaymentNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.PAY_MX);
                // Letters in a custom numeric format are copied literally, so 42 gives
                // "MX00000042" with eight-digit padding.
                return hasil.ToString("MX00000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenPaymentRefundDepositNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.PAY_REFUND_TO_DEPOSIT);
                return hasil.ToString("RF00000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenAdjustStokNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.ADJUST_CODE);
                // E.g. 42 gives "ADJ00000042".
                return hasil.ToString("ADJ00000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenSaleNo(DateTime invDate)
        {
            try
            {                
                // Points the new AccessDao at the same db, so the parameter read uses this
                // object's connection.
                accDao = new AccessDao();
                accDao.db = db;
                string cabangCode = accDao.CstoreValueByParamCode("INV_CABANG_CODE");

                long hasil = GetCounterById(CounterType.SALE_CODE);
                // Padding here is five digits and the month comes from invDate, e.g. counter 7
                // gives "00007/<code>/HJP/MM/yyyy". The slash inside "MM/yyyy" is the current
                // culture's date separator, not a fixed character.
                return string.Format("{0}/{1}/HJP/{2}", hasil.ToString("00000"), cabangCode, invDate.Date.ToString("MM/yyyy"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenSaleReturnNo()
        {
            try
            {
                long hasil = GetCounterById(CounterType.SALE_RETURN);
                return hasil.ToString("SR00000000");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
