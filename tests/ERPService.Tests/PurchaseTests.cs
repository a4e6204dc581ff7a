/*
 * Exercises PurchaseService over a live database: recording purchases, copying them to an online
 * database, correcting lines, moving a purchase to another supplier, returns to the supplier and
 * applying returns to the invoice balance. Order builds a one-line purchase into warehouse GD_1,
 * and Return builds a return priced at 2500 a unit. Bought saves a purchase of 10 at 2500, so a
 * test starts from stock 10 and an invoice of 25000 plus any courier cost. Stock is read through
 * InventoryService and the balance by a direct query on the invoice table. Several tests check
 * that a refused call leaves stock, invoices and lists as they were.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using ERPService.Utils;
using Xunit;
using static ERPService.Tests.TestData;

namespace ERPService.Tests
{
    public class PurchaseTests
    {
        private readonly PurchaseService svc = new PurchaseService();

        // Builds a service against the online database, as a client pointed there would.
        private static T Online<T>(Func<T> make)
        {
            string local = Environment.GetEnvironmentVariable("ERP_DB");
            Environment.SetEnvironmentVariable("ERP_DB", AppFactory.GetDbCnnString_Online());
            try { return make(); }
            finally { Environment.SetEnvironmentVariable("ERP_DB", local); }
        }

        /// <summary>
        /// Also used by ProductTests, and by tests here that take ItemList[0] from a second order
        /// to add an extra line. TotalItemsCost and the line total are both qty * cost, so 10 *
        /// 2500 = 25000. kurir is the courier cost on top.
        /// </summary>
        internal static PurchaseMaster Order(int supplierId, int productId, int qty, decimal cost, decimal kurir = 0)
        {
            return new PurchaseMaster
            {
                SupplierId = supplierId, PurchaseDate = Today, NoFaktur = TestData.Code("F"), KurirCost = kurir,
                TotalItemsCost = qty * cost, CreateBy = 1,
                ItemList = new List<TransMutasi> { new TransMutasi {
                    ProductId = productId, Qty = qty, UnitCost = cost, TotalCost = qty * cost, IOFlag = "I",
                    GudangCode = Gudang.GD_1, TransTypeCode = TRANS_TYPE_CODE.BELI, TransDate = Today } }
            };
        }

        private static decimal Stock(InventoryService inv, int productId)
        {
            // A product with no stock row in GD_1 counts as 0, which the rolled-back purchase test
            // relies on.
            DataRow r = Row(inv.ProductStokList(Gudang.GD_1), "product_id", productId);
            return r == null ? 0 : Convert.ToDecimal(r["qty_stock"]);
        }

        /// <summary>
        /// acc lets the query run against the online database; without it a local AccessService is
        /// used. Rows[0] throws if the purchase has no invoice.
        /// </summary>
        private static decimal Balance(long purchaseId, AccessService acc = null)
        {
            return Convert.ToDecimal((acc ?? new AccessService()).ExecSql4Report(
                "SELECT invoice_balance FROM invoice WHERE purchase_id = @1", new object[] { purchaseId }).Rows[0][0]);
        }

        // A supplier, a product and a purchase of 10 at 2500 into C1.
        private (int sup, ProductMaster pm, PurchaseMaster pc) Bought(decimal kurir = 0)
        {
            int sup = NewSupplier();
            ProductMaster pm = NewProduct(2000);
            PurchaseMaster pc = Order(sup, pm.ProductId, 10, 2500, kurir);
            Assert.Equal("", svc.PurchaseAddUpdate(pc).RetMsg);
            return (sup, pm, pc);
        }

        /// <summary>
        /// The unit price is fixed at 2500 to match Bought, so Amount is qty * 2500: 4 units give
        /// 10000. Callers change UnitPrice where they need another price.
        /// </summary>
        internal static PurchaseReturn Return(PurchaseMaster pc, ProductMaster pm, int qty)
        {
            return new PurchaseReturn
            {
                PurchaseId = pc.PurchaseId, PurchaseReturnDate = Today, Amount = qty * 2500, Remarks = "Rusak",
                Items = new List<PurchaseReturnItem> { new PurchaseReturnItem {
                    ProductId = pm.ProductId, ProductName = pm.ProductName, Qty = qty, UnitPrice = 2500, Amount = qty * 2500 } }
            };
        }

        [Fact]
        public void RecordPurchase_StockIn_InvoiceOpen()
        {
            // A courier cost of 5000 makes the balance 25000 + 5000 = 30000, while
            // total_items_cost stays 25000.
            var (sup, pm, pc) = Bought(5000);
            Assert.StartsWith("PC", pc.PurchaseNo);
            Assert.Equal(10, Stock(new InventoryService(), pm.ProductId));
            Assert.Equal(30000, Balance(pc.PurchaseId));

            Assert.NotNull(Row(svc.SupplierList(), "supplier_id", sup));
            DataRow m = Row(svc.PurchaseMasterList(Today, Today), "purchase_id", pc.PurchaseId);
            Assert.Equal((pc.PurchaseNo, 25000m, 30000m),
                (m["purchase_no"].ToString(), Convert.ToDecimal(m["total_items_cost"]), Convert.ToDecimal(m["final_total_cost"])));
            Assert.Equal(25000m, Convert.ToDecimal(svc.PurchaseDetailListByPurchaseId(pc.PurchaseId).Rows[0]["total_cost"]));
            PurchaseItems it = svc.GetPurchaseItems(pc.PurchaseId).Single();
            Assert.Equal((pm.ProductCode, 10m, 25000m), (it.ProductCode, it.Qty, it.SubTotal));
            Assert.Equal(pc.NoFaktur, Row(svc.PurchaseListBySupplier(sup), "purchase_id", pc.PurchaseId)["no_faktur"]);
        }

        [Fact]
        public void CopyToOnline_StockInThere()
        {
            // The supplier and product exist only online, created through services built by
            // Online.
            int sup = NewSupplier(Online(() => new CustomerService()));
            ProductMaster pm = NewProduct(2000, 0, Online(() => new ProductService()));
            // The check passes with the code in lower case and only the first six characters of
            // the name.
            var sale = new List<SaleItems> { new SaleItems { ProductCode = pm.ProductCode.ToLower(), ProductName = pm.ProductName.Substring(0, 6) } };
            Assert.Equal("", svc.IsExistProductInOnline(sale));

            PurchaseMaster pc = Order(sup, pm.ProductId, 7, 3000);
            // The purchase is written online: stock 7 and a balance of 7 * 3000 = 21000 are read
            // there.
            Assert.Equal("", svc.PurchaseAddUpdate_MutasiOnline(pc).RetMsg);
            Assert.Equal(7, Stock(Online(() => new InventoryService()), pm.ProductId));
            Assert.Equal(21000, Balance(pc.PurchaseId, Online(() => new AccessService())));
            Assert.NotNull(Row(Online(() => new PurchaseService()).PurchaseMasterList(Today, Today), "purchase_id", pc.PurchaseId));

            // A refused first line stops the copy, though the last line would pass.
            PurchaseMaster bad = Order(sup, pm.ProductId, 5, 3000);
            bad.ItemList[0].GudangCode = "GDX";
            bad.ItemList.Add(Order(sup, pm.ProductId, 3, 3000).ItemList[0]);
            Assert.Contains("GDX", svc.PurchaseAddUpdate_MutasiOnline(bad).RetMsg);
            Assert.Equal(7, Stock(Online(() => new InventoryService()), pm.ProductId));
        }

        [Fact]
        public void ProductMissingOnline_Refused()
        {
            ProductMaster on = NewProduct(2000, 0, Online(() => new ProductService()));
            ProductMaster pm = NewProduct(2000);
            var found = new SaleItems { ProductCode = on.ProductCode, ProductName = on.ProductName };
            var missing = new SaleItems { ProductCode = pm.ProductCode, ProductName = pm.ProductName };
            // The refusal message names the code of the product missing online.
            Assert.Contains(pm.ProductCode, svc.IsExistProductInOnline(new List<SaleItems> { found, missing }));

            // Same code online, another name: refused too.
            found.ProductName = "Lain";
            Assert.Contains(on.ProductCode, svc.IsExistProductInOnline(new List<SaleItems> { found }));
        }

        [Fact]
        public void CorrectLine_StockAndInvoiceFollow()
        {
            var (sup, pm, pc) = Bought();
            // RefTransId on the saved item identifies the stored line. From must match that line,
            // 10 at 2500, and To gives the new values, 8 at 3000.
            var k = new ItemKoreksi
            {
                PurchaseItemId = pc.ItemList[0].RefTransId, ProductId = pm.ProductId,
                FromQty = 10, FromUnitCost = 2500, ToQty = 8, ToUnitCost = 3000
            };
            Assert.Equal("", svc.PurchaseKoreksi(pc.PurchaseId, new List<ItemKoreksi> { k }));
            // Stock falls by the quantity difference, 10 - 8 = 2, and the invoice becomes 8 * 3000
            // = 24000.
            Assert.Equal(8, Stock(new InventoryService(), pm.ProductId));
            Assert.Equal(24000, Balance(pc.PurchaseId));
            DataRow d = svc.PurchaseDetailListByPurchaseId(pc.PurchaseId).Rows[0];
            Assert.Equal((8m, 24000m), (Convert.ToDecimal(d["qty"]), Convert.ToDecimal(d["total_cost"])));

            // The stored line is now 8 at 3000, so the same correction no longer matches and is refused.
            Assert.ThrowsAny<Exception>(() => svc.PurchaseKoreksi(pc.PurchaseId, new List<ItemKoreksi> { k }));
            Assert.Equal(8, Stock(new InventoryService(), pm.ProductId));

            // A part qty moves the stock by exactly that part.
            k.FromQty = 8; k.FromUnitCost = 3000; k.ToQty = 7.5m;
            Assert.Equal("", svc.PurchaseKoreksi(pc.PurchaseId, new List<ItemKoreksi> { k }));
            Assert.Equal(7.5m, Stock(new InventoryService(), pm.ProductId));
        }

        [Fact]
        public void SupplierChange_WithAuditEntry()
        {
            var (sup, pm, pc) = Bought();
            int to = NewSupplier();
            string note = TestData.Code("AUD");
            var spc = new SupplierChangePurchase { trx_id = pc.PurchaseId, from_supplier_id = sup, to_supplier_id = to, reason = note };
            // The audit entry and the change go in one call, and the asserts below check that both
            // were saved.
            Assert.Equal("", svc.SupplierChangeTrans(new AuditLog { LogTypeCode = "SUPPLIER_CHANGE", ContentLog = note }, spc));

            // The purchase leaves the old supplier's list and appears under the new one, while the
            // balance stays 25000.
            Assert.Null(Row(svc.PurchaseListBySupplier(sup), "purchase_id", pc.PurchaseId));
            Assert.NotNull(Row(svc.PurchaseListBySupplier(to), "purchase_id", pc.PurchaseId));
            Assert.Equal(25000, Balance(pc.PurchaseId));
            Assert.Equal(1, new AccessService().ExecSql4Report(
                "SELECT 1 FROM audit_log WHERE content_log = @1", new object[] { note }).Rows.Count);
        }

        [Fact]
        public void ReturnGoods_StockOut()
        {
            var (sup, pm, pc) = Bought();
            DataRow l = svc.GetPurchaseItemsLookUp(pc.PurchaseId).Rows[0];
            // The lookup offers the bought unit price of 2500, the same price Return uses.
            Assert.Equal((pm.ProductCode, 2500m), (l["product_code"].ToString(), Convert.ToDecimal(l["unit_price"])));

            PurchaseReturn prt = Return(pc, pm, 4);
            Assert.Equal("", svc.PurchaseReturnAdd(prt).RetMsg);
            Assert.StartsWith("PR", prt.PurchaseReturnNo);
            Assert.Equal(6, Stock(new InventoryService(), pm.ProductId));
            // A return lowers stock, 10 - 4 = 6, but not the invoice balance; that takes
            // PurchaseReturnApplyInvoiceBalance. Its number starts with PR.
            Assert.Equal(25000, Balance(pc.PurchaseId));

            Assert.NotNull(Row(svc.PurchaseReturnList("SUPPLIER", sup.ToString(), ""), "purchase_return_code", prt.PurchaseReturnNo));
            PurchaseReturn got = svc.PurchaseReturnDataById(prt.PurchaseReturnId);
            // Amount 10000 is 4 * 2500 as set by Return.
            Assert.Equal((pc.PurchaseNo, pc.NoFaktur, 10000m), (got.PurchaseNo, got.NoFaktur, got.Amount));
            Assert.Equal((pm.ProductCode, 4m), (got.Items.Single().ProductCode, got.Items.Single().Qty));
        }

        [Fact]
        public void ApplyReturnToInvoice()
        {
            var (sup, pm, pc) = Bought();
            // Two separate returns of 2 units, each worth 5000, bring stock to 6.
            PurchaseReturn prt = Return(pc, pm, 2), second = Return(pc, pm, 2);
            Assert.Equal("", svc.PurchaseReturnAdd(prt).RetMsg);
            Assert.Equal("", svc.PurchaseReturnAdd(second).RetMsg);

            // Applying the first return records a payment of 5000 under the return number and
            // lowers the balance from 25000 to 20000. Stock stays 6, since the goods already went
            // out with the return.
            Assert.Equal("", svc.PurchaseReturnApplyInvoiceBalance(prt));
            Assert.Equal(20000, Balance(pc.PurchaseId));
            Assert.Equal(6, Stock(new InventoryService(), pm.ProductId));
            DataRow p = Row(svc.GetPaymentPurchaseList(prt.InvoiceId), "pay_ref_no", prt.PurchaseReturnNo);
            Assert.Equal(5000m, Convert.ToDecimal(p["amount"]));

            // The same return again is refused, though the other one still covers its amount.
            Assert.NotEqual("", svc.PurchaseReturnApplyInvoiceBalance(prt));
            Assert.Equal(20000, Balance(pc.PurchaseId));
            Assert.Equal("", svc.PurchaseReturnApplyInvoiceBalance(second));
            Assert.Equal(15000, Balance(pc.PurchaseId));
        }

        [Fact]
        public void PurchaseWithARefusedFirstLine_RolledBack()
        {
            int sup = NewSupplier();
            ProductMaster pm = NewProduct(2000);
            PurchaseMaster pc = Order(sup, pm.ProductId, 6, 2500);
            // The first line names warehouse code GDX, which the save refuses, and a valid line of
            // 3 follows. The message names GDX, no stock is added and the supplier has no
            // purchase, so nothing of it was kept.
            pc.ItemList[0].GudangCode = "GDX";
            pc.ItemList.Add(Order(sup, pm.ProductId, 3, 2500).ItemList[0]);
            Assert.Contains("GDX", svc.PurchaseAddUpdate(pc).RetMsg);
            Assert.Equal(0, Stock(new InventoryService(), pm.ProductId));
            Assert.Empty(svc.PurchaseListBySupplier(sup).Rows);
        }

        [Fact]
        public void ReturnOfMoreThanBought_RefusedAndRolledBack()
        {
            var (sup, pm, pc) = Bought();
            // After 4 of 10 have been returned, 6 are left, so asking for 7 is refused.
            Assert.Equal("", svc.PurchaseReturnAdd(Return(pc, pm, 4)).RetMsg);

            PurchaseReturn prt = Return(pc, pm, 7);
            Assert.NotEqual("", svc.PurchaseReturnAdd(prt).RetMsg);
            // Stock stays 6 and only the first return is listed for the supplier.
            Assert.Equal(6, Stock(new InventoryService(), pm.ProductId));
            Assert.Single(svc.PurchaseReturnList("SUPPLIER", sup.ToString(), "").Rows.Cast<DataRow>());
        }
    }
}
