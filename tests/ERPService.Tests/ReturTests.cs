/*
 * Exercises ReturService, which posts returns of sold goods from customers and of bought goods to
 * suppliers, and corrects posted sale returns. Purchase and return lines come from Mut, and every
 * item costs 5 and sells at 20. A sale of 4 therefore makes an invoice of 80, and a return of 3 is
 * worth 60. Each test buys 10, may sell 4, then posts or corrects a return. It reads back stock,
 * the returned quantity on the sale or purchase line, and the invoice balance. Refused calls must
 * leave all three unchanged.
 */
using System;
using System.Collections.Generic;
using ERPService.Entity;
using ERPService.Service;
using Xunit;
using static ERPService.Tests.TestData;

namespace ERPService.Tests
{
    public class ReturTests
    {
        readonly ReturService rs = new ReturService();
        readonly ProductService ps = new ProductService();

        /// <summary>
        /// Line totals are qty times cost 5 and price 20, so 3 units give a cost of 15 and a price
        /// of 60.
        /// </summary>
        static TransMutasi Mut(int pid, int qty, string io, string type) => new TransMutasi { ProductId = pid,
            Qty = qty, IOFlag = io, TransTypeCode = type, GudangCode = "GST", TransDate = Today,
            UnitCost = 5, TotalCost = 5 * qty, UnitPrice = 20, TotalPrice = 20 * qty };

        PurchaseMaster Purchase(int pid, int qty)
        {
            var pm = new PurchaseMaster { PurchaseDate = Today, TotalItemsCost = 5 * qty,
                SupplierId = NewSupplier(),
                ItemList = new List<TransMutasi> { Mut(pid, qty, "I", "BELI") } };
            Assert.Equal("", new PurchaseService().PurchaseAddUpdate(pm).RetMsg);
            return pm;
        }

        SaleMaster Sale(int pid, int qty)
        {
            // A credit sale at 20 a unit, so its invoice starts at 20 * qty.
            var sale = new SaleMaster { CustomerId = NewCustomer(),
                SaleDate = Today, StatusTypeCode = "KREDIT", DueDate = Today, TotalPrice = 20 * qty, Remarks = "",
                Items = new List<SaleItems> { new SaleItems { ProductId = pid, Qty = qty, UnitPrice = 20, UnitHpp = 5,
                    TotalPrice = 20 * qty, TotalHpp = 5 * qty } } };
            Assert.Equal("", new SaleService().SaleMasterAdd(sale).RetMsg);
            return sale;
        }

        /// <summary>
        /// io and mt set the direction and movement type: "I" with "RTJL" brings sold goods back,
        /// and "O" with "RTBL" sends bought goods out. TransRefId names the sale or purchase
        /// returned against; purchase returns pass 0 as the invoice.
        /// </summary>
        ReturMaster Retur(string type, long refId, long invId, int pid, int qty, string io, string mt) =>
            new ReturMaster { ReturTypeCode = type, TransRefId = refId, InvoiceId = invId, TotalHpp = 5 * qty,
                TotalPrice = 20 * qty, items = new List<TransMutasi> { Mut(pid, qty, io, mt) } };

        /// <summary>
        /// Reads the first stock row, so the product must have one.
        /// </summary>
        decimal Stock(int pid) => Convert.ToDecimal(ps.GetStokByProductId(pid).Rows[0]["qty_on_hand"]);
        decimal LineRetur(long id, string type) => Convert.ToDecimal(rs.ProductListByFakturId(id, type).Rows[0]["qty_retur"]);
        static decimal Balance(long saleId) => new SaleService().InvoiceDataBySaleId(saleId).InvoiceBalance;

        [Fact]
        public void SaleReturn_BringsGoodsBackAndLowersInvoice()
        {
            int pid = NewProduct(5).ProductId;
            Purchase(pid, 10);
            var sale = Sale(pid, 4);
            // Looking up the sale by its code with type "JUAL" gives the faktur_id to return
            // against, and the same invoice as the sale.
            var fk = rs.FakturDataFindByNo(sale.SaleCode, "JUAL").Rows[0];
            Assert.Equal(sale.InvoiceId, Convert.ToInt64(fk["invoice_id"]));
            var r = Retur("JUAL", Convert.ToInt64(fk["faktur_id"]), sale.InvoiceId, pid, 3, "I", "RTJL");
            Assert.Equal("", rs.ReturBarangUpdate(r).RetMsg);
            Assert.StartsWith("SR", r.ReturNo);
            // 10 bought, 4 sold and 3 back gives 9 in stock. The invoice drops from 80 by 3 * 20 =
            // 60 to 20, and sale-return numbers start with SR.
            Assert.Equal(9m, Stock(pid));
            Assert.Equal(3m, LineRetur(sale.SaleId, "JUAL"));
            Assert.Equal(20m, Balance(sale.SaleId));
            // The filter is an SQL fragment joined onto the service's query.
            var row = rs.ReturListFilter("AND rm.retur_id = " + r.ReturId, "JUAL").Rows[0];
            Assert.Equal(sale.SaleCode, row["faktur_no"]);
            Assert.Equal(60m, Convert.ToDecimal(rs.ReturDetailListByReturId(r.ReturId).Rows[0]["total_price"]));
        }

