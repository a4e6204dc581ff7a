/*
 * Runs the purchasing side of the ERP against PostgreSQL through two connections: db for the local
 * database and dbOnline for the online one. It lists purchases, suppliers, items and payments, and
 * saves a purchase header, its items and the matching stock movements. It also corrects item
 * quantities and costs, records purchase returns and applies them to an invoice, and moves a
 * purchase to another supplier. The write methods share one convention: a stored routine returns a
 * blank string on success or a message on refusal, and the first message stops the work and goes
 * back to the caller. The caller must set db, and dbOnline for the online methods, before calling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PgConn;
using ERPService.Entity;
using ControlLibs.Utils;

namespace ERPService.Dao
{
    public class PurchaseDao
    {
        /// <summary>
        /// Created fresh inside each method that needs a new document number, with this instance's
        /// connection copied onto it just before the number is generated.
        /// </summary>
        private CounterDao ctrDao;
        private PaymentDao payDao;
        private AccessDao accDao;
        /// <summary>
        /// Holds the query text for the method currently running; each method assigns it before
        /// executing, so nothing carries over between calls.
        /// </summary>
        private string SQL;

        /// <summary>
        /// Local connection used by every method except the two _MutasiOnline variants and
        /// IsExistProductInOnline.
        /// </summary>
        public ClsPgConn db { get; set; }
        /// <summary>
        /// Online connection; only the _MutasiOnline methods and IsExistProductInOnline use it.
        /// </summary>
        public ClsPgConn dbOnline { get; set; }

        #region Begin Method List
        public DataTable PurchaseMasterList(string awal, string akhir)
        {
            SQL = @"
                SELECT 
                   a.purchase_id
                  ,a.purchase_no
                  ,to_char(a.purchase_date, 'DD/MM/YYYY') AS purchase_date
                  ,extract(epoch from a.purchase_date) AS purchase_date_ts
                  ,a.create_at
                  ,a.total_items_cost
                  ,a.kurir_cost
                  ,a.final_total_cost
                  ,a.supplier_id
                  ,b.supplier_name
                FROM purchase a
                INNER JOIN ms_supplier b ON a.supplier_id = b.supplier_id
                WHERE
	                a.purchase_date BETWEEN 
                    to_timestamp(@1,'YYYY-MM-DD') 
                AND to_timestamp(@2,'YYYY-MM-DD')
                ORDER BY a.purchase_date
            ";
            try
            {
                return db.execSQL(SQL, awal, akhir);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// supplier_id is cast to varchar(20), so callers receive it as text rather than a number;
        /// with no ORDER BY the row order is whatever the database returns.
        /// </summary>
        public DataTable SupplierList()
        {
            try
            {
                SQL = @"
                    SELECT 
	                     a.supplier_id::varchar(20) AS supplier_id
                        ,a.supplier_name
                        ,a.supplier_address
                    FROM ms_supplier a
                ";
                return db.execSQL(SQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps each purchase_product row of one purchase to a PurchaseItems object and returns an
        /// empty list when the purchase has no rows. LastHppUnitCost comes from the product's
        /// current hpp_unit_cost, not from the purchase row. The inner joins drop any item whose
        /// product or unit of measure is missing.
        /// </summary>
        public List<PurchaseItems> GetPurchaseItems(long purchaseId)
        {
            SQL = @"
                        SELECT 
                             pi.purchase_id
                            ,pi.product_id
                            ,pd.product_sku
                            ,pd.product_name 
                            ,uom.uom_name 
                            ,pi.qty
                            ,pi.unit_cost
                            ,pd.hpp_unit_cost
                        FROM purchase_product pi 
                        INNER JOIN ms_product pd ON pi.product_id = pd.product_id
                        INNER JOIN ms_uom uom ON pd.uom_id = uom.uom_id
                        WHERE pi.purchase_id = @1
                        ";

            var Items = new List<PurchaseItems>();
            try
            {
                DataTable dt = db.execSQL(SQL, purchaseId);

                foreach (DataRow row in dt.Rows)
                {
                    var item = new PurchaseItems();
                    item.ProductId = ModUtils.GetFieldForInt(row["product_id"]);
                    item.ProductCode = row["product_sku"].ToString();
                    item.ProductName = row["product_name"].ToString();
                    item.UomDesc = row["uom_name"].ToString();
                    item.Qty = ModUtils.GetFieldForNum(row["qty"]);
                    item.UnitCost = ModUtils.GetFieldForNum(row["unit_cost"]);
                    item.LastHppUnitCost = ModUtils.GetFieldForNum(row["hpp_unit_cost"]);
                    // SubTotal is computed here instead of read from the table, e.g. Qty 3 at
                    // UnitCost 2500 gives 7500.
                    item.SubTotal = item.Qty * item.UnitCost;
                    Items.Add(item);
                }

                return Items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike GetPurchaseItems, returns the raw table with the stored total_cost, has no
        /// unit-of-measure join, and sorts by product name.
        /// </summary>
        public DataTable PurchaseDetailListByPurchaseId(long purchaseId) 
        {
            try
            {
                SQL = @"
                    SELECT 
	                     a.product_id
                        ,b.product_sku
                        ,b.product_name
                        ,a.qty
                        ,a.unit_cost
                        ,a.total_cost 
                    FROM purchase_product a
                    INNER JOIN ms_product b ON a.product_id = b.product_id 
                    WHERE
	                    a.purchase_id = @1
                    ORDER BY b.product_name
                    ";
                return db.execSQL(SQL, purchaseId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue PurchaseAddUpdate(PurchaseMaster pm)
        {
            var RV = new ResultValue();
            RV.RetMsg = string.Empty;
            RV.RetVal = pm;

            try
            {
                if (pm.PurchaseId == 0)
                {
                    ctrDao = new CounterDao();
                    ctrDao.db = this.db;
                    pm.PurchaseNo = ctrDao.GenPurchaseNo();
                }

                SQL = @"
                            SELECT * FROM sp_purchase_add(@1,@2,@3,@4,@5,@6,@7) AS (purchase_id bigint, message varchar);
                            ";
                DataTable dt = db.execSQL(
                    SQL, 
                    pm.PurchaseNo,
                    pm.SupplierId,
                    pm.PurchaseDate,
                    pm.TotalItemsCost,
                    pm.KurirCost,
                    pm.CreateBy,
                    pm.NoFaktur);
                // The routine is expected to return one row; a non-blank message means it refused
                // the header, so the method returns before any item is written and pm.PurchaseId
                // is left unchanged.
                if (dt.Rows[0]["message"].ToString().Trim() != string.Empty)
                {
                    RV.RetMsg = dt.Rows[0]["message"].ToString();
                    return RV;
                }

                // The new id is written back into pm so the item calls below and the caller both
                // see it.
                pm.PurchaseId = ModUtils.GetFieldForLong(dt.Rows[0]["purchase_id"]);

                foreach (var d in pm.ItemList)
                {
                    // Each item row is added first, and the scalar it returns becomes RefTransId,
                    // so the stock movement written by InventoryItemUpdateAdd points at that item
                    // row.
                    d.RefTransId = ModUtils.GetFieldForLong(
                        db.execScalar(
                        "sp_purchase_item_add",
                        pm.PurchaseId,
                        d.ProductId,
                        d.Qty,
                        d.UnitCost)
                        );
                    // The first refused item stops the loop, and its message is returned.
                    RV.RetMsg = InventoryItemUpdateAdd(d);
                    if (RV.RetMsg != string.Empty) break;
                }

                // Items processed before the refused one keep the RefTransId values they were
                // given.
                if (RV.RetMsg != string.Empty)
                {
                    return RV;
                }

                RV.RetVal = pm;
                return RV;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same steps as PurchaseAddUpdate, but every call goes through dbOnline.
        /// Numbering uses GenPurchaseNo_Online with ctrDao.dbOnline set, and each item goes through
        /// InventoryItemUpdateAdd_MutasiOnline. The local db connection is not touched here.
        /// </summary>
        public ResultValue PurchaseAddUpdate_MutasiOnline(PurchaseMaster pm)
        {
            var RV = new ResultValue();
            RV.RetMsg = string.Empty;
            RV.RetVal = pm;

            try
            {
                if (pm.PurchaseId == 0)
                {
                    ctrDao = new CounterDao();
                    ctrDao.dbOnline = this.dbOnline;
                    pm.PurchaseNo = ctrDao.GenPurchaseNo_Online();
                }

                SQL = @"
                            SELECT * FROM sp_purchase_add(@1,@2,@3,@4,@5,@6,@7) AS (purchase_id bigint, message varchar);
                            ";
                DataTable dt = dbOnline.execSQL(
                    SQL,
                    pm.PurchaseNo,
                    pm.SupplierId,
                    pm.PurchaseDate,
                    pm.TotalItemsCost,
                    pm.KurirCost,
                    pm.CreateBy,
                    pm.NoFaktur);
                // A non-blank message from the online routine stops the save before any item is
                // written, exactly as in the local version.
                if (dt.Rows[0]["message"].ToString().Trim() != string.Empty)
                {
                    RV.RetMsg = dt.Rows[0]["message"].ToString();
                    return RV;
                }

                pm.PurchaseId = ModUtils.GetFieldForLong(dt.Rows[0]["purchase_id"]);

                foreach (var d in pm.ItemList)
                {
                    d.RefTransId = ModUtils.GetFieldForLong(
                        dbOnline.execScalar(
                        "sp_purchase_item_add",
                        pm.PurchaseId,
                        d.ProductId,
                        d.Qty,
                        d.UnitCost)
                        );
                    RV.RetMsg = InventoryItemUpdateAdd_MutasiOnline(d);
                    if (RV.RetMsg != string.Empty) break;
                }

                if (RV.RetMsg != string.Empty)
                {
                    return RV;
                }

                RV.RetVal = pm;
                return RV;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies one stock movement on the local database in two steps: it changes the stock
        /// level, then records the movement. It returns a blank string when both succeed, otherwise
        /// the first message from a routine.
        /// </summary>
        public string InventoryItemUpdateAdd(TransMutasi itm)
        {
            string FlagRet = string.Empty;

            try
            {
                // The quantity is signed by IOFlag: exactly "I" adds, and any other value
                // subtracts, so Qty 5 with "O" (or with "i") is passed as -5.
                FlagRet = db.execScalar(
                    "sp_inventory_item_update",
                    itm.ProductId,
                    itm.GudangCode,
                    itm.IOFlag == "I" ? itm.Qty : - itm.Qty
                    ).ToString();

                // A refusal from the stock update returns before the movement row is written, so
                // no movement is logged for stock that did not change.
                if (FlagRet.Trim() != string.Empty)
                {
                    return FlagRet;
                }

                // The movement is recorded with the unsigned Qty plus IOFlag, so the direction is
                // kept in the flag, not in the sign.
                FlagRet = db.execScalar("sp_trans_mutasi_add",
                    
                    itm.TransDate,
                    itm.IOFlag,
                    itm.GudangCode,
                    itm.TransTypeCode,
                    itm.RefTransId,
                    itm.ProductId,
                    itm.Qty,
                    itm.UnitCost,
                    itm.TotalCost
                    ).ToString();
                return FlagRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Online twin of InventoryItemUpdateAdd: same sign rule, same stop-on-message order, but
        /// both routines run on dbOnline.
        /// </summary>
        public string InventoryItemUpdateAdd_MutasiOnline(TransMutasi itm)
        {
            string FlagRet = string.Empty;

            try
            {
                FlagRet = dbOnline.execScalar(
                    "sp_inventory_item_update",
                    itm.ProductId,
                    itm.GudangCode,
                    itm.IOFlag == "I" ? itm.Qty : -itm.Qty
                    ).ToString();

                if (FlagRet.Trim() != string.Empty)
                {
                    return FlagRet;
                }

                FlagRet = dbOnline.execScalar("sp_trans_mutasi_add",

                    itm.TransDate,
                    itm.IOFlag,
                    itm.GudangCode,
                    itm.TransTypeCode,
                    itm.RefTransId,
                    itm.ProductId,
                    itm.Qty,
                    itm.UnitCost,
                    itm.TotalCost
                    ).ToString();
                return FlagRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks each sale item against ms_product on dbOnline and returns a message naming the
        /// first item with no match, or a blank string when all match or the list is empty. The SKU
        /// must be equal ignoring case, since both sides are uppercased. The name only has to be a
        /// prefix, so code "ab1" with name "Widget" matches SKU "AB1" named "WIDGET LARGE". A % or
        /// _ inside the name acts as a LIKE wildcard.
        /// </summary>
        public string IsExistProductInOnline(List<SaleItems> items)
        {
            string cek_sql;
            int cek_rcnt;
            try
            {
                cek_sql = @"SELECT product_sku FROM ms_product 
                               WHERE 
                                   upper(product_sku) = @1 
                               AND upper(product_name) LIKE CONCAT(@2::text, '%')";

                cek_rcnt = 0;
                foreach (var x in items)
                {
                    cek_rcnt = dbOnline.execSQL(cek_sql,
                        x.ProductCode.ToUpper(),
                        x.ProductName.ToUpper()
                        ).Rows.Count;

                    if (cek_rcnt == 0)
                    {
                        return string.Format("Kode atau nama produk tidak sama => {0}-{1}", x.ProductCode, x.ProductName);
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetPaymentPurchaseList(long InvoiceId)
        {
            SQL = @"
                        SELECT 
                                inv.invoice_id
                               ,pay.payment_id
                               ,pay.pay_ref_no
                               ,to_char(pay.effective_date,'DD/MM/YYYY') AS pay_date
                               ,COALESCE(pay.amount,0) AS amount  
                               ,pay.remarks 
                        FROM invoice inv
                        INNER JOIN purchase pc ON inv.purchase_id = pc.purchase_id
                        INNER JOIN payment_application pa ON inv.invoice_id = pa.invoice_id
                        INNER JOIN payment pay ON pa.payment_id = pay.payment_id
                        WHERE
                             inv.invoice_id = @1

                        UNION ALL -----------------------------------------------------

                        SELECT 
	                         inv.invoice_id
	                        ,pr.purchase_return_id AS payment_id
	                        ,pr.purchase_return_code AS pay_ref_no
	                        ,to_char(pr.purchase_return_date,'DD/MM/YYYY') AS pay_date
	                        ,pr.amount
	                        ,pr.remarks
                        FROM invoice inv
                        INNER JOIN purchase pc ON inv.purchase_id = pc.purchase_id
                        INNER JOIN purchase_return pr ON pc.purchase_id = pr.purchase_id
                        WHERE
	                        inv.invoice_id = @1
                        AND pr.is_apply_invoice = 'Y'
                        ";

            try
            {
                return db.execSQL(SQL, InvoiceId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Corrects quantity and cost for each listed purchase item on the local database. It logs
        /// the correction, takes the old stock value out with "O", and puts the new value in with
        /// "I". For example, From 10 at 1000 goes out with value 10000, and To 8 at 1200 comes in
        /// with value 9600. The logging routine's result is ignored. An empty list returns a blank
        /// string.
        /// </summary>
        public string PurchaseKoreksi(long purchaseId, List<ItemKoreksi> itmDets)
        {
            string retVal = string.Empty;
            try
            {
                foreach(var d in itmDets)
                {
                    db.execScalar("proc_purchase_item_koreksi_add",
                        d.PurchaseItemId,
                        purchaseId,
                        d.ProductId,
                        d.FromQty,
                        d.FromUnitCost,
                        d.ToQty,
                        d.ToUnitCost
                        );

                    // A message from the "O" step stops before the "I" step runs.
                    retVal = db.execScalar("proc_product_stok_price_koreksi",
                        d.ProductId,
                        d.FromQty,
                        d.FromUnitCost,
                        d.FromQty * d.FromUnitCost,
                        "O"
                        ).ToString();
                    if (retVal.Trim() != string.Empty)
                    {
                        return retVal;
                    }

                    retVal = db.execScalar("proc_product_stok_price_koreksi",
                        d.ProductId,
                        d.ToQty,
                        d.ToUnitCost,
                        d.ToQty * d.ToUnitCost,
                        "I"
                        ).ToString();

                    // A message from the "I" step ends the whole method, so later items are not
                    // corrected while earlier ones already have been.
                    if (retVal.Trim() != string.Empty)
                    {
                        return retVal;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The three strings are passed unchanged to proc_purchase_return_list, which decides what
        /// Kriteria and the two parameters mean.
        /// </summary>
        public DataTable PurchaseReturnList(string Kriteria, string param1, string param2)
        {
            SQL = "SELECT * FROM proc_purchase_return_list(@1, @2, @3);";

            try
            {
                return db.execSQL(SQL, Kriteria, param1, param2);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads one purchase return header with its items. When no row matches, it returns a new
        /// PurchaseReturn whose fields are left at their defaults and whose items are not loaded.
        /// This query joins the supplier table, while the purchase listings above join ms_supplier.
        /// </summary>
        public PurchaseReturn PurchaseReturnDataById(long PurchaseReturnId)
        {
            SQL = @"
                            SELECT 
                                    pr.purchase_return_id
                                   ,pr.purchase_return_code 
                                   ,pr.purchase_id
                                   ,extract(epoch from pr.purchase_return_date) AS purchase_return_date_ts
                                   ,pc.purchase_no
                                   ,pc.no_faktur
                                   ,pc.supplier_id
                                   ,sp.supplier_name
                                   ,pr.amount
                                   ,pr.remarks 
                            FROM purchase_return pr
                            INNER JOIN purchase pc ON pr.purchase_id = pc.purchase_id
                            INNER JOIN supplier sp ON pc.supplier_id = sp.supplier_id
                            WHERE
                                 pr.purchase_return_id = @1
                        ";
            try
            {
                PurchaseReturn obj = new PurchaseReturn();
                DataTable dt = db.execSQL(SQL, PurchaseReturnId);
                if (dt.Rows.Count == 0)
                {
                    return obj;
                }

                obj.PurchaseReturnId = PurchaseReturnId;
                obj.Amount = ModUtils.GetFieldForNum(dt.Rows[0]["amount"]);
                obj.PurchaseId = ModUtils.GetFieldForLong(dt.Rows[0]["purchase_id"]);
                obj.PurchaseReturnDateTs = ModUtils.GetFieldForLong(dt.Rows[0]["purchase_return_date_ts"]);
                obj.PurchaseReturnId = ModUtils.GetFieldForLong(dt.Rows[0]["purchase_return_id"]);
                obj.PurchaseReturnNo = dt.Rows[0]["purchase_return_code"].ToString();
                obj.PurchaseNo = dt.Rows[0]["purchase_no"].ToString();
                obj.NoFaktur = dt.Rows[0]["no_faktur"].ToString();
                obj.SupplierId = ModUtils.GetFieldForInt(dt.Rows[0]["supplier_id"]);
                obj.SupplierName = dt.Rows[0]["supplier_name"].ToString();
                obj.Remarks = dt.Rows[0]["remarks"].ToString();
                // The items query reassigns the SQL field, which is harmless because the header
                // query has already run.
                obj.Items = GetPurchaseReturnItemsById(PurchaseReturnId);

                return obj;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the item list of one purchase return from purchase_return_items and returns an
        /// empty list when there are none; the inner joins drop items whose product or unit of
        /// measure is missing.
        /// </summary>
        private List<PurchaseReturnItem> GetPurchaseReturnItemsById(long PurchaseReturnId)
        {
            var items = new List<PurchaseReturnItem>();
            SQL = @"
                        SELECT 
                                pri.purchase_return_id
                               ,pri.product_id
                               ,pd.product_code
                               ,pd.product_name
                               ,uom.description AS uom_desc
                               ,pri.qty
                               ,pri.unit_price
                               ,pri.amount  
                        FROM purchase_return prn
                        INNER JOIN purchase_return_items pri ON prn.purchase_return_id = pri.purchase_return_id
                        INNER JOIN product pd ON pri.product_id = pd.product_id
                        INNER JOIN uom ON pd.uom_code = uom.uom_code  
                        WHERE
                             pri.purchase_return_id = @1
                        ";
            try
            {
                DataTable dt = db.execSQL(SQL, PurchaseReturnId);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        PurchaseReturnItem item = new PurchaseReturnItem();
                        item.Amount = ModUtils.GetFieldForNum(row["amount"]);
                        item.ProductId = ModUtils.GetFieldForInt(row["product_id"]);
                        item.ProductCode = row["product_code"].ToString();
                        item.ProductName = row["product_name"].ToString();
                        item.Qty = ModUtils.GetFieldForNum(row["qty"]);
                        item.UnitPrice = ModUtils.GetFieldForNum(row["unit_price"]);
                        item.UomDesc = row["uom_desc"].ToString();
                        items.Add(item);
                    }
                }
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every purchase of one supplier with the date as DD/MM/YYYY text; with no ORDER
        /// BY the row order is unspecified.
        /// </summary>
        public DataTable PurchaseListBySupplier(int supplierId)
        {
            SQL = @"
                            SELECT 
	                             pc.purchase_id
	                            ,pc.supplier_id
	                            ,pc.purchase_no
	                            ,to_char(pc.purchase_date,'DD/MM/YYYY') AS purchase_date
	                            ,pc.no_faktur
	                            ,sp.supplier_name
                            FROM purchase pc
                            INNER JOIN supplier sp ON pc.supplier_id = sp.supplier_id
                            WHERE
	                            pc.supplier_id = @1;
                        ";
            try
            {
                return db.execSQL(SQL, supplierId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the items of one purchase as a raw table from purchase_items, with unit_price
        /// and amount as stored, for use as a lookup source.
        /// </summary>
        public DataTable GetPurchaseItemsLookUp(long purchaseId)
        {
            SQL = @"
                            SELECT 
	                             pi.purchase_id
	                            ,pi.product_id
	                            ,pd.product_code
	                            ,pd.product_name 
	                            ,uom.description AS uom_desc
	                            ,pi.qty
	                            ,pi.unit_price
	                            ,pi.amount 
                            FROM purchase_items pi 
                            INNER JOIN product pd ON pi.product_id = pd.product_id
                            INNER JOIN uom ON pd.uom_code = uom.uom_code
                            WHERE pi.purchase_id = @1
                        ";

            try
            {
                return db.execSQL(SQL, purchaseId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records a new purchase return. It always generates a fresh number, inserts the header
        /// first, and then handles each item in turn. Every item is checked by
        /// proc_purchase_return_cek_qty; a non-blank message stops the method. An accepted item
        /// gets its return row, a stock decrease, and a stock-price entry of type PURCHASE_RTN.
        /// RetVal is only set at the end, so a refused item returns RV with a message but without
        /// prt attached.
        /// </summary>
        public ResultValue PurchaseReturnAdd(PurchaseReturn prt)
        {
            var RV = new ResultValue();
            RV.RetMsg = string.Empty;

            try
            {
                ctrDao = new CounterDao();
                ctrDao.db = this.db;
                prt.PurchaseReturnNo = ctrDao.GenPurchaseReturnNo();

                prt.PurchaseReturnId = ModUtils.GetFieldForLong(
                    db.execScalar(
                    "proc_purchase_return_add",
                    prt.PurchaseId,
                    prt.PurchaseReturnDate,
                    prt.PurchaseReturnNo,
                    prt.Amount,
                    prt.Remarks)
                    );

                foreach (var itm in prt.Items)
                {
                    RV.RetMsg = db.execScalar("proc_purchase_return_cek_qty",
                        prt.PurchaseId,
                        itm.ProductId,
                        itm.ProductName,
                        itm.Qty
                        ).ToString();
                    if (RV.RetMsg.Trim() != string.Empty)
                    {
                        return RV;
                    }

                    db.execUpdate("proc_purchase_return_item_add",
                        prt.PurchaseReturnId,
                        itm.ProductId,
                        itm.Qty,
                        itm.UnitPrice,
                        itm.Amount);

                    // The stock decrease always goes to warehouse Gudang.GD_1, with the quantity
                    // negated so the routine lowers the stock.
                    db.execScalar("proc_inventory_item_addupdate",
                        itm.ProductId,
                        Gudang.GD_1,
                        -itm.Qty);

                    db.execScalar(
                        "proc_product_stok_price_add",
                        itm.ProductId,
                        itm.Qty,
                        itm.UnitPrice,
                        StokPriceType.PURCHASE_RTN);
                }

                RV.RetVal = prt;
                return RV;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies a return's amount to the invoice of its purchase. The purchase must already have
        /// an invoice; with none, Rows[0] throws. LIMIT 1 without ORDER BY picks any one invoice
        /// when there are several. A message from proc_invoice_return_purchase returns before the
        /// flag is set, so the return stays out of GetPaymentPurchaseList.
        /// </summary>
        public string PurchaseReturnApplyInvoiceBalance(PurchaseReturn prt)
        {
            string retVal;
            // The IS NULL guard makes the flag change happen once; a second call leaves an already
            // flagged return as it is.
            string SQL1 = @"
                            UPDATE purchase_return SET 
                                is_apply_invoice = 'Y' 
                            WHERE purchase_return_id = @1 
                            AND is_apply_invoice IS NULL
                         ";
            string SQL2 = "SELECT invoice_id FROM invoice WHERE purchase_id = @1 LIMIT 1";

            try
            {
                prt.InvoiceId =
                    ModUtils.GetFieldForLong(
                    db.execSQL(SQL2, prt.PurchaseId
                        ).Rows[0]["invoice_id"]);

                retVal = db.execScalar(
                    "proc_invoice_return_purchase",
                    prt.InvoiceId,
                    prt.Amount,
                    prt.PurchaseReturnId).ToString();

                if (retVal.Trim() != string.Empty)
                {
                    return retVal;
                }

                db.execUpdateSQL(SQL1, prt.PurchaseReturnId);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string SupplierChangeTrans(SupplierChangePurchase spc)
        {
            try
            {
                string sql = @"
                    UPDATE purchase SET
                        supplier_id = @1
                    WHERE purchase_id = @2;
                ";

                db.execUpdateSQL(sql, spc.to_supplier_id, spc.trx_id);
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
