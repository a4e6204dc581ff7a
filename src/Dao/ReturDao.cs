/*
 * Reads and writes return records against a PostgreSQL connection, covering both sales returns
 * (type code "JUAL") and purchase returns (any other code). The listing and lookup methods select
 * between a sales query and a purchase query that give matching column names, so callers can bind
 * either result the same way. ReturBarangUpdate saves a return header and its lines through stored
 * procedures, posts each line to inventory through PurchaseDao and, for sales returns, books the
 * return against the invoice. ReturSaleChange adjusts the quantity of one saved sales-return line
 * in the same three steps. Every method uses the shared db connection, which must be assigned
 * before any call.
 */
using System;
using System.Data;
using ERPService.Entity;
using PgConn;

using ControlLibs.Utils;

namespace ERPService.Dao
{
    public class ReturDao
    {
        /// <summary>
        /// Connection used by every method here and handed on to the CounterDao and PurchaseDao
        /// instances created inside the methods, so they run against the same connection.
        /// </summary>
        public ClsPgConn db { get; set; }
        private CounterDao ctrDao;
        private PurchaseDao purchDao;
        /// <summary>
        /// Query text shared by most methods; each call overwrites it before running, so it holds
        /// no state between calls.
        /// </summary>
        private string SQL;

        /// <summary>
        /// Lists returns of one family, newest return date first, capped at 2000 rows. Any
        /// returType other than exactly "JUAL", including null, takes the purchase branch.
        /// strFilter is placed as raw SQL text after the fixed WHERE conditions, so it must be
        /// empty or a complete fragment that begins with AND.
        /// </summary>
        public DataTable ReturListFilter(string strFilter, string returType)
        {
            try
            {
                if (returType == "JUAL")
                {
                    SQL = @"
                        SELECT 
                           rm.retur_id
                          ,rm.retur_no
                          ,rm.retur_type_code
                          ,rm.trans_ref_id
                          ,sl.sale_no AS faktur_no
                          ,to_char(rm.retur_date, 'DD-Mon-YYYY') AS retur_date
                          ,mc.customer_name
                          ,rm.create_at
                          ,rm.total_price AS total_hpp
                        FROM retur_master rm
                        INNER JOIN sales sl ON rm.trans_ref_id = sl.sale_id
                        INNER JOIN ms_customer mc on sl.customer_id = mc.customer_id
                        WHERE
	                        rm.retur_id > 0
                        AND rm.retur_type_code = 'JUAL'
                        {0}
                        ORDER BY rm.retur_date DESC
                        LIMIT 2000    
                    ";
                }
                else
                {
                    // Purchase returns have no customer join: customer_name is a fixed text, and
                    // the stored total_hpp is returned where the sales branch returns total_price
                    // under the same column name.
                    SQL = @"
                        SELECT 
                           rm.retur_id
                          ,rm.retur_no
                          ,rm.retur_type_code
                          ,rm.trans_ref_id
                          ,pc.purchase_no AS faktur_no
                          ,to_char(rm.retur_date, 'DD-Mon-YYYY') AS retur_date
                          ,'CABANG SEMARANG' AS customer_name
                          ,rm.create_at
                          ,rm.total_hpp
                        FROM retur_master rm
                        INNER JOIN purchase pc ON rm.trans_ref_id = pc.purchase_id
                        WHERE
                            rm.retur_id > 0
                        AND rm.retur_type_code <> 'JUAL'
                        {0}
                        ORDER BY rm.retur_date DESC
                        LIMIT 2000    
                    ";
                }                 
                
                // Replaces the {0} placeholder with the caller's filter fragment; an empty filter
                // leaves only the fixed conditions.
                SQL = string.Format(SQL, strFilter);

                return db.execSQL(SQL, 0);
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds sale or purchase documents whose number contains fakturNo anywhere (LIKE with
        /// wildcards on both sides), so one search can return several rows.
        /// </summary>
        public DataTable FakturDataFindByNo(string fakturNo, string fakturType)
        {
            try
            {
                if (fakturType == "JUAL")
                {
                    // The inner join on invoice drops sales that have no invoice row, and it gives
                    // the invoice_id that ReturBarangUpdate later needs for its invoice step.
                    SQL = @"
                        SELECT 
	                         a.sale_id AS faktur_id
                            ,b.invoice_id 
                            ,to_char(a.sale_date, 'DD-Mon-YYYY') AS faktur_date
                            ,a.sale_no AS faktur_no
                            ,a.total_price AS total_amount
                        FROM sales a
                        INNER JOIN invoice b ON a.sale_id = b.sale_id
                        WHERE a.sale_no LIKE '%' || @1 || '%'
                    ";
                }
                else
                {
                    // Purchases have no invoice, so invoice_id is a constant 0, which keeps the
                    // column set identical to the sales branch.
                    SQL = @"
                        SELECT 
	                         a.purchase_id AS faktur_id
                            ,0 AS invoice_id
                            ,to_char(a.purchase_date, 'DD-Mon-YYYY') AS faktur_date
                            ,a.purchase_no AS faktur_no
                            ,a.total_items_cost AS total_amount
                        FROM purchase a
                        WHERE a.purchase_no LIKE '%' || @1 || '%'
                    ";
                }

                return db.execSQL(SQL, fakturNo);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the product lines of one sale or purchase together with qty and qty_retur, so a
        /// caller can compare how much has already been returned against the original quantity.
        /// </summary>
        public DataTable ProductListByFakturId(long fakturId, string fakturType)
        {
            try
            {
                if (fakturType == "JUAL")
                {
                    SQL = @"
                        SELECT 
	                         a.product_id
                            ,b.product_sku
                            ,b.product_name 
                            ,c.uom_name
                            ,a.qty
                            ,a.qty_retur
                            ,b.hpp_unit_cost
                        FROM sale_product a
                        INNER JOIN ms_product b ON a.product_id = b.product_id
                        INNER JOIN ms_uom c ON b.uom_id = c.uom_id
                        WHERE
	                        a.sale_id = @1
                    ";
                }
                else
                {
                    SQL = @"
                        SELECT 
                             a.product_id
                            ,b.product_sku
                            ,b.product_name 
                            ,c.uom_name
                            ,a.qty
                            ,a.qty_retur
                            ,b.hpp_unit_cost
                        FROM purchase_product a
                        INNER JOIN ms_product b ON a.product_id = b.product_id
                        INNER JOIN ms_uom c ON b.uom_id = c.uom_id
                        WHERE
                            a.purchase_id = @1
                    ";
                }
                
                return db.execSQL(SQL, fakturId);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a return in this order: a number is assigned if the return is new, the header is
        /// written, then each line is written and posted to inventory, then sales returns are
        /// booked against the invoice. The return value carries the updated retur object and an
        /// empty RetMsg on success.
        /// </summary>
        public ResultValue ReturBarangUpdate(ReturMaster retur)
        {
            ResultValue retval = new ResultValue();
            retval.RetMsg = string.Empty;
            retval.RetVal = retur;

            try
            {
                SQL = @"
                    SELECT 
	                    COUNT(a.retur_id) AS jml 
                    FROM retur_master a
                    WHERE
	                    a.trans_ref_id = @1
                    AND a.retur_type_code = @2
                ";

                ModUtils.GetFieldForInt(db.execSQL(SQL, retur.TransRefId, retur.ReturTypeCode).Rows[0][0]);

                // A ReturId of 0 marks a new return. Only then is a number generated, from the
                // sales or purchase return counter depending on the type code. An existing return
                // keeps its ReturNo.
                if (retur.ReturId == 0)
                {
                    ctrDao = new CounterDao();
                    ctrDao.db = db;
                    if (retur.ReturTypeCode == "JUAL")
                    {
                        retur.ReturNo = ctrDao.GenSaleReturnNo();
                    }
                    else {
                        retur.ReturNo = ctrDao.GenPurchaseReturnNo();
                    }
                                  
                }

                // The header procedure runs for new and existing returns alike, and its scalar
                // result replaces retur.ReturId, which the line inserts below rely on.
                retur.ReturId = ModUtils.GetFieldForLong(db.execScalar("sp_retur_master_add",
                    retur.ReturNo,
                    retur.ReturTypeCode,
                    retur.TransRefId,
                    retur.TotalHpp,
                    retur.TotalPrice,
                    retur.CreateBy
                    ));

                purchDao = new PurchaseDao();
                purchDao.db = db;

                // An empty items collection skips the loop, so only the header and, for sales, the
                // invoice step are run.
                foreach (TransMutasi item in retur.items)
                {
                    // The id returned by the line insert is stored as the item's RefTransId before
                    // the inventory posting, so the inventory movement refers to this return line.
                    item.RefTransId = ModUtils.GetFieldForLong(db.execScalar("sp_retur_detail_add",
                        retur.ReturId,
                        retur.TransRefId,
                        retur.ReturTypeCode,
                        item.ProductId,
                        item.Qty,
                        item.UnitCost,
                        item.UnitPrice
                        ));

                    retval.RetMsg = purchDao.InventoryItemUpdateAdd(item);

                    // The first non-empty inventory message returns at once with that message.
                    // Later items and the invoice step are then not run.
                    if (retval.RetMsg != string.Empty)
                    {
                        return retval;
                    } 
                }

                // Only sales returns touch the invoice. It is credited with TotalPrice using the
                // InvoiceId taken from the retur object.
                if (retur.ReturTypeCode == "JUAL")
                {
                    db.execScalar("sp_invoice_retur_add_rev1",
                        retur.InvoiceId,
                        retur.ReturId,
                        retur.TotalPrice
                        );
                }

                retval.RetVal = retur;

                return retval;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists every line of every sales return recorded against one sale, with total_price
        /// worked out per line as qty_retur * unit_price, for example 3 * 10000 = 30000.
        /// </summary>
        public DataTable ReturDetailsBySaleId(long saleId)
        {
            try
            {
                SQL = @"
                    SELECT 
	                     to_char(a.retur_date, 'DD-Mon-YYYY') AS retur_date
                        ,b.retur_detail_id
                        ,a.retur_id
                        ,c.product_id
                        ,c.product_sku
                        ,c.product_name
                        ,b.qty_retur
                        ,b.unit_price
                        ,b.unit_hpp
                        ,(b.qty_retur * b.unit_price) AS total_price
                    FROM retur_master a
                    INNER JOIN retur_details b ON a.retur_id = b.retur_id
                    INNER JOIN ms_product c ON b.product_id = c.product_id
                    WHERE
                        a.trans_ref_id = @1
                    AND a.retur_type_code = 'JUAL'
                ";

                return db.execSQL(SQL, saleId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Changes the quantity of one sales-return line. A non-empty message from any step is
        /// returned immediately and the later steps are skipped. If the first two steps succeed,
        /// the message from the final invoice procedure is returned as it is.
        /// </summary>
        public string ReturSaleChange(ReturChange rc)
        {
            string RetMsg = string.Empty;

            try
            {

                RetMsg = db.execScalar("sp_retur_sale_change",
                        rc.ReturDetailId,
                        rc.ReturId,
                        rc.ProductId,
                        rc.FromQty,
                        rc.ToQty,
                        rc.Remarks,
                        rc.CreateBy
                        ).ToString();

                // Trimming means a result made only of whitespace counts as success.
                if (RetMsg.Trim() != string.Empty)
                {
                    return RetMsg;
                }

                // Builds one inventory movement for the difference between the old and new line
                // quantities. It is booked to warehouse "GST" with today's date as a yyyy-MM-dd
                // string.
                purchDao = new PurchaseDao();
                purchDao.db = db;
                TransMutasi item = new TransMutasi();
                item.ProductId = rc.ProductId;
                item.GudangCode = "GST";
                // Raising the quantity books stock in ("I") and lowering it books stock out ("O").
                // Equal quantities also give "O", with a Qty of 0.
                item.IOFlag = rc.ToQty > rc.FromQty ? "I" : "O";
                item.TransDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                item.TransTypeCode = TRANS_TYPE_CODE.RETUR_CHANGE;
                item.RefTransId = rc.ReturDetailId;
                // Qty is the absolute difference. For example, FromQty 5 and ToQty 3 give "O" with
                // Qty 2, and TotalCost is then 2 * UnitCost.
                if (rc.ToQty > rc.FromQty)
                {
                    item.Qty = rc.ToQty - rc.FromQty;
                }
                else {
                    item.Qty = rc.FromQty - rc.ToQty;
                }
                
                item.UnitCost = rc.UnitCost;
                item.TotalCost = item.Qty * item.UnitCost;

                RetMsg = purchDao.InventoryItemUpdateAdd(item);

                if (RetMsg != string.Empty)
                {
                    return RetMsg;
                } 

                // Recalculates the invoice's return figures after the line change, using the
                // invoice and return ids from the change request.
                RetMsg = db.execScalar("sp_invoice_retur_change_rev1",
                        rc.InvoiceId,
                        rc.ReturId                        
                        ).ToString();

              
                return RetMsg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the lines of one return with per-line totals (qty * unit_hpp and qty *
        /// unit_price). uom_name and remarks are empty columns, which keep the same column set as
        /// other product grids. Uses a local query string instead of the shared SQL field.
        /// </summary>
        public DataTable ReturDetailListByReturId(long returId)
        {
            string sql;

            try
            {
                sql = @"
                    SELECT 
	                     a.product_id
                        ,a.retur_id 
                        ,pd.product_name
                        ,a.qty_retur AS qty
                        ,a.unit_hpp
                        ,a.unit_price
                        ,a.qty_retur * a.unit_hpp AS total_hpp
                        ,a.qty_retur * a.unit_price AS total_price
                        ,'' AS uom_name
                        ,'' AS remarks
                    FROM retur_details a
                    INNER JOIN ms_product pd ON a.product_id = pd.product_id
                    WHERE
	                    a.retur_id = @1
                ";

                return db.execSQL(sql, returId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