        [Fact]
        public void PurchaseReturn_SendsGoodsOut()
        {
            int pid = NewProduct(5).ProductId;
            var pm = Purchase(pid, 10);
            Assert.Equal(pm.PurchaseId, Convert.ToInt64(rs.FakturDataFindByNo(pm.PurchaseNo, "BELI").Rows[0]["faktur_id"]));
            var r = Retur("BELI", pm.PurchaseId, 0, pid, 4, "O", "RTBL");
            Assert.Equal("", rs.ReturBarangUpdate(r).RetMsg);
            Assert.StartsWith("PR", r.ReturNo);
            // 10 bought and 4 sent back leaves 6. Purchase-return numbers start with PR.
            Assert.Equal(6m, Stock(pid));
            Assert.Equal(4m, LineRetur(pm.PurchaseId, "BELI"));
            Assert.Equal(pm.PurchaseNo, rs.ReturListFilter("AND rm.retur_id = " + r.ReturId, "BELI").Rows[0]["faktur_no"]);
        }

        ReturChange PostedReturn(out int pid, out SaleMaster sale)
        {
            pid = NewProduct(5).ProductId;
            Purchase(pid, 10);
            sale = Sale(pid, 4);
            var r = Retur("JUAL", sale.SaleId, sale.InvoiceId, pid, 3, "I", "RTJL");
            Assert.Equal("", rs.ReturBarangUpdate(r).RetMsg);
            var d = rs.ReturDetailsBySaleId(sale.SaleId);
            Assert.Single(d.Rows);
            // The change points at the posted line of 3 returned, at cost 5 and price 20, and asks
            // for 1 instead.
            return new ReturChange { ReturDetailId = Convert.ToInt64(d.Rows[0]["retur_detail_id"]), ReturId = r.ReturId,
                InvoiceId = sale.InvoiceId, ProductId = pid, FromQty = 3, ToQty = 1, UnitCost = 5, UnitPrice = 20, Remarks = "koreksi" };
        }

        [Fact]
        public void Correction_MovesStockLineAndInvoice()
        {
            var rc = PostedReturn(out int pid, out SaleMaster sale);
            Assert.Equal("", rs.ReturSaleChange(rc));
            // The two units no longer returned go back out, 9 - 2 = 7. The invoice rises by 2 * 20
            // = 40, from 20 to 60.
            Assert.Equal(7m, Stock(pid));
            Assert.Equal(1m, LineRetur(sale.SaleId, "JUAL"));
            Assert.Equal(60m, Balance(sale.SaleId));
            Assert.Equal(1, Convert.ToInt32(rs.ReturDetailsBySaleId(sale.SaleId).Rows[0]["qty_retur"]));
        }

        [Fact]
        public void ReturnOfMoreThanSold_IsRefusedAndRolledBack()
        {
            int pid = NewProduct(5).ProductId;
            Purchase(pid, 10);
            var sale = Sale(pid, 4);
            // 5 is more than the 4 sold, so the call throws. Stock 6, returned quantity 0, balance
            // 80 and the empty return details all stay as they were after the sale.
            Assert.ThrowsAny<Exception>(() => rs.ReturBarangUpdate(Retur("JUAL", sale.SaleId, sale.InvoiceId, pid, 5, "I", "RTJL")));
            Assert.Equal(6m, Stock(pid));
            Assert.Equal(0m, LineRetur(sale.SaleId, "JUAL"));
            Assert.Equal(80m, Balance(sale.SaleId));
            Assert.Empty(rs.ReturDetailsBySaleId(sale.SaleId).Rows);
        }

        [Fact]
        public void Correction_WithStaleFromQty_IsRefused()
        {
            var rc = PostedReturn(out int pid, out SaleMaster sale);
            // FromQty 2 no longer matches the posted 3, so the change is refused with a message,
            // not an exception. Stock 9, the line's 3 and balance 20 are untouched.
            rc.FromQty = 2;
            Assert.NotEqual("", rs.ReturSaleChange(rc));
            Assert.Equal(9m, Stock(pid));
            Assert.Equal(3m, LineRetur(sale.SaleId, "JUAL"));
            Assert.Equal(20m, Balance(sale.SaleId));
        }
    }
}
