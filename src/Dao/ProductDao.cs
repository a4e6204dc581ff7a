/*
 * Reads and writes product data by sending SQL text or stored-procedure names, with positional
 * arguments, through the ClsPgConn in db. List queries return the DataTable straight from the
 * database, and several of them union a fixed prompt row in front of the table rows. Writes either
 * run an UPDATE or DELETE directly or call a procedure whose single scalar result is returned as a
 * string; methods that build their own result use an empty string for success. The queries use two
 * sets of tables, ms_product/ms_uom and product/uom/inventory_items, so the columns returned
 * differ by method. Every method passes database exceptions on to its caller.
 */
using PgConn;
using ERPService.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using ControlLibs.Utils;

namespace ERPService.Dao
{
    public class ProductDao
    { 
        private CounterDao ctrDao;
        /// <summary>
        /// Connection wrapper used by every query. It is never assigned in this class, so it must
        /// be set before any method runs or the call fails with a NullReferenceException.
        /// </summary>
        public ClsPgConn db { get; set; }

        /// <summary>
        /// Scratch buffer for query text. Every method that reads it assigns it first in the same
        /// call, so it carries nothing between calls.
        /// </summary>
        private string SQL;
   
        #region PRODUCT TYPE
        /// <summary>
        /// Returns a fixed prompt row unioned with every row of ms_product_type, sorted by code, so
        /// the same shape can fill a choice list that starts with the prompt.
        /// </summary>
        public DataTable ProductTypeList()
        {
            SQL = @"
                    WITH JENIS AS
                    (
                        SELECT 'AAA' AS product_type_code , '==Jenis Produk==' AS product_type_desc
                        UNION ALL
                        SELECT a.product_type_code ,a.product_type_desc FROM ms_product_type a
                    )

                    SELECT * FROM JENIS a
                    ORDER BY a.product_type_code 
                ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception)
            {

                throw;
            }
        }

