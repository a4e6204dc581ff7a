/*
 * Reads and writes sales, invoices, shipments, sale returns, invoice print logs and store settings
 * through the PostgreSQL connection held in db. Writes go through named database routines or
 * through SQL whose @1, @2 placeholders take the arguments in the order given. Several of these
 * routines report a refusal as a non-empty message string, and the methods pass that message back
 * to the caller. Creating a sale and revising a sale line also post stock movements through
 * PurchaseDao, and document numbers come from CounterDao. Each helper is created inside the method
 * that needs it and is given the same db.
 */
using PgConn;
using System;
using System.Collections.Generic;
using System.Data;
using ERPService.Entity;
using ControlLibs.Utils;


namespace ERPService.Dao
{
    public class SaleDao
    {
        #region PROPERTIES
        /// <summary>
        /// Connection used by every method, so it must be assigned before any call. It is also
        /// handed to the CounterDao, ProductDao and PurchaseDao instances this class creates.
        /// </summary>
        public ClsPgConn db { get; set; }
        /// <summary>
        /// The helper DAOs are rebuilt inside the methods that use them, so their values between
        /// calls carry no meaning.
        /// </summary>
        private CounterDao ctrDao;
        private ProductDao pdkDao;
        private PaymentDao payDao;
        private PurchaseDao purchDao;
        /// <summary>
        /// Shared buffer for the statement being run. The methods that use it overwrite it before
        /// each use, so one instance should not serve calls from several threads at once.
        /// </summary>
        private string SQL;
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// tambah sales + invoice
        /// </summary>
        /// <param name="sale"></param>
        /// <returns></returns>
        public ResultValue SaleMasterAdd(SaleMaster sale)
        {
            // An empty RetMsg on return means every step passed. Any other text is the first
            // message a step reported.
            var ret = new ResultValue() { RetMsg = string.Empty };
            try
            {
                ctrDao = new CounterDao();
                ctrDao.db = db;


                // SaleDate must be exactly yyyy-MM-dd, or FormatException is thrown here before
                // anything is written. The parsed value only feeds the sale number; the routines
                // still receive the raw string.
                var SaleDt = System.DateTime.ParseExact(sale.SaleDate, "yyyy-MM-dd", null);
                sale.SaleCode = ctrDao.GenSaleNo(SaleDt);

                // The AS (...) list names and types the two columns the routine returns, and the
                // code below reads them by those names.
                SQL = "SELECT * FROM sp_sale_add(@1, @2, @3, @4, @5) AS (sale_id bigint, message varchar);";
                DataTable dt = db.execSQL(SQL
                                                , sale.SaleCode
                                                , sale.CustomerId
                                                , sale.SaleDate
                                                , sale.TotalPrice
                                                , sale.CreateBy);

                // A non-blank message means the header was refused, so the method returns it with
                // RetVal unset and no items written. Rows[0] assumes the routine always yields a
                // row.
                if (dt.Rows[0]["message"].ToString().Trim() != string.Empty)
                {
                    ret.RetMsg = dt.Rows[0]["message"].ToString();
                    return ret;
                }

                // The new id is written back into sale so that the item rows and the invoice
                // created below link to it.
                sale.SaleId = ModUtils.GetFieldForLong(dt.Rows[0]["sale_id"]);

                //add item product
                pdkDao = new ProductDao();
                pdkDao.db = db;

                //add item inventory
                purchDao = new PurchaseDao();
                purchDao.db = db;

                // Each item is written first and then posted as stock leaving the warehouse. The
                // first stock update that returns a message ends the method, so the invoice is not
                // created. A null Items list throws here.
                foreach (SaleItems itm in sale.Items)
                {
                    // Only items with a positive TotalPrice get their cost taken from the
                    // product's HppUnit. Other items keep whatever UnitHpp and TotalHpp the caller
                    // set. Example: HppUnit 2500 and Qty 4 give TotalHpp 10000.
                    if (itm.TotalPrice > 0)
                    {
                        itm.UnitHpp = pdkDao.GetProductById(itm.ProductId).HppUnit;
                        itm.TotalHpp = itm.UnitHpp * itm.Qty;
                    }

                    // The routine's scalar result is taken as the new sale line id, which the
                    // stock movement below references as RefTransId.
                    long sale_itm_id = ModUtils.GetFieldForLong(db.execScalar("sp_sale_item_add_rev1"
                                                                    , sale.SaleId
                                                                    , itm.ProductId
                                                                    , itm.Qty
                                                                    , itm.UnitPrice
                                                                    , itm.UnitHpp
                                                                    , itm.UnitHppReal
                                                                    , itm.TotalPrice
                                                                    , itm.TotalHpp
                                                                    , itm.TotalHppReal));

                    //kurangi stok gudang
                    TransMutasi itmTran = new TransMutasi();
                    itmTran.TransDate = sale.SaleDate;
                    // This is an outgoing movement (O) of type JUAL in warehouse code GST, costed
                    // at the unit and total Hpp held on the item.
                    itmTran.IOFlag = "O";
                    itmTran.GudangCode = "GST";//GST
                    itmTran.TransTypeCode = TRANS_TYPE_CODE.JUAL;
                    itmTran.RefTransId = sale_itm_id; //SalesProductId
                    itmTran.ProductId = itm.ProductId;
                    // Qty is narrowed to int for the movement record.
                    itmTran.Qty = (int)itm.Qty;
                    itmTran.UnitCost = itm.UnitHpp;
                    itmTran.TotalCost = itm.TotalHpp;
                    // An empty result lets the loop continue. Anything else becomes the sale's
                    // message and is returned at once.
                    ret.RetMsg = purchDao.InventoryItemUpdateAdd(itmTran);
                    if (ret.RetMsg != string.Empty)
                    {
                        return ret;
                    }
                }

                //fill back the Id
                sale.InvoiceId = ModUtils.GetFieldForLong(db.execScalar("sp_invoice_add", 0, sale.SaleCode, sale.SaleId, sale.SaleDate
                                                    , sale.StatusTypeCode, sale.DueDate, sale.TotalPrice, sale.Discount
                                                    , sale.ChargeAmount, sale.Remarks, sale.SalesmanId));

                // RetVal carries the same sale object, which now holds SaleCode, SaleId, InvoiceId
                // and the items' computed costs.
                ret.RetVal = sale;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// List Sale and Invoice by filter
        /// </summary>
        /// <returns></returns>
        public DataTable SaleListByRangeDate(string strFilter)
        {
            // strFilter is pasted verbatim after the sale_id > @1 condition, so it must be empty
            // or begin with a connector such as AND. Because @1 is bound to 0, the base condition
            // keeps every positive sale id. Rows come newest sale date first and are capped at
            // 2000. due_days is the day part of due_date minus invoice_date, so a 30-day term
            // gives 30. tgl_kirim is null when no shipment matches, and a sale with several
            // shipment rows appears once per shipment.
            SQL = string.Format(@"
                SELECT 
                     sls.sale_id
                    ,inv.invoice_id
                    ,inv.invoice_no
                    ,sls.customer_id
                    ,cs.customer_name
                    ,cs.address AS customer_address
                    ,'U/P: ' || COALESCE(cs.no_telp, '') || ' - ' || COALESCE(cs.customer_person_name, '') AS customer_up
                    ,to_char(sls.sale_date, 'DD Mon YYYY') AS sale_date
                    ,sls.sale_no 
                    ,sls.create_at
                    ,to_char(inv.due_date, 'DD Mon YYYY') AS due_date
                    ,DATE_PART('DAY', inv.due_date::TIMESTAMP - inv.invoice_date::TIMESTAMP) AS due_days 
                    ,inv.total_price
                    ,inv.discount
                    ,inv.charge_amount
                    ,inv.invoice_balance
                    ,to_char(sp.shipment_date,'DD/MM/YYYY') AS tgl_kirim
                    ,sm.salesman_name
                FROM sales sls
                INNER JOIN invoice inv ON sls.sale_id = inv.sale_id
                INNER JOIN ms_customer cs ON sls.customer_id = cs.customer_id
                LEFT JOIN shipments sp ON sls.sale_id = sp.sale_id
                LEFT JOIN ms_salesman sm ON inv.salesman_id = sm.salesman_id
                WHERE
                    sls.sale_id > @1
                {0}
                ORDER BY sls.sale_date DESC
                LIMIT 2000
            ", strFilter);

            DataTable retdt;
            try
            {
                retdt = db.execSQL(SQL, 0);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retdt;
        }

        /// <summary>
        /// Detail informasi Sale and Invoice by SaleId
        /// </summary>
        /// <returns></returns>
        public DataTable SaleInfoBySaleId(long saleId)
        {
            // Returns the same columns as the list query but for one sale only. An unknown id
            // yields an empty table rather than an error.
            SQL = string.Format(@"
                SELECT 
                     sls.sale_id
                    ,inv.invoice_id
                    ,inv.invoice_no
                    ,sls.customer_id
                    ,cs.customer_name
                    ,cs.address AS customer_address
                    ,'U/P: ' || COALESCE(cs.no_telp, '') || ' - ' || COALESCE(cs.customer_person_name, '') AS customer_up
                    ,to_char(sls.sale_date, 'DD Mon YYYY') AS sale_date
                    ,sls.sale_no 
                    ,sls.create_at
                    ,to_char(inv.due_date, 'DD Mon YYYY') AS due_date
                    ,DATE_PART('DAY', inv.due_date::TIMESTAMP - inv.invoice_date::TIMESTAMP) AS due_days 
                    ,inv.total_price
                    ,inv.discount
                    ,inv.charge_amount
                    ,inv.invoice_balance
                    ,to_char(sp.shipment_date,'DD/MM/YYYY') AS tgl_kirim
                    ,sm.salesman_name
                FROM sales sls
                INNER JOIN invoice inv ON sls.sale_id = inv.sale_id
                INNER JOIN ms_customer cs ON sls.customer_id = cs.customer_id
                LEFT JOIN shipments sp ON sls.sale_id = sp.sale_id
                LEFT JOIN ms_salesman sm ON inv.salesman_id = sm.salesman_id
                WHERE
                    sls.sale_id = @1
                LIMIT 1
            ");

            DataTable retdt;
            try
            {
                retdt = db.execSQL(SQL, saleId);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retdt;
        }

        /// <summary>
        /// Loads one sale, its invoice totals and its customer into an Invoice object. Sale and due
        /// dates come back twice: as display text and, in the _ts columns, as Unix epoch seconds.
        /// </summary>
        public Invoice InvoiceDataBySaleId(long saleId)
        {
            SQL = @"
                SELECT 
                     sls.sale_id
                    ,sls.sale_no 
                    ,inv.invoice_id
                    ,sls.customer_id
                    ,cs.customer_name
                    ,cs.customer_person_name
                    ,cs.address AS customer_address

                    ,to_char(sls.sale_date, 'DD Mon YYYY') AS sale_date
                    ,extract(epoch from sls.sale_date) AS sale_date_ts

                    ,to_char(inv.due_date, 'DD Mon YYYY') AS due_date
                    ,extract(epoch from inv.due_date) AS due_date_ts

                    ,sls.create_at
                    ,inv.total_price
                    ,inv.discount
                    ,inv.total_retur
                    ,inv.charge_amount
                    ,inv.total_paid
                    ,inv.invoice_balance
                    ,to_char(sp.shipment_date,'DD/MM/YYYY') AS tgl_kirim
                FROM sales sls
                INNER JOIN invoice inv ON sls.sale_id = inv.sale_id
                INNER JOIN ms_customer cs ON sls.customer_id = cs.customer_id
                LEFT JOIN shipments sp ON sls.sale_id = sp.sale_id
                WHERE
                    sls.sale_id = @1
                LIMIT 1
                ";

            Invoice retData;
            try
            {

                DataTable dt = db.execSQL(SQL, saleId);

                retData = new Invoice();

                // When no sale matches, the method returns a fresh Invoice with default fields,
                // and custData is left unassigned.
                if (dt.Rows.Count == 0)
                    return retData;

                DataRow dr = dt.Rows[0];

                retData.SaleId = ModUtils.GetFieldForLong(dr["sale_id"]);
                retData.SaleCode = ModUtils.GetFieldForString(dr["sale_no"]);
                retData.InvoiceId = ModUtils.GetFieldForLong(dr["invoice_id"]);
                retData.SaleDate = ModUtils.GetFieldForString(dr["sale_date"]);
                retData.SaleDateTs = ModUtils.GetFieldForLong(dr["sale_date_ts"]);
                retData.DueDate = ModUtils.GetFieldForString(dr["due_date"]);
                retData.DueDateTs = ModUtils.GetFieldForLong(dr["due_date_ts"]);
                retData.custData = new Customer();
                retData.custData.CustomerId = ModUtils.GetFieldForInt(dr["customer_id"]);
                retData.custData.Name = ModUtils.GetFieldForString(dr["customer_name"]);
                retData.custData.PersonName = ModUtils.GetFieldForString(dr["customer_person_name"]);
                retData.custData.Address = ModUtils.GetFieldForString(dr["customer_address"]);
                retData.TotalPrice = ModUtils.GetFieldForNum(dr["total_price"]);
                retData.Discount = ModUtils.GetFieldForNum(dr["discount"]);
                retData.TotalRetur = ModUtils.GetFieldForNum(dr["total_retur"]);
                retData.ChargeAmount = ModUtils.GetFieldForNum(dr["charge_amount"]);
                retData.PaidAmount = ModUtils.GetFieldForNum(dr["total_paid"]);
                retData.InvoiceBalance = ModUtils.GetFieldForNum(dr["invoice_balance"]);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retData;
        }

        /// <summary>
        /// Detaild item barang yang di jual by SaleId
        /// </summary>
        /// <returns></returns>
        public DataTable SaleDetailById(long saleId)
        {
            // Returns one row per sale_product line. discount is a constant zero so the table
            // always has that column. The inner joins drop any line whose product row or
            // unit-of-measure row is missing.
            SQL = @"
                    SELECT 
                         sd.sale_product_id
                        ,sd.product_id
                        ,pd.product_sku
                        ,pd.product_name
                        ,om.uom_name 
                        ,sd.unit_price
                        ,sd.hpp_unit_cost
                        ,sd.qty
                        ,0::numeric(18) AS discount
                        ,sd.total_price
                        ,sd.total_hpp
                        ,sd.remarks
                    FROM sale_product  sd
                    INNER JOIN ms_product pd ON sd.product_id = pd.product_id
                    INNER JOIN ms_uom om ON pd.uom_id = om.uom_id
                    WHERE sd.sale_id = @1
                        ";

            DataTable retdt;
            try
            {
                retdt = db.execSQL(SQL, saleId);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retdt;
        }

        /// <summary>
        /// Detail Shipment By Sale Id
        /// </summary>
        /// <returns></returns>
        public Shipment ShipmentDetailBySaleId(long saleId)
        {
            // Created up front so that a sale without a shipment still returns an object with
            // default fields instead of null.
            Shipment retData = new Shipment();
            DataTable dt;
            try
            {
                // Only a shipment with no cancel_date counts. If several qualify, LIMIT 1 without
                // ORDER BY leaves unspecified which one is returned.
                SQL = @"
                    SELECT 
                       a.shipment_id
                      ,a.sale_id
                      ,a.invoice_id
                      ,a.tracking_no
                      ,to_char(a.shipment_date,'DD/MM/YYYY') AS shipment_date
                      ,extract(epoch from a.shipment_date) AS shipment_date_ts
                      ,a.vehicle_desc
                      ,a.vehicle_nopol
                      ,a.driver_name
                      ,a.driver_mobile_no
                      ,a.create_by
                    FROM shipments a
                    WHERE
	                    a.sale_id = @1 AND a.cancel_date IS NULL 
                    LIMIT 1
                ";
                dt = db.execSQL(SQL, saleId);

                if (dt.Rows.Count > 0)
                {
                    retData.ShipmentId = ModUtils.GetFieldForLong(dt.Rows[0]["shipment_id"]);
                    retData.SaleId = ModUtils.GetFieldForLong(dt.Rows[0]["sale_id"]);
                    retData.InvoiceId = ModUtils.GetFieldForLong(dt.Rows[0]["invoice_id"]);
                    retData.TrackNo = ModUtils.GetFieldForString(dt.Rows[0]["tracking_no"]);
                    retData.ShipmentDate = ModUtils.GetFieldForString(dt.Rows[0]["shipment_date"]);
                    retData.ShipmentDateTs = ModUtils.GetFieldForLong(dt.Rows[0]["shipment_date_ts"]);
                    retData.DriverName = ModUtils.GetFieldForString(dt.Rows[0]["driver_name"]);
                    retData.DriverContactNo = ModUtils.GetFieldForString(dt.Rows[0]["driver_mobile_no"]);
                    retData.VehicleDesc = ModUtils.GetFieldForString(dt.Rows[0]["vehicle_desc"]);
                    retData.VehicleNopol = ModUtils.GetFieldForString(dt.Rows[0]["vehicle_nopol"]);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retData;
        }

        /// <summary>
        /// tambah data shipment
        /// </summary>
        /// <returns></returns>
        public ResultValue ShipmentAddUpdate(Shipment sp)
        {
            ResultValue ret = new ResultValue() { RetMsg = string.Empty };
            try
            {
                // A blank TrackNo is replaced by a number generated through CounterDao. That
                // number is written back into sp, so the caller sees it in RetVal.
                if (ModUtils.GetFieldForString(sp.TrackNo) == string.Empty)
                {
                    ctrDao = new CounterDao();
                    ctrDao.db = db;

                    sp.TrackNo = ctrDao.ShipmentTrackNo();
                }


                // The routine's scalar result is stored as text in RetMsg, where a non-empty
                // string is the routine's message. RetVal is set even when a message comes back.
                ret.RetMsg = db.execScalar("sp_shipment_add"
                                            , sp.SaleId
                                            , sp.InvoiceId
                                            , sp.TrackNo
                                            , sp.ShipmentDate
                                            , sp.VehicleDesc
                                            , sp.VehicleNopol
                                            , sp.DriverName
                                            , sp.DriverContactNo
                                            , sp.CreateBy).ToString();

                ret.RetVal = sp;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// update remarks detail penjualan producr
        /// </summary>
        /// <returns></returns>
        public void AddRemarksShipmentItems(SaleItem itm)
        {
            try
            {
                // Sets remarks on the single sale line identified by sale_product_id. An id that
                // matches nothing changes no rows.
                SQL = @"
                    UPDATE sale_product SET
                        remarks = @1
                    WHERE sale_product_id = @2    
                ";

                db.execUpdateSQL(SQL,
                    itm.Remarks,
                    itm.SaleProductId);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// get setting toko
        /// </summary>
        /// <returns></returns>
        public Cstore GetStoreData()
        {
            // Store settings are stored as key/value rows, and the three keys are picked out of
            // the result in memory.
            SQL = "SELECT param_code, param_value FROM cstore";
            Cstore retData = new Cstore();

            try
            {
                DataTable dt = db.execSQL(SQL);

                // Each key must exist: for a missing key Select returns an empty array and
                // indexing [0] throws IndexOutOfRangeException.
                retData.Name = dt.Select("param_code = 'STORE_NAME'")[0]["param_value"].ToString();
                retData.Address = dt.Select("param_code = 'STORE_ADDRESS'")[0]["param_value"].ToString();
                retData.Phone = dt.Select("param_code = 'STORE_PHONE'")[0]["param_value"].ToString();

                return retData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// save setting toko
        /// </summary>
        public void StoreDataUpdate(Cstore store)
        {
            // One statement is reused for all three keys. A key with no row is not created; the
            // update simply touches nothing.
            SQL = "UPDATE cstore SET param_value = @1 WHERE param_code = @2";
            try
            {
                db.execUpdateSQL(SQL, store.Name, "STORE_NAME");
                db.execUpdateSQL(SQL, store.Address, "STORE_ADDRESS");
                db.execUpdateSQL(SQL, store.Phone, "STORE_PHONE");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records a return against an existing sale. It writes a return header, then for each item
        /// runs a quantity check, writes the return line and adds stock back for every stock row
        /// the item converts into. IsTunai sets the Y/N flag sent to the header routine and also
        /// decides whether the invoice routine runs at the end.
        /// </summary>
        public ResultValue SaleReturnAdd(SaleMaster sale)
        {
            ResultValue ret = new ResultValue();
            try
            {
                ctrDao = new CounterDao();
                ctrDao.db = db;

                // SaleCode is overwritten with the return number, so the caller's sale object no
                // longer holds the original sale code.
                sale.SaleCode = ctrDao.GenSaleReturnNo();

                // retId is the new return header id, and every return line written below is
                // attached to it.
                long retId = ModUtils.GetFieldForLong(db.execScalar("proc_sale_return_add"
                                                        , sale.SaleId, sale.SaleDate, sale.SaleCode
                                                        , sale.TotalPrice, sale.IsTunai ? "Y" : "N", sale.Remarks));

                DataTable dtItemStokGudang;

                foreach (SaleItems itm in sale.Items)
                {
                    // Each item is checked before its line is written. A non-blank message stops
                    // the method there, after the header and any earlier items have already been
                    // recorded.
                    ret.RetMsg = db.execScalar("proc_sale_return_cek_qty"
                                                , sale.SaleId
                                                , itm.ProductId
                                                , itm.ProductName
                                                , itm.Qty
                                            ).ToString();

                    if (ret.RetMsg.Trim() != string.Empty)
                    {
                        return ret;
                    }


                    // execUpdate is used here because no result is read back.
                    db.execUpdate("proc_sale_return_item_add"
                                    , retId
                                    , itm.ProductId
                                    , itm.Qty
                                    , itm.UnitPrice
                                    , itm.AmountApply
                                    );

                    //2) proses stok item
                    //2.a) update stok item gudang, tambah

                    //get stok gudang raw material
                    dtItemStokGudang = db.execSQL("SELECT * FROM proc_sale_item_merge_convert(@1, @2)"
                                                            , itm.ProductId, itm.Qty);

                    // proc_sale_item_merge_convert turns one returned item and quantity into one
                    // or more rows of product_id, qty and unit_price. Each row is added back to
                    // warehouse Gudang.GD_1 and gets a price record of type SALES_RTN. The results
                    // of these two routines are not read.
                    foreach (DataRow dr in dtItemStokGudang.Rows)
                    {
                        db.execScalar("proc_inventory_item_addupdate"
                                        , ModUtils.GetFieldForInt(dr["product_id"])
                                        , Gudang.GD_1
                                        , ModUtils.GetFieldForNum(dr["qty"]));

                        db.execScalar("proc_product_stok_price_add"
                                        , ModUtils.GetFieldForInt(dr["product_id"])
                                        , ModUtils.GetFieldForNum(dr["qty"])
                                        , ModUtils.GetFieldForNum(dr["unit_price"])
                                        , StokPriceType.SALES_RTN);
                    }

                }


                // The invoice routine is called with TotalPrice only when IsTunai is set, and its
                // text then replaces RetMsg.
                if (sale.IsTunai)
                {
                    ret.RetMsg = db.execScalar("proc_invoice_update_return_sale"
                                                , sale.InvoiceId
                                                , sale.TotalPrice
                                                ).ToString();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// jumlah cetak invoice
        /// </summary>
        /// <returns></returns>
        public int InvoiceGetPrintCount(long invId)
        {
            // COUNT always yields exactly one row, so Rows[0] always exists, and an invoice that
            // was never printed gives 0.
            SQL = @"
                        SELECT COUNT(a.invoice_id) AS jml FROM invoice_print_log a
                        WHERE a.invoice_id = @1
                        ";
            int retData;
            DataTable dt;
            try
            {
                dt = db.execSQL(SQL, invId);
                retData = ModUtils.GetFieldForInt(dt.Rows[0]["jml"]);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retData;
        }

        public int InvoicePrintLogAdd(InvoicePrintLog log)
        {
            try
            {
                // The routine's scalar result is taken as the new print count. It is stored on log
                // and also returned.
                log.PrintCount = ModUtils.GetFieldForInt(
                     db.execScalar("sp_invoice_print_log_add", log.InvoiceId, log.PrintBy, log.Remarks));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return log.PrintCount;
        }

        /// <summary>
        /// Applies one change to a sale line in four steps: log the change, find the line id for an
        /// insert, post the stock movement, then call the invoice routine for the sale. A non-empty
        /// message from any step stops the remaining steps and is returned.
        /// </summary>
        public string SaleProductRevisiAdd(SaleItemChange item)
        {
            string retValue = string.Empty;
            try
            {
                retValue = db.execScalar("sp_sale_product_log_add"
                                            , item.SaleProductId
                                            , item.SaleId
                                            , item.ProductId
                                            , item.Qty
                                            , item.UnitPrice
                                            , item.HppUnitCost
                                            , item.RevisiTypeCode
                                            , item.CreateBy).ToString();
                if (retValue != string.Empty)
                {
                    return retValue;
                }

                // For an INSERT, the new line's id is taken as the highest sale_product_id of the
                // sale. This relies on the line just inserted having the largest id.
                if (item.RevisiTypeCode == "INSERT")
                {
                    SQL = @"
                        SELECT 
	                        MAX(a.sale_product_id) AS last_id 
                        FROM sale_product a
                        WHERE a.sale_id = @1
                    ";

                    item.SaleProductId = ModUtils.GetFieldForLong(db.execSQL(SQL, item.SaleId).Rows[0][0]);
                }


                purchDao = new PurchaseDao();
                purchDao.db = db;
                TransMutasi itmTran = new TransMutasi();
                itmTran.ProductId = item.ProductId;
                itmTran.GudangCode = "GST";//GST
                // An INSERT records stock going out (O); any other RevisiTypeCode records an
                // incoming (I) movement.
                itmTran.IOFlag = item.RevisiTypeCode == "INSERT" ? "O" : "I";
                // The movement is dated with the current local date in yyyy-MM-dd form, not with
                // the sale date.
                itmTran.TransDate = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                itmTran.TransTypeCode = TRANS_TYPE_CODE.JUAL_REVISI;
                itmTran.RefTransId = item.SaleProductId; //SalesProductId
                itmTran.Qty = item.Qty;
                itmTran.UnitCost = item.HppUnitCost;
                // The cost is recomputed from the revision itself; for example, Qty 3 at
                // HppUnitCost 1500 gives TotalCost 4500.
                itmTran.TotalCost = itmTran.Qty * itmTran.UnitCost;
                retValue = purchDao.InventoryItemUpdateAdd(itmTran);
                if (retValue != string.Empty)
                {
                    return retValue;
                }

                // This runs only after the stock step succeeded, and its text becomes the method's
                // result.
                retValue = db.execScalar("sp_invoice_sale_change", item.InvoiceId, item.SaleId).ToString();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// update diskon invoice
        /// </summary>
        /// <returns></returns>
        public string InvoiceDiscountChange(Invoice inv)
        {
            try
            {
                // The routine's scalar result, converted to text, is returned directly as the
                // method's message.
                return db.execScalar("sp_invoice_discount_change"
                                            , inv.InvoiceId
                                            , inv.Discount
                                            , inv.CreateBy).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// update salesman invoice
        /// </summary>
        /// <returns></returns>
        public string InvoiceSalesmanChange(SaleMaster sale)
        {
            try
            {
                SQL = @"
                    UPDATE invoice SET
                        salesman_id = @1
                    WHERE invoice_id = @2
                ";

                // Returns empty on success, so failures surface only as exceptions.
                db.execUpdateSQL(SQL, sale.SalesmanId, sale.InvoiceId);

                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// update customer atau jatuh tempo invoice
        /// </summary>
        /// <returns></returns>
        public string InvoiceHeaderChange(SaleMaster sale, string updateType)
        {
            try
            {
                // updateType selects the change: CUSTOMER moves the sale to sale.CustomerId, and
                // DUE_DATE recomputes due_date. Any other value changes nothing but still returns
                // empty.
                if(updateType == "CUSTOMER")
                {
                    SQL = @"
                        UPDATE sales SET
                            customer_id = @1
                        WHERE sale_id = @2
                    ";

                    db.execUpdateSQL(SQL, sale.CustomerId, sale.SaleId);
                }
                else if(updateType == "DUE_DATE")
                {
                    // DueDays is formatted into the interval text, so due_date is counted from
                    // invoice_date, not from the previous due date. For example, DueDays 14 gives
                    // invoice_date plus 14 days.
                    SQL = string.Format(@"
                        UPDATE invoice SET
                            due_date = invoice_date::date + interval '{0} day'
                        WHERE invoice_id = @1
                    ", sale.DueDays);

                    db.execUpdateSQL(SQL, sale.InvoiceId);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Lists one customer's invoices with an open or closed status. filter is appended after
        /// the WHERE clause, so its parameter numbers must match the branch taken below.
        /// </summary>
        public DataTable GetInvoiceSaleList(string filter, int CustId, string saleDate, string saleCode)
        {
            try
            {
                // This local SQL shadows the field, so this method leaves the shared buffer
                // untouched. status is OPEN only for a positive balance; zero or negative balances
                // read CLOSE.
                string SQL = @"
                            SELECT 
                                    inv.invoice_id
                                   ,inv.sale_id
                                   ,sl.sale_no AS sale_code
                                   ,to_char(sl.sale_date,'DD/MM/YYYY') AS sale_date
                                   ,inv.charge_amount 
                                   ,inv.invoice_balance AS balance_due
                                   ,CASE WHEN inv.invoice_balance > 0 THEN 'OPEN' ELSE 'CLOSE' END AS status
                            FROM invoice inv
                            INNER JOIN sales sl ON inv.sale_id = sl.sale_id
                            WHERE  sl.customer_id = @1
                        ";

                // With a sale date the arguments bind as @1 customer, @2 saleDate and @3 saleCode;
                // without one, saleCode moves to @2. A null saleDate throws on Trim.
                if(saleDate.Trim() != string.Empty)
                {
                    return db.execSQL(SQL + filter, CustId, saleDate, saleCode);
                }
                else {
                    return db.execSQL(SQL + filter, CustId, saleCode);
                }

                
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

    }
}
