/*
 * Reads and records warehouse stock: lists stock adjustments, per-warehouse product stock,
 * adjustment types and open expiry batches, and records transfers, adjustments and batch changes.
 * Each method puts its statement in the shared SQL field and runs it through db, so db must be set
 * before any call. Transfers and adjustments first call a stored function that returns a new id
 * and unit cost. They then build TransMutasi movements and pass them to
 * PurchaseDao.InventoryItemUpdateAdd on the same db. String results are error messages, and an
 * empty string means success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PgConn;
using ControlLibs;
using ControlLibs.Utils;
using ERPService.Entity;
using System.Transactions;

namespace ERPService.Dao {
    public class InventoryDao {
        private CounterDao     ctrDao;
        /// <summary>
        /// Replaced with a new PurchaseDao in each movement method and given this instance's db, so
        /// inventory updates go through the same connection.
        /// </summary>
        private PurchaseDao    purchDao;
        /// <summary>
        /// Overwritten at the start of every method, so it only holds the statement of the call in
        /// progress.
        /// </summary>
        private string         SQL;

        /// <summary>
        /// Must be assigned before any method is called, because every query, including those made
        /// through PurchaseDao, runs on it.
        /// </summary>
        public ClsPgConn db { get; set; }

        /// <summary>
        /// awal and akhir are date strings in YYYY-MM-DD form, and the range includes both days.
        /// </summary>
        public DataTable AdjustStokList(string awal, string akhir) {

            // The upper bound adds one day and uses a strict less-than, so adjustments stamped at
            // any time on the akhir day still match.
            SQL = @"
                            SELECT adj.adjust_stok_id,
                                adj.adjust_stok_no,
                                adj.adjust_stok_date,
                                to_char(adj.adjust_stok_date, 'DD/MM/YYYY'::text) AS adjust_stok_date_str,
                                adj.remarks
                            FROM adjust_stok adj
                            WHERE
		                         adj.adjust_stok_date >= to_timestamp(@1,'YYYY-MM-DD')
		                    AND  adj.adjust_stok_date < to_timestamp(@2,'YYYY-MM-DD') + interval '1 day';
                        ";

            try {
                return db.execSQL(SQL,awal, akhir);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Returns products with their stock quantity and unit name for one warehouse, sorted by
        /// product name.
        /// </summary>
        public DataTable ProductStokList(string gudangCode) {
             
            // The outer WHERE tests inv.gudang_code again, which drops products that have no
            // product_inventory row for the warehouse. Products whose uom_id has no ms_uom match
            // are also excluded by the inner join.
            SQL = @"
                WITH STOK AS
                (
                  SELECT 
  	                 inv.product_id
                    ,inv.gudang_code
                    ,inv.qty_stock
                  FROM product_inventory inv 
                  WHERE
                       inv.gudang_code = @1
                )

                SELECT 
                   pd.product_id
                  ,pd.product_sku
                  ,pd.product_name
                  ,inv.gudang_code
                  ,gd.gudang_name  
                  ,om.uom_name
                  ,COALESCE(inv.qty_stock,0.00) AS qty_stock
                FROM ms_product pd
                INNER JOIN ms_uom om ON pd.uom_id = om.uom_id
                LEFT JOIN STOK inv ON pd.product_id = inv.product_id
                LEFT JOIN ms_gudang gd ON inv.gudang_code = gd.gudang_code
                WHERE 
	                inv.gudang_code = @1 
                ORDER BY pd.product_name
                        ";

            try {
                return db.execSQL(SQL, gudangCode);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Records a transfer of one product between two warehouses, then posts an outgoing
        /// movement at the source and an incoming one at the destination. Both movements use the id
        /// and unit cost returned by the stored function.
        /// </summary>
        public string MutasiBarangAdd(MutasiBarang mutasi) {
            string         hasil = string.Empty;
            TransMutasi    uptFrom = new TransMutasi();
            TransMutasi    uptTo = new TransMutasi();

            try {
                // The function returns a record, so the AS column list is needed to give the
                // result its types and the names read below.
                SQL = @"SELECT * FROM sp_mutasi_barang_add(@1, @2, @3, @4, @5) AS (mutasi_id bigint, unit_cost numeric(18));";
                DataTable dt = db.execSQL(SQL,
                    mutasi.ProductId,
                    mutasi.FromGudangCode,
                    mutasi.ToGudangCode,
                    mutasi.QtyMutasi,
                    mutasi.CreateBy
                    );
                // Only the first row is read, and the id and cost are written back onto the
                // caller's object.
                mutasi.MutasiId = ModUtils.GetFieldForLong(dt.Rows[0]["mutasi_id"]);
                mutasi.UnitCost = ModUtils.GetFieldForNum(dt.Rows[0]["unit_cost"]);

                //update inventory gudang FROM ---------------
                purchDao = new PurchaseDao();
                purchDao.db = db;
                uptFrom.ProductId = mutasi.ProductId;
                uptFrom.GudangCode = mutasi.FromGudangCode;
                // "O" marks stock leaving the source warehouse, and "I" below marks stock entering
                // the destination.
                uptFrom.IOFlag = "O";
                // Today's date only, with the time dropped, formatted as yyyy-MM-dd.
                uptFrom.TransDate = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                uptFrom.TransTypeCode = TRANS_TYPE_CODE.MUTASI;
                uptFrom.RefTransId = mutasi.MutasiId;
                uptFrom.Qty = mutasi.QtyMutasi;
                uptFrom.UnitCost = mutasi.UnitCost;
                // For example, 10 units at a unit cost of 2500 give a total cost of 25000.
                uptFrom.TotalCost = mutasi.QtyMutasi * mutasi.UnitCost;
                hasil = purchDao.InventoryItemUpdateAdd(uptFrom);
                // If the outgoing posting returns a message, the method returns it before the
                // destination is touched, while the transfer record from the stored function
                // already exists.
                if (hasil != string.Empty) return hasil;

                // update inventory TO ------------------------
                uptTo.ProductId = mutasi.ProductId;
                uptTo.GudangCode = mutasi.ToGudangCode;
                uptTo.IOFlag = "I";
                uptTo.TransDate = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                uptTo.TransTypeCode = TRANS_TYPE_CODE.MUTASI;
                uptTo.RefTransId = mutasi.MutasiId;
                uptTo.Qty = mutasi.QtyMutasi;
                uptTo.UnitCost = mutasi.UnitCost;
                uptTo.TotalCost = mutasi.QtyMutasi * mutasi.UnitCost;
                hasil = purchDao.InventoryItemUpdateAdd(uptTo);

                // Returns the incoming posting's message, or an empty string.
                return hasil;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Records a stock count change in one warehouse from FromQty to ToQty and posts the
        /// difference as a single movement.
        /// </summary>
        public string AdjustStokAdd(AdjustStok adj) {
            string          hasil = string.Empty;
            DataTable       dt;
            TransMutasi     upt;
            
            try {
                SQL = @"SELECT * FROM sp_adjust_stock_add(@1, @2, @3, @4, @5, @6) AS (adjust_id bigint, unit_cost numeric(18));";
                dt = db.execSQL(SQL,
                    adj.ProductId,
                    adj.GudangCode,
                    adj.FromQty,
                    adj.ToQty,
                    adj.Remarks,
                    adj.CreateBy
                    );
                adj.AdjustStokId = ModUtils.GetFieldForLong(dt.Rows[0]["adjust_id"]);
                adj.UnitCost = ModUtils.GetFieldForNum(dt.Rows[0]["unit_cost"]);

                // update inventory ------------------------
                upt = new TransMutasi();
                upt.ProductId = adj.ProductId;
                upt.GudangCode = adj.GudangCode;
                // Equal quantities fall into "O" and give a movement quantity of 0.
                upt.IOFlag = (adj.ToQty > adj.FromQty) ? "I" : "O";
                upt.TransDate = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                upt.TransTypeCode = TRANS_TYPE_CODE.ADJUST;
                upt.RefTransId = adj.AdjustStokId;
                // The quantity is always the absolute difference. For example, FromQty 12 and
                // ToQty 8 give "O" with 4, and FromQty 8 and ToQty 12 give "I" with 4.
                if (adj.ToQty > adj.FromQty) {
                    upt.Qty = adj.ToQty - adj.FromQty;
                }
                else {
                    upt.Qty = adj.FromQty - adj.ToQty;
                }
                upt.UnitCost = adj.UnitCost;
                // Total cost uses the unit cost returned by the stored function, not any cost on
                // the caller's object.
                upt.TotalCost = upt.Qty * upt.UnitCost;

                purchDao = new PurchaseDao();
                purchDao.db = db;
                hasil = purchDao.InventoryItemUpdateAdd(upt);

                return hasil;
            }
            catch (Exception ex) {
                throw ex;
            }



        }

        /// <summary>
        /// Works like AdjustStokAdd, but first validates the adjustment type and transaction
        /// reference and passes both to the stored function.
        /// </summary>
        public string AdjustStokAddRev1(AdjustStok adj) {
            // adanya penambahan param AdjustTypeCode dan TransRefNo

            string          hasil = string.Empty;
            DataTable       dt;
            TransMutasi     upt;

            try {
                // cek validitas referensi ------------------------------------
                hasil = db.execScalar("sp_adjust_transref_validate",
                           adj.AdjustTypeCode,
                           adj.TransRefNo
                           ).ToString();
                // A non-blank result from the validation procedure is returned as is, and nothing
                // is saved or posted.
                if (hasil.Trim() != string.Empty) return hasil;

                // save stok adjust -------------------------------------------
                SQL = @"SELECT * FROM sp_adjust_stock_addRev1(@1, @2, @3, @4, @5, @6, @7, @8) AS (adjust_id bigint, unit_cost numeric(18));";
                // The eight arguments match @1 to @8 in order, with the type code and reference
                // number last.
                dt = db.execSQL(SQL,
                    adj.ProductId,
                    adj.GudangCode,
                    adj.FromQty,
                    adj.ToQty,
                    adj.Remarks,
                    adj.CreateBy,
                    adj.AdjustTypeCode,
                    adj.TransRefNo
                    );
                adj.AdjustStokId    = ModUtils.GetFieldForLong(dt.Rows[0]["adjust_id"]);
                adj.UnitCost        = ModUtils.GetFieldForNum(dt.Rows[0]["unit_cost"]);

                // update inventory ------------------------
                upt = new TransMutasi();
                upt.ProductId = adj.ProductId;
                upt.GudangCode = adj.GudangCode;
                // The direction and quantity rules are the same as in AdjustStokAdd: a rise posts
                // "I" and a fall or no change posts "O", each with the absolute difference.
                upt.IOFlag = (adj.ToQty > adj.FromQty) ? "I" : "O";
                upt.TransDate = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                upt.TransTypeCode = TRANS_TYPE_CODE.ADJUST;
                upt.RefTransId = adj.AdjustStokId;
                if (adj.ToQty > adj.FromQty) {
                    upt.Qty = adj.ToQty - adj.FromQty;
                }
                else {
                    upt.Qty = adj.FromQty - adj.ToQty;
                }
                upt.UnitCost = adj.UnitCost;
                upt.TotalCost = upt.Qty * upt.UnitCost;

                purchDao = new PurchaseDao();
                purchDao.db = db;
                hasil = purchDao.InventoryItemUpdateAdd(upt);

                return hasil;
            }
            catch (Exception ex) {
                throw ex;
            }

        }

        /// <summary>
        /// Returns every adjustment type code with its description, unfiltered.
        /// </summary>
        public DataTable AdjustTypesList() {
            try {

                SQL = @"SELECT adjust_type_code, adjust_type_desc FROM adjust_types";
                return db.execSQL(SQL);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Lists open batches, meaning those with no close_date and a positive balance, for one
        /// product, with the earliest expiry first.
        /// </summary>
        public DataTable GetInventoryBatchList(int productId) {
            // is_edited is a constant 'N' column added to every row and is not stored in the
            // table.
            SQL = @"
                        SELECT
                           itm.batch_id
                          ,itm.product_id
                          ,itm.expired_date
                          ,itm.qty_saldo
                          ,'N' AS is_edited  
                        FROM inventory_item_batch itm
                        WHERE itm.product_id = @1
                        AND itm.close_date IS NULL
                        AND itm.qty_saldo > 0
                        ORDER BY itm.expired_date
                        ";
            try {
                return db.execSQL(SQL, productId);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Adds one expiry batch for a product after a stored procedure check, which is passed the
        /// product, container and adjust quantity.
        /// </summary>
        public string InventoryBatchAdjustAdd(AdjustBatchExpired exp) {
            try {
                SQL = @"
                            INSERT INTO inventory_item_batch(
                                         product_id
                                        ,container_code
                                        ,expired_date
                                        ,qty_adjust
                                        ,qty_saldo)
                                VALUES (@1
                                       ,@2
                                       ,to_timestamp(@3,'YYYY-MM-DD')::date
                                       ,@4
                                       ,@5);
                            ";

                // cek product ada dalam batch atau tidak
                String res = db.execScalar("proc_inventory_batch_adjust_cek", exp.ProductId, exp.ContainerId, exp.QtyAdjust).ToString();
                // If the check returns a non-blank message, it is returned and no row is inserted.
                if (res.Trim() != string.Empty) return res;

                // ContainerId is stored in container_code, and ExpiredDate must be a YYYY-MM-DD
                // string.
                db.execUpdateSQL(SQL
                                        ,exp.ProductId
                                        ,exp.ContainerId
                                        ,exp.ExpiredDate
                                        ,exp.QtyAdjust
                                        ,exp.QtySaldo
                                        );               
                return string.Empty;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the expiry date and quantity of each listed batch, then asks a stored procedure
        /// whether the batch quantities agree for the product and container.
        /// </summary>
        public string InventoryBatchAdjustUpdate(List<AdjustBatchExpired> expList) {
            string         hasil = string.Empty;

            try {
                // @2 is used for both qty_adjust and qty_saldo, so the balance is reset to the
                // adjusted quantity.
                SQL = @"
                            UPDATE inventory_item_batch SET
                                         expired_date = to_timestamp(@1,'YYYY-MM-DD')::date
                                        ,qty_adjust = @2
                                        ,qty_saldo = @2
                            WHERE batch_id = @3
                            ";

                foreach (AdjustBatchExpired itm in expList) {
                    db.execUpdateSQL(SQL
                                            , itm.ExpiredDate
                                            , itm.QtyAdjust
                                            , itm.BatchId
                                            );

                    // The check runs after that item's UPDATE has executed, so every row up to and
                    // including the failing one has already changed when the message is returned.
                    if (itm.QtyAdjust <= 0) {
                        hasil = "Qty Adjust tidak boleh <= 0 (Nol) !";
                        return hasil;
                    }
                }

                // cek kesesuaian qty ---------------------------------------
                hasil = db.execScalar("proc_inventory_batch_adjust_compare_qty"
                                        ,expList[0].ProductId
                                        ,expList[0].ContainerId
                                        ).ToString();                 

                // An empty result means the quantities agree; anything else is the procedure's
                // message.
                return hasil;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Closes a batch instead of deleting the row, by setting close_date to the current time
        /// and qty_saldo to 0. Either change keeps it out of GetInventoryBatchList.
        /// </summary>
        public void InventoryAdjustBatchDelete(AdjustBatchExpired exp) {
            try {
                SQL = @"UPDATE inventory_item_batch SET
                                 close_date = NOW()
                                ,qty_saldo = 0
                             WHERE batch_id = @1
                            ";
                db.execUpdateSQL(SQL
                                        , exp.BatchId
                                        );
                
            }
            catch (Exception ex) {
                throw ex;
            }
        }

    }
    
}