        public bool IsExistProductTypeCode(string kode)
        {
            SQL = @"
                SELECT 
                    COUNT(product_type_code) AS jml
                FROM product_type
                WHERE product_type_code = @1;
                ";
            try
            {
                // COUNT always yields exactly one row, so Rows[0] exists even when nothing matches
                // and jml is then 0.
                int jml = int.Parse(db.execSQL(SQL, kode).Rows[0]["jml"].ToString());

                if (jml > 0)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Passes the code and then the description to the procedure in that order. Whether a row
        /// is inserted or updated is decided inside the procedure, and nothing is returned.
        /// </summary>
        public void ProductTypeAddUpdate(ProductType pt)
        {
            try
            {
                db.execUpdate("proc_producttype_addupdate", 
                    pt.Kode, pt.Deskripsi);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns a message string when the type cannot be deleted and an empty string after a
        /// successful delete, so callers test for empty to detect success.
        /// </summary>
        public string ProductTypeDelete(string kode)
        {
            SQL = "DELETE FROM product_type WHERE product_type_code = @1";
            try {
                // The procedure's scalar must be a boolean, because the cast throws
                // InvalidCastException otherwise. A true result stops the delete before the DELETE
                // statement runs.
                bool isExist = (bool)db.execScalar("proc_product_isexist_type", kode);

                if (isExist)
                    return "Tipe Produk tidak bisa dihapus !";

                db.execUpdateSQL(SQL, kode);
                return string.Empty;
            }
            catch (Exception) {
                throw;
            }
        }
        #endregion

        #region UOM
        /// <summary>
        /// Unit list with no prompt row, ordered by id. GetUomList returns the same units with a
        /// prompt row added.
        /// </summary>
        public DataTable UOMList()
        {
            SQL = @"
                        SELECT uom_id, uom_name FROM ms_uom
                        ORDER BY uom_id
                        ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion

        #region GENERATE CODE
        /// <summary>
        /// Builds a product code from the type prefix and the next counter value that the procedure
        /// returns. A counter of 0 yields an empty string instead of a code.
        /// </summary>
        public string GenProductCode(string codeType)
        {
            try
            {
                int counter = int.Parse(db.execScalar
                    ("proc_producttype_counter", codeType).ToString());

                if (counter == 0)
                    return string.Empty;

                // The "0000" format pads to at least four digits without truncating, so prefix AB
                // with counter 7 gives AB0007 and with counter 12345 gives AB12345.
                return string.Format("{0}{1}", codeType, counter.ToString("0000"));

            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion

        #region PRODUCT MASTER
        public DataTable ProductMasterList()
        {
            // Only products without a cancel_date are listed. Inner joins drop products whose type
            // or unit row is missing, stock comes only from the inventory row with gudang_code
            // 'GST' and is 0 when that row is absent, and null prices and costs come back as 0.
            SQL = @"
                    SELECT 
                         pd.product_id::varchar(30) AS product_id
                        ,pd.product_sku
                        ,pd.product_name
                        ,pd.product_type_code
                        ,pt.product_type_desc
                        ,pd.product_desc
                        ,pd.uom_id
                        ,om.uom_name 
                        ,COALESCE(pd.price, 0) AS price
                        ,COALESCE(pd.price_grosir, 0) AS price_grosir
                        ,COALESCE(pd.price_retail, 0) AS price_retail
                        ,COALESCE(pd.hpp_unit_cost, 0) AS hpp_unit_cost
                        ,COALESCE(pd.hpp_unit_real, 0) AS hpp_unit_real
                        ,COALESCE(pi.qty_stock, 0) AS qty_stock
                        ,COALESCE(pd.stock_min, 0) AS stock_min
                    FROM ms_product pd
                    INNER JOIN ms_product_type  pt ON pd.product_type_code = pt.product_type_code
                    INNER JOIN ms_uom om ON pd.uom_id = om.uom_id
                    LEFT JOIN product_inventory pi ON pd.product_id = pi.product_id AND pi.gudang_code = 'GST'
                    WHERE pd.cancel_date IS NULL
                    ORDER BY pd.product_name
                        ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// A blank filter lists every product. Otherwise only rows whose product_code or barcode_no
        /// equals the filter are returned, so one value searches both columns.
        /// </summary>
        public DataTable ProductLookUpList(string filter)
        {
            string sqlList = @"
                                    SELECT 
                                         pd.product_id
                                        ,pd.product_code
                                        ,pd.product_name
                                        ,COALESCE(inv.qty_on_hand,0) AS qty
                                        ,COALESCE(pd.product_price,0) AS product_price
                                        ,COALESCE(pd.unit_price_stok,0) AS hpp
                                        ,uom.description AS uom_desc
                                    FROM product pd
                                    INNER JOIN uom ON pd.uom_code = uom.uom_code
                                    LEFT JOIN inventory_items inv ON pd.product_id = inv.product_id
                                ";

            string sqlFind = @"
                                    SELECT 
                                         pd.product_id
                                        ,pd.product_code
                                        ,pd.product_name
                                        ,COALESCE(inv.qty_on_hand,0) AS qty
                                        ,COALESCE(pd.product_price,0) AS product_price
                                        ,COALESCE(pd.unit_price_stok,0) AS hpp
                                        ,uom.description AS uom_desc
                                    FROM product pd
                                    INNER JOIN uom ON pd.uom_code = uom.uom_code
                                    LEFT JOIN inventory_items inv ON pd.product_id = inv.product_id
                                    WHERE
                                        pd.product_code = @1 OR pd.barcode_no = @1
                                ";

            try
            {

                // Trim makes a whitespace-only filter count as blank. A null filter throws a
                // NullReferenceException on Trim.
                if (filter.Trim() == string.Empty)
                    return db.execSQL(sqlList);
                else
                    return db.execSQL(sqlFind, filter);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Looks up a product by either its code or its barcode. LIMIT 1 caps the result at one
        /// row, even if the value matches the code of one product and the barcode of another.
        /// </summary>
        public DataTable FindProductByCode(string productCode)
        {
            string sql;
            try
            {
                // COALESCE turns a missing barcode into '' and missing quantities and prices into
                // 0, so readers of the row need no null checks for those columns.
                sql = @"
                                SELECT
                                     pd.product_id
                                    ,pd.product_code
                                    ,COALESCE(pd.barcode_no,'') AS barcode_no
                                    ,pd.product_name
                                    ,COALESCE(inv.qty_on_hand,0) AS qty
                                    ,COALESCE(pd.product_price,0) AS product_price
                                    ,COALESCE(pd.unit_price_stok,0) AS hpp
                                    ,uom.description AS uom_desc
                                FROM product pd
                                INNER JOIN uom ON pd.uom_code = uom.uom_code
                                LEFT JOIN inventory_items inv ON pd.product_id = inv.product_id
                                WHERE
                                    pd.product_code = @1 OR pd.barcode_no = @1
                                LIMIT 1
                            ";

                return db.execSQL(sql, productCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a ProductMaster that is never null. When no row matches, the object keeps its
        /// default values, so an unknown id cannot be told apart from an empty product by a null
        /// check.
        /// </summary>
        public ProductMaster GetProductById(int ProductId)
        {
            ProductMaster pm = new ProductMaster();

            this.SQL = @"SELECT * FROM ms_product WHERE product_id = @1";

            try {

                DataTable dt = db.execSQL(SQL, ProductId);

                // Only five properties are filled here; the rest of the ms_product columns are
                // ignored.
                if (dt.Rows.Count > 0)
                {
                    pm.ProductId = ModUtils.GetFieldForInt( dt.Rows[0]["product_id"]);
                    // ProductCode is read from the product_sku column.
                    pm.ProductCode = dt.Rows[0]["product_sku"].ToString();
                    pm.ProductName = dt.Rows[0]["product_name"].ToString();
                    pm.HppUnit = ModUtils.GetFieldForNum(dt.Rows[0]["hpp_unit_cost"]);
                    pm.HppUnitReal = ModUtils.GetFieldForNum(dt.Rows[0]["hpp_unit_real"]);
                }
                return pm;
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Prepends a prompt row with an empty gudang_code to the warehouse list. There is no ORDER
        /// BY, so the database decides the row order.
        /// </summary>
        public DataTable GudangList()
        {
            try {
                SQL = @"
                    SELECT '' AS gudang_code, '-Pilih Gudang-' AS gudang_name

                    UNION ALL

                    SELECT 
                       gudang_code
                      ,gudang_name
                    FROM ms_gudang
                ";

                return db.execSQL(SQL);

            }    catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// The prompt row uses uom_id 0, so ORDER BY places it ahead of every real unit whose id is
        /// greater than zero.
        /// </summary>
        public DataTable GetUomList()
        {
            SQL = @"
                        with SATUAN AS
                        (
                            SELECT 0 AS uom_id, '==Satuan==' AS uom_name 
	                        UNION ALL
                            SELECT uom_id, uom_name FROM ms_uom
                        )

                        SELECT * FROM SATUAN
                        ORDER BY uom_id
                        ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception)
            {

                throw;
            }
        }

        public string ProductMasterAddUpdate(ProductMaster pm)
        {


            string result;
            try {
              
                 // The eleven values are positional and must stay in the order the procedure
                 // declares. The procedure's scalar result is returned as text for the caller to
                 // interpret.
                 result = db.execScalar("sp_product_addupdate_rev1", 
                     pm.ProductId, pm.ProductCode, pm.ProductName, pm.ProductTypeCode, 
                      pm.Price, pm.PriceGrosir, pm.PriceRetail, pm.HppUnit, pm.UomId, pm.StokMin, pm.Description).ToString();

            }
            catch(Exception ex) { throw ex; }

            return result;

        }

        /// <summary>
        /// Deletion is left to the procedure, and its scalar reply is handed back unchanged as a
        /// string.
        /// </summary>
        public string ProductDelete(int productId)
        {
          

            string result;
            try
            {

                result = db.execScalar("proc_product_del", productId).ToString();

            }
            catch (Exception ex) { throw ex; }

            return result;

        }

        public string ProductStokInitAdd(ProductMaster pm)
        {
            try {
                // Sends the product id, the opening quantity and the unit cost to the procedure in
                // that order.
                return db.execScalar("proc_product_stok_init_add", pm.ProductId, pm.QtyAwal, pm.HppUnit).ToString();
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public string ProductHppRealUpdate(ProductMaster pm)
        {
            string result = string.Empty;
            try
            {

                SQL = @"
                            UPDATE ms_product SET
                                hpp_unit_real = @1
                            WHERE
                                product_id = @2
                            ";
                // @1 takes HppUnitReal and @2 takes ProductId. The method returns an empty string
                // whenever the update does not throw, even if no row matched.
                db.execUpdateSQL(SQL, pm.HppUnitReal, pm.ProductId);

                result = string.Empty;
            }
            catch (Exception ex) { throw ex; }

            return result;

        }

        public DataTable GetStokByProductId(int productId)
        {
            // Always returns one row with qty_awal, qty_on_hand and hpp_awal, each 0 when no
            // source row exists. The first two subqueries have no LIMIT, so each product may have
            // at most one INIT variance row and one inventory_items row; HPP_AWAL is capped with
            // LIMIT 1.
            SQL = @"
                            WITH STOK_AWAL AS
                            (
	                            SELECT 
		                            qty 	
	                            FROM inventory_item_variance itm
	                            WHERE product_id = @1 AND adjust_type = 'INIT'
                            )

                            ,STOK_JALAN AS
                            (
	                            SELECT 
		                            qty_on_hand AS qty 	
	                            FROM inventory_items itm
	                            WHERE product_id = @1 
                            )
                            
                            ,HPP_AWAL AS
                            (
                                SELECT unit_price_saldo FROM product_stok_price  
                                WHERE product_id = @1 AND is_init = 'Y' LIMIT 1
                            )

                            SELECT
	                             COALESCE((SELECT qty FROM STOK_AWAL),0) AS qty_awal
	                            ,COALESCE((SELECT qty FROM STOK_JALAN),0) AS qty_on_hand
	                            ,COALESCE((SELECT unit_price_saldo FROM HPP_AWAL),0) AS hpp_awal
                        ";
            try {
                return db.execSQL(SQL, productId);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion

        #region Product Price
        /// <summary>
        /// Each row starts with cek set to false and is_edit set to 'N' as initial flags. Products
        /// with no 'PCS' entry get last_cost 0, and avg_cost is read from unit_price_stok.
        /// </summary>
        public DataTable ProductPriceList()
        {
            // LAST_COST picks the newest purchase ('PCS') entry per product by highest product_price_id.
            SQL = @"
                            WITH LAST_ID AS
                            (
	                            SELECT 
		                             ps.product_id
		                            ,MAX(ps.product_price_id) AS last_id
	                            FROM product_stok_price  ps
	                            WHERE
		                            ps.trans_type = 'PCS'
	                            GROUP BY ps.product_id
                            )

                            ,LAST_COST AS
                            (
	                            SELECT 
		                             ps.product_id
		                            ,ps.unit_price AS last_cost 
	                            FROM product_stok_price  ps
	                            INNER JOIN LAST_ID li ON ps.product_price_id = li.last_id
                            )


                            SELECT 
	                             false AS cek
	                            ,pd.product_id
	                            ,pd.product_code
	                            ,pd.product_name
	                            ,uom.description AS uom_desc
	                            ,COALESCE(lc.last_cost,0) AS last_cost
	                            ,COALESCE(pd.unit_price_stok,0) AS avg_cost
	                            ,COALESCE(pd.product_price,0) AS product_price 
	                            ,'N'::char AS is_edit
                            FROM product pd
                            INNER JOIN uom ON pd.uom_code = uom.uom_code
                            LEFT JOIN LAST_COST lc ON pd.product_id = lc.product_id
                            ORDER BY pd.product_name
                        ";
            try {
                return db.execSQL(SQL);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public string ProductPricingAdd(List<ProductPrice> pcList)
        {
            try {
                SQL = @"
                            UPDATE product SET
                                product_price = @1
                            WHERE
                                product_id = @2
                            ";

                // Each level's final price is recomputed from the new base price minus that
                // level's stored discount_price. For example, price 10000 and discount_price 500
                // give a final price of 9500.
                string sqlLevel = @"
                            UPDATE product_price_level SET
	                             product_price = @1
	                            ,product_price_final = (@1 - discount_price)
                            where
	                            product_id = @2
                            ";

                // Runs two updates per item: the base price on product, then every price level of
                // that product. An empty list makes no changes and still returns an empty string.
                foreach (ProductPrice pc in pcList) {
                    db.execUpdateSQL(SQL, pc.Price, pc.ProductId);
                    db.execUpdateSQL(sqlLevel, pc.Price, pc.ProductId);
                }

                return string.Empty;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Returns one product's price levels with the highest qty_level first. The date is
        /// formatted as text and qty_level is turned into a label such as " &gt;= 10".
        /// </summary>
        public DataTable ProductPriceLevelListByProdId(int ProductId)
        {
            SQL = @"
                            SELECT 
	                             pl.id
	                            ,to_char(pl.price_date,'DD/MM/YYYY - HH24:MI') AS price_date
	                            ,pl.product_price
	                            ,' >= ' || pl.qty_level::varchar AS qty_level
	                            ,pl.discount
	                            ,pl.discount_price
	                            ,pl.product_price_final 	
                            FROM product_price_level  pl
                            WHERE pl.product_id = @1
                            ORDER BY pl.qty_level DESC
                        ";

            try
            {
                return db.execSQL(SQL, ProductId);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public string ProductPriceLevelAdd(ProductPrice pc)
        {
            try
            {
                // The final price is computed here as Price minus Diskon before it is sent. For
                // example, 10000 minus 1500 sends 8500.
                return db.execScalar("prod_product_price_level_add",
                    pc.ProductId, pc.QtyLevel, pc.Price, pc.Diskon, pc.Price - pc.Diskon).ToString();
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Finds the discount of the highest qty_level that does not exceed qty. With levels 10
        /// (discount 500) and 50 (discount 2000), a qty of 30 returns 500, 50 returns 2000, and 5
        /// finds no row and returns 0.
        /// </summary>
        public decimal ProductPriceLevelDiscountById(int productId, decimal qty)
        {
            SQL = @"
                        SELECT 
	                        COALESCE(pp.discount_price,0) AS discount 
                        FROM product_price_level  pp
                        WHERE
	                        pp.product_id = @1
                        AND 	pp.qty_level <= @2
                        ORDER BY pp.qty_level DESC
                        LIMIT 1
                        ";
            try {
                DataTable dt = db.execSQL(SQL, productId, qty);
                if (dt.Rows.Count > 0)
                {
                    return ModUtils.GetFieldForNum(dt.Rows[0]["discount"]);
                }

                return 0;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Removes the level row permanently, selected by its own id rather than by product.
        /// </summary>
        public void ProductPriceLevelDelete(long prodLevelId)
        {
            try {
                SQL = @"
                                DELETE FROM product_price_level
                                WHERE id = @1
                            ";
                db.execUpdateSQL(SQL, prodLevelId);

            }
            catch(Exception ex) {
                throw ex;
            }
        }

        #region SATUAN BARANG
        public string SatuanBarangAddOrUpdate(string KodeSatuan, string NamaSatuan, bool IsNew)
        {
            try
            {
                // IsNew is sent to the procedure alongside the code and name, so the procedure
                // decides between insert and update. Its scalar reply is returned as text.
                return db.execScalar("proc_uom_add_update", KodeSatuan, NamaSatuan, IsNew).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string SatuanBarangDelete(string KodeSatuan)
        {
            try
            {
                // The procedure performs the delete, and its scalar reply is returned as text.
                return db.execScalar("proc_uom_delete", KodeSatuan).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Product Konversi
        public string ProductKonversiAddUpdate(ProductConversi pc)
        {
            try
            {
                // Sends the source product, target product, conversion quantity and IsNew flag, in
                // that order, to the procedure.
                return db.execScalar("proc_product_conversi_add_update", pc.FromProductId, pc.ToProductId, pc.QtyConvert, pc.IsNew).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ProductKonversiDelete(int IdConvert)
        {
            try {
                // Ends a conversion by stamping thru_date with the current time instead of
                // deleting the row.
                SQL = @"
                    UPDATE product_conversi SET
                        thru_date = NOW()
                    WHERE id_conversi = @1;
                ";

                db.execUpdateSQL(SQL, IdConvert);

            }
            catch (Exception ex) {
                throw ex;
            }
        }
        #endregion

        #region Product UpdBarcode
        public void ProductUpdBarcode(List<ProductMaster> itmDets)
        {
            try
            {
                SQL = @"
                            UPDATE product SET
                                barcode_no = @1
                            WHERE product_id = @2
                            ";

                // Issues one UPDATE per item. An empty list runs nothing, and the loop stops at
                // the first exception.
                foreach (ProductMaster itm in itmDets)
                {
                    db.execUpdateSQL(SQL, itm.BarcodeNo, itm.ProductId);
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
