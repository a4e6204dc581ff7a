/*
 * Exercises ProductService against a live database: product types, units, product masters,
 * lookups, opening stock, selling prices, quantity price levels and product conversions. Each test
 * creates its own records under fresh codes from TestData.Code and helpers such as NewProduct, so
 * no test depends on rows made by another. Every result is read back through the service's list
 * and lookup tables. Rows are located with Row, which gives null when nothing matches. Write
 * methods report success as an empty string and refusal as a non-empty message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using Xunit;
using static ERPService.Tests.TestData;

namespace ERPService.Tests
{
    public class ProductTests
    {
        private readonly ProductService svc = new ProductService();

        /// <summary>
        /// Converts whatever numeric type the column holds to decimal, so it can be compared with
        /// decimal literals such as 14000m.
        /// </summary>
        private static decimal Num(DataRow r, string col)
        {
            return Convert.ToDecimal(r[col]);
        }

        /// <summary>
        /// Returns the fresh code. The add result is not checked here; callers confirm the type
        /// through IsExistProductTypeCode or the list.
        /// </summary>
        private string NewType()
        {
            string code = TestData.Code("T");
            svc.ProductTypeAddUpdate(new ProductType { Kode = code, Deskripsi = "Jenis " + code });
            return code;
        }

        /// <summary>
        /// The add call does not hand back the unit id, so the new unit is found again by its
        /// unique name to read uom_id. An empty id with the flag true is the add case, while
        /// Units_AddRenameDelete passes an existing id with false to rename.
        /// </summary>
        private int NewUom()
        {
            string name = TestData.Code("U");
            Assert.Equal("", svc.SatuanBarangAddOrUpdate("", name, true));
            return Convert.ToInt32(Row(svc.GetUomList(), "uom_name", name)["uom_id"]);
        }

        [Fact]
        public void ProductTypes_AddUpdateListDelete()
        {
            string code = NewType();
            Assert.True(svc.IsExistProductTypeCode(code));
            // The same add-update call with an existing code changes the description instead of
            // adding a second type.
            svc.ProductTypeAddUpdate(new ProductType { Kode = code, Deskripsi = "Ubah" });
            Assert.Equal("Ubah", Row(svc.ProductTypeList(), "product_type_code", code)["product_type_desc"]);

            // A delete must hide the type from both the existence check and the list.
            Assert.Equal("", svc.ProductTypeDelete(code));
            Assert.False(svc.IsExistProductTypeCode(code));
            Assert.Null(Row(svc.ProductTypeList(), "product_type_code", code));
        }

        [Fact]
        public void Units_AddRenameDelete()
        {
            int id = NewUom();
            string name = TestData.Code("V");
            Assert.Equal("", svc.SatuanBarangAddOrUpdate(id.ToString(), name, false));
            Assert.Equal(name, Row(svc.GetUomList(), "uom_id", id)["uom_name"]);

            Assert.Equal("", svc.SatuanBarangDelete(id.ToString()));
            Assert.Null(Row(svc.GetUomList(), "uom_id", id));
        }

        [Fact]
        public void ProductMaster_AddUpdateHppRealDelete()
        {
            ProductMaster pm = NewProduct(10000);
            DataRow r = Row(svc.ProductMasterList(), "product_id", pm.ProductId);
            Assert.Equal("Deskripsi", r["product_desc"]);
            Assert.Equal(pm.UomId, Convert.ToInt32(r["uom_id"]));
            Assert.Equal(14000m, Num(r, "price_grosir"));
            Assert.Equal(10000m, Num(r, "hpp_unit_cost"));
            Assert.Equal(2m, Num(r, "stock_min"));

            pm.ProductName = "Produk Baru";
            pm.Price = 16000;
            Assert.Equal("", svc.ProductMasterAddUpdate(pm));
            pm.HppUnitReal = 9500;
            // The real unit cost has its own save call. The read that follows shows both it and
            // the earlier name and price change.
            Assert.Equal("", svc.ProductHppRealUpdate(pm));
            r = Row(svc.ProductMasterList(), "product_id", pm.ProductId);
            Assert.Equal("Produk Baru", r["product_name"]);
            Assert.Equal(16000m, Num(r, "price"));
            Assert.Equal(9500m, Num(r, "hpp_unit_real"));

            Assert.Equal("", svc.ProductDelete(pm.ProductId));
            Assert.Null(Row(svc.ProductMasterList(), "product_id", pm.ProductId));
        }

        [Fact]
        public void FindProduct_ByCodeAndBarcode()
        {
            ProductMaster pm = NewProduct(10000);
            DataRow r = svc.FindProductByCode(pm.ProductCode).Rows[0];
            Assert.Equal(pm.ProductId, Convert.ToInt32(r["product_id"]));
            // A product created with cost 10000 is found at a selling price of 15000.
            Assert.Equal(15000m, Num(r, "product_price"));

            string barcode = TestData.Code("8");
            // ProductUpdBarcode takes a list of products. Afterwards FindProductByCode matches the
            // barcode as well as the product code.
            svc.ProductUpdBarcode(new List<ProductMaster> { new ProductMaster { ProductId = pm.ProductId, BarcodeNo = barcode } });
            r = svc.FindProductByCode(barcode).Rows[0];
            Assert.Equal(pm.ProductCode, r["product_code"]);
            Assert.Equal(barcode, r["barcode_no"]);
            Assert.Single(svc.ProductLookUpList(barcode).Rows);
            // A single space as the lookup term still returns this product.
            Assert.NotNull(Row(svc.ProductLookUpList(" "), "product_id", pm.ProductId));
        }

        [Fact]
        public void OpeningStock_IsWrittenAndReadBack()
        {
            // The second NewProduct argument is the opening quantity. The test expects 12 in
            // qty_awal, in qty_on_hand and in the stock columns of both lists, and the cost 9000
            // as hpp_awal.
            ProductMaster pm = NewProduct(9000, 12);
            DataRow r = svc.GetStokByProductId(pm.ProductId).Rows[0];
            Assert.Equal(12m, Num(r, "qty_awal"));
            Assert.Equal(12m, Num(r, "qty_on_hand"));
            Assert.Equal(9000m, Num(r, "hpp_awal"));
            Assert.Equal(12m, Num(Row(svc.ProductMasterList(), "product_id", pm.ProductId), "qty_stock"));
            Assert.Equal(12m, Num(svc.FindProductByCode(pm.ProductCode).Rows[0], "qty"));

            // Opening stock is set only once: a second ProductStokInitAdd is refused and on-hand
            // stays 12, not 24.
            Assert.NotEqual("", svc.ProductStokInitAdd(pm));
            Assert.Equal(12m, Num(svc.GetStokByProductId(pm.ProductId).Rows[0], "qty_on_hand"));
        }

        [Fact]
        public void SellingPrices_ListAndSave()
        {
            ProductMaster pm = NewProduct(10000);
            Assert.Equal("", svc.ProductPriceLevelAdd(new ProductPrice { ProductId = pm.ProductId, QtyLevel = 10, Price = 15000, Diskon = 1000 }));
            DataRow r = Row(svc.ProductPriceList(), "product_id", pm.ProductId);
            // With no purchase yet, last_cost is 0 while avg_cost starts at the product's cost of
            // 10000.
            Assert.Equal(0m, Num(r, "last_cost"));
            Assert.Equal(10000m, Num(r, "avg_cost"));
            Assert.Equal(15000m, Num(r, "product_price"));

            // The last cost is the newest purchase's, whatever a return to the supplier was priced at.
            var pur = new PurchaseService();
            PurchaseMaster pc = PurchaseTests.Order(NewSupplier(), pm.ProductId, 10, 2500);
            Assert.Equal("", pur.PurchaseAddUpdate(pc).RetMsg);
            PurchaseReturn prt = PurchaseTests.Return(pc, pm, 1);
            prt.Items[0].UnitPrice = 2400;
            Assert.Equal("", pur.PurchaseReturnAdd(prt).RetMsg);
            Assert.Equal(2500m, Num(Row(svc.ProductPriceList(), "product_id", pm.ProductId), "last_cost"));

            // Repricing to 17000 rewrites the master price, and the level keeps its 1000 discount
            // as an amount. The final price is 17000 - 1000 = 16000, and the discount column shows
            // 1000 / 17000 * 100, rounded to 5.88.
            Assert.Equal("", svc.ProductPricingAdd(new List<ProductPrice> { new ProductPrice { ProductId = pm.ProductId, Price = 17000 } }));
            Assert.Equal(17000m, Num(Row(svc.ProductMasterList(), "product_id", pm.ProductId), "price"));
            DataRow level = svc.ProductPriceLevelListByProdId(pm.ProductId).Rows[0];
            Assert.Equal((16000m, 5.88m), (Num(level, "product_price_final"), Num(level, "discount")));
        }

        [Fact]
        public void PriceLevels_AddReadDiscountDelete()
        {
            ProductMaster pm = NewProduct(10000);
            Assert.Equal("", svc.ProductPriceLevelAdd(new ProductPrice { ProductId = pm.ProductId, QtyLevel = 10, Price = 15000, Diskon = 500 }));
            Assert.Equal("", svc.ProductPriceLevelAdd(new ProductPrice { ProductId = pm.ProductId, QtyLevel = 50, Price = 15000, Diskon = 1500 }));
            // A second level at the same quantity of 50 is refused, so only two levels exist.
            Assert.NotEqual("", svc.ProductPriceLevelAdd(new ProductPrice { ProductId = pm.ProductId, QtyLevel = 50, Price = 15000, Diskon = 100 }));

            DataTable levels = svc.ProductPriceLevelListByProdId(pm.ProductId);
            Assert.Equal(2, levels.Rows.Count);
            // Levels come back with the highest quantity first and the threshold as text. The 50
            // level's final price is 15000 - 1500 = 13500.
            Assert.Equal(" >= 50", levels.Rows[0]["qty_level"]);
            Assert.Equal(13500m, Num(levels.Rows[0], "product_price_final"));
            // A quantity gets the discount of the highest level it reaches. 5 is below every level
            // and gets 0, 30 gets the 10 level's 500, and 60 gets the 50 level's 1500.
            Assert.Equal(0m, svc.ProductPriceLevelDiscountById(pm.ProductId, 5));
            Assert.Equal(500m, svc.ProductPriceLevelDiscountById(pm.ProductId, 30));
            Assert.Equal(1500m, svc.ProductPriceLevelDiscountById(pm.ProductId, 60));

            // With the 50 level removed, a quantity of 60 drops back to the 10 level's 500.
            svc.ProductPriceLevelDelete((long)levels.Rows[0]["id"]);
            Assert.Equal(500m, svc.ProductPriceLevelDiscountById(pm.ProductId, 60));
        }

        [Fact]
        public void Conversions_AddUpdateEnd()
        {
            ProductMaster from = NewProduct(10000), to = NewProduct(10000);
            var pc = new ProductConversi { FromProductId = from.ProductId, ToProductId = to.ProductId, QtyConvert = 12, IsNew = true };
            Assert.Equal("", svc.ProductKonversiAddUpdate(pc));
            // Adding the same from-to pair again while IsNew is still true is refused. Setting
            // IsNew to false makes the next call an update.
            Assert.NotEqual("", svc.ProductKonversiAddUpdate(pc));
            pc.IsNew = false;
            pc.QtyConvert = 24;
            Assert.Equal("", svc.ProductKonversiAddUpdate(pc));

            // Reads product_conversi directly. A row whose thru_date is still null counts as
            // active.
            Func<DataTable> active = () => new AccessService().ExecSql4Report(
                "SELECT id_conversi, qty_convert FROM product_conversi WHERE from_product_id = @1 AND thru_date IS NULL",
                new object[] { from.ProductId });
            // Single checks that exactly one active conversion remains after the update, and that
            // it now carries 24.
            DataRow r = active().Rows.Cast<DataRow>().Single();
            Assert.Equal(24m, Num(r, "qty_convert"));
            // After the delete, the active-row query comes back empty.
            svc.ProductKonversiDelete((int)r["id_conversi"]);
            Assert.Empty(active().Rows);
        }

        [Fact]
        public void ProductTypeInUse_IsRefused()
        {
            ProductMaster pm = NewProduct(10000);
            // A type still used by a product is refused with this exact message and stays listed.
            Assert.Equal("Tipe Produk tidak bisa dihapus !", svc.ProductTypeDelete(pm.ProductTypeCode));
            Assert.NotNull(Row(svc.ProductTypeList(), "product_type_code", pm.ProductTypeCode));
        }

        [Fact]
        public void UnitInUse_IsRefused()
        {
            ProductMaster pm = NewProduct(10000);
            // A unit used by a product is refused the same way and stays listed.
            Assert.NotEqual("", svc.SatuanBarangDelete(pm.UomId.ToString()));
            Assert.NotNull(Row(svc.GetUomList(), "uom_id", pm.UomId));
        }

        [Fact]
        public void DuplicateSku_IsRefusedAndRolledBack()
        {
            ProductMaster pm = NewProduct(10000);
            // dup is a new object and other is an already saved product, so ProductMasterAddUpdate
            // is tried both ways with pm's code.
            var dup = new ProductMaster { ProductCode = pm.ProductCode, ProductName = "Lain", ProductTypeCode = pm.ProductTypeCode, UomId = pm.UomId };
            Assert.NotEqual("", svc.ProductMasterAddUpdate(dup));
            ProductMaster other = NewProduct(10000);
            other.ProductCode = pm.ProductCode;
            Assert.NotEqual("", svc.ProductMasterAddUpdate(other));

            // After both refusals, pm still owns the code under its own name and other is still
            // listed. Neither failed call left a partial change.
            DataTable list = svc.ProductMasterList();
            Assert.Equal(pm.ProductName, Row(list, "product_sku", pm.ProductCode)["product_name"]);
            Assert.NotNull(Row(list, "product_id", other.ProductId));
        }
    }
}
