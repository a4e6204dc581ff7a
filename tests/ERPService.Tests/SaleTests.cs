/*
 * Exercises SaleService: credit sales that take stock and open an invoice, listing sales and
 * invoices, shipments, print counts, store data, line revisions, invoice header changes and the
 * older sale-return path. NewProduct gives a product a cost of 10000, and in most tests an opening
 * quantity. Stock is read through ProductService. NewSale builds a sale from Line items, and Sell
 * fails the test unless the save returns an empty message. The service fills SaleId, SaleCode and
 * InvoiceId on the saved object, and later steps use these. The last test checks that a sale with
 * one line over stock is refused as a whole.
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
    public class SaleTests
    {
        private readonly SaleService svc = new SaleService();
        private readonly ProductService prd = new ProductService();
        private readonly CustomerService cus = new CustomerService();

        private decimal Stock(int productId)
        {
            // Reads qty_on_hand from the first stock row for the product.
            return Convert.ToDecimal(prd.GetStokByProductId(productId).Rows[0]["qty_on_hand"]);
        }

        /// <summary>
        /// UnitHpp is passed as 1, but SaleTakesStockAndMakesInvoice shows the saved line using the
        /// product's cost instead: 4 units at 10000 give total_hpp 40000.
        /// </summary>
        private static SaleItems Line(int productId, decimal qty, decimal price)
        {
            return new SaleItems { ProductId = productId, ProductName = "Barang", Qty = qty, UnitPrice = price,
                                   TotalPrice = qty * price, UnitHpp = 1, TotalHpp = 1 };
        }

        private static SaleMaster NewSale(int custId, params SaleItems[] items)
        {
            // A credit sale with an empty due date, whose TotalPrice is the sum of the line
            // totals.
            return new SaleMaster { CustomerId = custId, SaleDate = Today, DueDate = "", StatusTypeCode = "KREDIT",
                                    Items = items.ToList(), TotalPrice = items.Sum(i => i.TotalPrice), CreateBy = 1 };
        }

        private SaleMaster Sell(SaleMaster sale)
        {
            Assert.Equal("", svc.SaleMasterAdd(sale).RetMsg);
            return sale;
        }

        [Fact]
        public void SaleTakesStockAndMakesInvoice()
        {
            int p = NewProduct(10000, 10).ProductId;
            var sale = NewSale(NewCustomer(), Line(p, 4, 15000));
            sale.Discount = 5000;
            sale.ChargeAmount = 2000;
            Sell(sale);

            Assert.Equal(6, Stock(p));
            Invoice inv = svc.InvoiceDataBySaleId(sale.SaleId);
            Assert.Equal((sale.InvoiceId, sale.SaleCode), (inv.InvoiceId, inv.SaleCode));
            // Balance = 60000 total - 5000 discount + 2000 charge = 57000, and stock falls from 10
            // to 6.
            Assert.Equal((60000m, 5000m, 2000m, 57000m), (inv.TotalPrice, inv.Discount, inv.ChargeAmount, inv.InvoiceBalance));
            DataRow line = svc.SaleDetailById(sale.SaleId).Rows[0];
            Assert.Equal((10000m, 40000m, 60000m),
                ((decimal)line["hpp_unit_cost"], (decimal)line["total_hpp"], (decimal)line["total_price"]));
        }

        [Fact]
        public void BrowseSalesAndInvoices()
        {
            int p = NewProduct(10000, 10).ProductId, cust = NewCustomer();
            var open = Sell(NewSale(cust, Line(p, 2, 15000)));
            var paid = NewSale(cust, Line(p, 1, 15000));
            // A discount equal to the whole 15000 leaves a zero balance, so this invoice is listed
            // as CLOSE. The one at 2 * 15000 = 30000 stays OPEN.
            paid.Discount = 15000;
            Sell(paid);

            // The list methods take SQL fragments, a filter or an ORDER BY, joined onto their
            // query.
            DataRow r = svc.SaleListByRangeDate(" AND sls.sale_id = " + open.SaleId).Rows.Cast<DataRow>().Single();
            Assert.Equal((open.SaleCode, 30000m), ((string)r["invoice_no"], (decimal)r["invoice_balance"]));
            Assert.Equal(open.InvoiceId, (long)svc.SaleInfoBySaleId(open.SaleId).Rows[0]["invoice_id"]);

            var list = svc.GetInvoiceSaleList(" AND sl.sale_no = @2", cust, "", open.SaleCode);
            r = list.Rows.Cast<DataRow>().Single();
            Assert.Equal((open.SaleCode, 30000m, "OPEN"), ((string)r["sale_code"], (decimal)r["balance_due"], (string)r["status"]));
            list = svc.GetInvoiceSaleList(" ORDER BY inv.invoice_id", cust, "", "");
            // Ordered by invoice id, the open sale, made first, comes before the paid one.
            Assert.Equal(new[] { "OPEN", "CLOSE" }, list.Rows.Cast<DataRow>().Select(x => (string)x["status"]));
        }

        [Fact]
        public void ShipSale()
        {
            var sale = Sell(NewSale(NewCustomer(), Line(NewProduct(10000, 5).ProductId, 1, 15000)));
            var sp = new Shipment { SaleId = sale.SaleId, InvoiceId = sale.InvoiceId, TrackNo = "", ShipmentDate = Today,
                                    DriverName = "Andi", VehicleNopol = "B 1234 CD", CreateBy = 1 };
            // An empty TrackNo is replaced by a number starting with SJ.
            Assert.Equal("", svc.ShipmentAddUpdate(sp).RetMsg);
            Assert.StartsWith("SJ", sp.TrackNo);

            sp.DriverName = "Budi";
            // Saving the same shipment again, now carrying its track number, updates the driver,
            // and the sale list still has one row for the sale.
            Assert.Equal("", svc.ShipmentAddUpdate(sp).RetMsg);
            Shipment got = svc.ShipmentDetailBySaleId(sale.SaleId);
            Assert.Equal((sp.TrackNo, "Budi", sale.InvoiceId), (got.TrackNo, got.DriverName, got.InvoiceId));
            Assert.Equal(1, svc.SaleListByRangeDate(" AND sls.sale_id = " + sale.SaleId).Rows.Count);

            long lineId = (long)svc.SaleDetailById(sale.SaleId).Rows[0]["sale_product_id"];
            // Remarks are set on one sale line, named by its sale_product_id.
            svc.AddRemarksShipmentItems(new SaleItem { SaleProductId = lineId, Remarks = "Dus 1" });
            Assert.Equal("Dus 1", svc.SaleDetailById(sale.SaleId).Rows[0]["remarks"]);
        }

        [Fact]
        public void SecondPrintRaisesPrintCount()
        {
            var sale = Sell(NewSale(NewCustomer(), Line(NewProduct(10000, 5).ProductId, 1, 15000)));
            // The count starts at 0, and each InvoicePrintLogAdd returns the new count: 1, then 2.
            Assert.Equal(0, svc.InvoiceGetPrintCount(sale.InvoiceId));
            var log = new InvoicePrintLog { InvoiceId = sale.InvoiceId, PrintBy = 1, Remarks = "cetak" };
            Assert.Equal(1, svc.InvoicePrintLogAdd(log));
            Assert.Equal(2, svc.InvoicePrintLogAdd(log));
            Assert.Equal(2, svc.InvoiceGetPrintCount(sale.InvoiceId));
        }

        [Fact]
        public void StoreData()
        {
            // GetStoreData takes no key, so the old values are written back in finally even if an
            // assert fails.
            Cstore old = svc.GetStoreData();
            var store = new Cstore { Name = TestData.Code("Toko"), Address = "Jl. Baru 3", Phone = "021-555" };
            try
            {
                svc.StoreDataUpdate(store);
                Cstore got = svc.GetStoreData();
                Assert.Equal((store.Name, store.Address, store.Phone), (got.Name, got.Address, got.Phone));
            }
            finally { svc.StoreDataUpdate(old); }
        }

        [Fact]
        public void ReviseLines()
        {
            int a = NewProduct(10000, 10).ProductId, b = NewProduct(10000, 10).ProductId;
            var sale = Sell(NewSale(NewCustomer(), Line(a, 4, 15000)));
            long lineA = (long)svc.SaleDetailById(sale.SaleId).Rows[0]["sale_product_id"];
            // An INSERT revision adds 2 of product b at 20000. b's stock goes from 10 to 8, and
            // the total becomes 4 * 15000 + 2 * 20000 = 100000.
            var chg = new SaleItemChange { SaleId = sale.SaleId, InvoiceId = sale.InvoiceId, ProductId = b, Qty = 2,
                                           UnitPrice = 20000, HppUnitCost = 5000, RevisiTypeCode = "INSERT", CreateBy = 1 };
            Assert.Equal("", svc.SaleProductRevisiAdd(chg));
            Assert.Equal(8, Stock(b));
            Invoice inv = svc.InvoiceDataBySaleId(sale.SaleId);
            Assert.Equal((100000m, 100000m), (inv.TotalPrice, inv.InvoiceBalance));

            // A DELETE revision names the line by SaleProductId. Product a's 4 units come back, 6
            // to 10, and the total drops by 60000 to 40000, leaving only b's line.
            chg = new SaleItemChange { SaleProductId = lineA, SaleId = sale.SaleId, InvoiceId = sale.InvoiceId, ProductId = a,
                                       Qty = 4, UnitPrice = 15000, HppUnitCost = 10000, RevisiTypeCode = "DELETE", CreateBy = 1 };
            Assert.Equal("", svc.SaleProductRevisiAdd(chg));
            Assert.Equal(10, Stock(a));
            inv = svc.InvoiceDataBySaleId(sale.SaleId);
            Assert.Equal((40000m, 40000m), (inv.TotalPrice, inv.InvoiceBalance));
            Assert.Equal(b, (int)svc.SaleDetailById(sale.SaleId).Rows.Cast<DataRow>().Single()["product_id"]);
        }

        [Fact]
        public void ChangeInvoiceHeader()
        {
            string name = TestData.Code("SM");
            cus.SalesmanAddUpdate(new Salesman { Name = name });
            // The salesman id is found again by the unique generated name.
            int smId = cus.SalesmanList().Rows.Cast<DataRow>().Single(r => r["salesman_name"].ToString() == name).Field<int>("salesman_id");
            var sale = Sell(NewSale(NewCustomer(), Line(NewProduct(10000, 5).ProductId, 2, 15000)));
            int other = NewCustomer();

            sale.SalesmanId = smId;
            sale.CustomerId = other;
            sale.DueDays = 30;
            // Each header part has its own call. The second argument picks customer or due date
            // from the values set on sale.
            Assert.Equal("", svc.InvoiceSalesmanChange(sale));
            Assert.Equal("", svc.InvoiceHeaderChange(sale, "CUSTOMER"));
            Assert.Equal("", svc.InvoiceHeaderChange(sale, "DUE_DATE"));
            Assert.Equal("", svc.InvoiceDiscountChange(new Invoice { InvoiceId = sale.InvoiceId, Discount = 10000, CreateBy = 1 }));

            DataRow r = svc.SaleInfoBySaleId(sale.SaleId).Rows[0];
            Assert.Equal((name, other, 30.0), ((string)r["salesman_name"], (int)r["customer_id"], Convert.ToDouble(r["due_days"])));
            Invoice inv = svc.InvoiceDataBySaleId(sale.SaleId);
            // A 10000 discount on 2 * 15000 = 30000 leaves a balance of 20000.
            Assert.Equal((10000m, 20000m), (inv.Discount, inv.InvoiceBalance));
        }

        [Fact]
        public void SaleReturnOldPath()
        {
            int p = NewProduct(10000, 10).ProductId;
            var sale = Sell(NewSale(NewCustomer(), Line(p, 4, 15000)));
            var ret = new SaleMaster { SaleId = sale.SaleId, InvoiceId = sale.InvoiceId, SaleDate = Today, TotalPrice = 15000,
                                       IsTunai = true, Remarks = "rusak", Items = new List<SaleItems> { Line(p, 1, 15000) } };
            // Returning 1 of 4 puts 1 into warehouse C1 and records 15000 as TotalRetur, so the
            // balance is 60000 - 15000 = 45000.
            Assert.Equal("", svc.SaleReturnAdd(ret).RetMsg);

            var c1 = new InventoryService().ProductStokList("C1").Rows.Cast<DataRow>().Single(r => (int)r["product_id"] == p);
            Assert.Equal(1m, (decimal)c1["qty_stock"]);
            Invoice inv = svc.InvoiceDataBySaleId(sale.SaleId);
            Assert.Equal((15000m, 45000m), (inv.TotalRetur, inv.InvoiceBalance));

            // With 1 already returned, 4 more would pass the 4 sold, so this is refused and
            // TotalRetur stays 15000.
            ret.Items[0].Qty = 4;
            Assert.NotEqual("", svc.SaleReturnAdd(ret).RetMsg);
            Assert.Equal(15000m, svc.InvoiceDataBySaleId(sale.SaleId).TotalRetur);

            // A product made from a 24-piece carton goes back to stock as the part of a carton returned.
            ProductMaster carton = NewProduct(24000), piece = NewProduct(1000, 12);
            Assert.Equal("", prd.ProductKonversiAddUpdate(new ProductConversi { FromProductId = carton.ProductId, ToProductId = piece.ProductId, QtyConvert = 24, IsNew = true }));
            sale = Sell(NewSale(NewCustomer(), Line(piece.ProductId, 12, 1500)));
            Assert.Equal("", svc.SaleReturnAdd(new SaleMaster { SaleId = sale.SaleId, InvoiceId = sale.InvoiceId, SaleDate = Today, TotalPrice = 18000,
                                                               IsTunai = true, Items = new List<SaleItems> { Line(piece.ProductId, 12, 1500) } }).RetMsg);
            // 12 pieces at 24 a carton go back as 12 / 24 = 0.5 carton in C1.
            Assert.Equal(0.5m, (decimal)Row(new InventoryService().ProductStokList("C1"), "product_id", carton.ProductId)["qty_stock"]);
        }

        [Fact]
        public void SaleOverStockIsRefusedAndRolledBack()
        {
            int q = NewProduct(10000, 5).ProductId, p = NewProduct(10000, 3).ProductId, cust = NewCustomer();
            // Product p has 3 in stock and its line asks for 5, so the whole sale is refused. q
            // keeps all 5, and the customer has no sale or invoice.
            Assert.NotEqual("", svc.SaleMasterAdd(NewSale(cust, Line(q, 2, 15000), Line(p, 5, 15000))).RetMsg);
            Assert.Equal((5m, 3m), (Stock(q), Stock(p)));
            Assert.Empty(svc.SaleListByRangeDate(" AND sls.customer_id = " + cust).Rows);
            Assert.Empty(svc.GetInvoiceSaleList("", cust, "", "").Rows);
        }
    }
}
