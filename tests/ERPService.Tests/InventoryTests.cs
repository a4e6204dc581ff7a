/*
 * Integration tests of stock per warehouse: listing, transfers between warehouses GST and C1,
 * stock adjustments with their numbers and references, and expiry batches. Each test makes a fresh
 * product through NewProduct and reads its stock back from ProductStokList, so results don't
 * depend on other products.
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
    public class InventoryTests
    {
        private readonly InventoryService inv = new InventoryService();
        private readonly ProductService prd = new ProductService();

        private static AdjustStok Adj(int id, string gudang, int from, int to, string type = null, string refNo = null)
        {
            // Type and reference stay null unless given, as in the plain AdjustStokAdd call.
            return new AdjustStok { ProductId = id, GudangCode = gudang, FromQty = from, ToQty = to,
                Remarks = "uji", CreateBy = 1, AdjustTypeCode = type, TransRefNo = refNo };
        }

        // The product's row in ProductStokList of a warehouse, or null when it has none there.
        private DataRow Row(int id, string gudang)
        {
            return inv.ProductStokList(gudang).AsEnumerable()
                .SingleOrDefault(r => Convert.ToInt32(r["product_id"]) == id);
        }

        private decimal Stock(int id, string gudang)
        {
            DataRow r = Row(id, gudang);
            // No row for the warehouse counts as zero stock.
            return r == null ? 0 : Convert.ToDecimal(r["qty_stock"]);
        }

        [Fact]
        public void StockPerWarehouse()
        {
            var codes = prd.GudangList().AsEnumerable().Select(r => r["gudang_code"].ToString()).ToList();
            Assert.Contains("GST", codes);
            Assert.Contains("C1", codes);

            int id = NewProduct(2000.4m, 7).ProductId;
            DataRow r = Row(id, "GST");
            // NewProduct's second argument becomes the opening stock in GST. C1 has no row at all
            // rather than a zero row.
            Assert.Equal(7m, Convert.ToDecimal(r["qty_stock"]));
            Assert.Equal("GST", r["gudang_code"].ToString());
            Assert.Null(Row(id, "C1"));
        }

        [Fact]
        public void TransferMovesStockBetweenWarehouses()
        {
            int id = NewProduct(2000.4m, 10).ProductId;
            var m = new MutasiBarang { ProductId = id, FromGudangCode = "GST", ToGudangCode = "C1", QtyMutasi = 4, CreateBy = 1 };
            Assert.Equal("", inv.MutasiBarangAdd(m));
            Assert.True(m.MutasiId > 0);
            // The 2000.4 cost given to NewProduct comes back as a unit cost of 2000 on the
            // transfer. 10 − 4 leaves 6 in GST, and 4 arrives in C1.
            Assert.Equal(2000m, m.UnitCost);
            Assert.Equal(6m, Stock(id, "GST"));
            Assert.Equal(4m, Stock(id, "C1"));
        }

        [Fact]
        public void TransferOfMoreThanTheSourceHoldsIsRefused()
        {
            int id = NewProduct(2000.4m, 10).ProductId;
            var m = new MutasiBarang { ProductId = id, FromGudangCode = "GST", ToGudangCode = "C1", QtyMutasi = 11, CreateBy = 1 };
            // Moving 11 out of 10 is refused with a message, and neither warehouse changes.
            Assert.NotEqual("", inv.MutasiBarangAdd(m).Trim());
            Assert.Equal(10m, Stock(id, "GST"));
            Assert.Equal(0m, Stock(id, "C1"));
        }

        [Fact]
        public void AdjustStock()
        {
            Assert.Contains("OPNM", inv.AdjustTypesList().AsEnumerable().Select(r => r["adjust_type_code"].ToString()));

            int id = NewProduct(2000.4m, 0).ProductId;
            AdjustStok a = Adj(id, "GST", 0, 10, "OPNM", "");
            // An opname adjustment from 0 to 10 sets stock to 10. The plain adjustment below, from
            // 10 to 3, leaves 3, so ToQty becomes the new stock.
            Assert.Equal("", inv.AdjustStokAddRev1(a));
            Assert.Equal(10m, Stock(id, "GST"));
            Assert.Equal("", inv.AdjustStokAdd(Adj(id, "GST", 10, 3)));
            Assert.Equal(3m, Stock(id, "GST"));

            string today = DateTime.Now.ToString("yyyy-MM-dd");
            DataRow row = inv.AdjustStokList(today, today).AsEnumerable()
                .Single(r => Convert.ToInt64(r["adjust_stok_id"]) == a.AdjustStokId);
            string no = row["adjust_stok_no"].ToString();
            // Adjustment numbers are ADJ followed by eight digits.
            Assert.Matches("^ADJ[0-9]{8}$", no);
            // one dated at the very start of the first day is listed too
            new AccessService().ExecSqlUpdate("UPDATE adjust_stok SET adjust_stok_date = @1::date WHERE adjust_stok_id = @2", new object[] { today, a.AdjustStokId });
            Assert.Contains(inv.AdjustStokList(today, today).AsEnumerable(), r => Convert.ToInt64(r["adjust_stok_id"]) == a.AdjustStokId);

            // a correction names the earlier adjustment's number
            Assert.Equal("", inv.AdjustStokAddRev1(Adj(id, "GST", 3, 4, "KOREKSI", no)));
            Assert.Equal(4m, Stock(id, "GST"));
        }

        [Fact]
        public void AdjustWithInvalidReferenceIsRefused()
        {
            int id = NewProduct(2000.4m, 5).ProductId;
            int before = inv.AdjustStokList("2000-01-01", "2999-12-31").Rows.Count;
            // A correction pointing at a number that does not exist is refused. Stock stays at 5
            // and the adjustment list over the whole range keeps its count, so no row was left
            // behind.
            Assert.NotEqual("", inv.AdjustStokAddRev1(Adj(id, "GST", 5, 9, "KOREKSI", TestData.Code("X"))).Trim());
            Assert.Equal(5m, Stock(id, "GST"));
            Assert.Equal(before, inv.AdjustStokList("2000-01-01", "2999-12-31").Rows.Count);
        }

        [Fact]
        public void ExpiryBatches()
        {
            int id = NewProduct(2000.4m, 10).ProductId;
            var b = new AdjustBatchExpired { ProductId = id, ContainerId = "GST", ExpiredDate = "2027-03-31", QtyAdjust = 6, QtySaldo = 6 };
            Assert.Equal("", inv.InventoryBatchAdjustAdd(b));
            var over = new AdjustBatchExpired { ProductId = id, ContainerId = "GST", ExpiredDate = "2027-01-31", QtyAdjust = 5, QtySaldo = 5 };
            // With 10 in stock and 6 already in a batch, a further 5 would make 11, so it is
            // refused.
            Assert.NotEqual("", inv.InventoryBatchAdjustAdd(over).Trim());

            DataRow r = inv.GetInventoryBatchList(id).AsEnumerable().Single();
            Assert.Equal(6m, Convert.ToDecimal(r["qty_saldo"]));
            b.BatchId = Convert.ToInt64(r["batch_id"]);

            b.QtyAdjust = 8;
            b.ExpiredDate = "2027-02-28";
            // Updating the batch to 8 with a new date fits within the 10 in stock.
            Assert.Equal("", inv.InventoryBatchAdjustUpdate(new List<AdjustBatchExpired> { b }));
            r = inv.GetInventoryBatchList(id).AsEnumerable().Single();
            Assert.Equal(8m, Convert.ToDecimal(r["qty_saldo"]));
            // The date column reads back as a DateOnly.
            Assert.Equal(new DateOnly(2027, 2, 28), r["expired_date"]);

            b.QtyAdjust = 12;
            // 12 exceeds the 10 in stock, so the update is refused and the balance stays at 8.
            Assert.NotEqual("", inv.InventoryBatchAdjustUpdate(new List<AdjustBatchExpired> { b }).Trim());
            Assert.Equal(8m, Convert.ToDecimal(inv.GetInventoryBatchList(id).Rows[0]["qty_saldo"]));

            inv.InventoryAdjustBatchDelete(b);
            Assert.Empty(inv.GetInventoryBatchList(id).Rows.Cast<DataRow>());
        }
    }
}
