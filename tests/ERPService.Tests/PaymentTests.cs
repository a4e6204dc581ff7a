/*
 * Integration tests of payments on sale and purchase invoices, customer deposits, refunds, other
 * income and expense entries, and petty cash. A sale's invoice balance is its total less payments
 * plus refunds, and it goes below zero when overpaid. A customer's deposit rises with refunds to
 * deposit and falls with payments by method DPST. Sales here carry no items, so only the totals
 * drive the numbers.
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
    public class PaymentTests
    {
        private readonly PaymentService svc = new PaymentService();
        private readonly SaleService sale = new SaleService();
        private readonly CustomerService cust = new CustomerService();

        private static DataRow[] Rows(DataTable dt) => dt.Rows.Cast<DataRow>().ToArray();

        private SaleMaster NewSale(int custId, decimal total)
        {
            // Sales are dated and due today and have no items. SaleMasterAdd fills in the SaleId
            // and InvoiceId used below.
            var s = new SaleMaster { CustomerId = custId, SaleDate = Today, DueDate = Today, TotalPrice = total,
                                     Items = new List<SaleItems>(), CreateBy = 1 };
            Assert.Equal("", sale.SaleMasterAdd(s).RetMsg);
            return s;
        }

        private decimal Balance(SaleMaster s) => sale.InvoiceDataBySaleId(s.SaleId).InvoiceBalance;
        private decimal Deposit(int custId) => (decimal)cust.CustomerDetailById(custId).Rows[0]["saldo_balance"];

        /// <summary>
        /// Pays with the chosen method under group PAY_MX. The tests pass the customer id for DPST
        /// payments, whose amount comes off that customer's deposit.
        /// </summary>
        private ResultValue Pay(SaleMaster s, string method, decimal amount, int custId = 0) =>
            svc.PaymentAdd(new Payment { InvoiceId = s.InvoiceId, CustomerId = custId, PayDate = Today, Amount = amount,
                PayGroup = PaymentGroupType.PAY_MX, PayMethodTypeCode = method, CreateBy = 1, NamaPembayar = "Budi" });

        private ResultValue Refund(SaleMaster s, string group, decimal amount, int custId) =>
            svc.PaymentRefund(new Payment { InvoiceId = s.InvoiceId, CustomerId = custId, PayDate = Today, Amount = amount,
                PayGroup = group, PayMethodTypeCode = "CASH", CreateBy = 1 });

        // A customer holding a deposit of 30000, refunded from an overpaid sale.
        private int CustomerWithDeposit()
        {
            int c = NewCustomer();
            var s = NewSale(c, 10000);
            // Paying 40000 on 10000 leaves a balance of −30000, all of which goes back to the
            // deposit.
            Assert.Equal("", Pay(s, "CASH", 40000).RetMsg);
            Assert.Equal("", Refund(s, PaymentGroupType.PAY_REFUND_TO_DEPOSIT, 30000, c).RetMsg);
            Assert.Equal(30000m, Deposit(c));
            return c;
        }

        [Fact]
        public void TakePayment_InCashAndFromDeposit()
        {
            Assert.Contains(Rows(svc.GetPaymentMethodList()), r => r["pay_method_code"].Equals("DPST"));
            int c = CustomerWithDeposit();
            var s = NewSale(c, 100000);

            var r = Pay(s, "CASH", 40000);
            Assert.Equal("", r.RetMsg);
            // Payments get a reference starting with MX.
            Assert.StartsWith("MX", ((Payment)r.RetVal).PayRefNo);
            Assert.Equal("", Pay(s, "DPST", 25000, c).RetMsg);

            // 100000 − 40000 − 25000 leaves 35000 owed, and the deposit of 30000 drops by 25000 to
            // 5000.
            Assert.Equal((35000m, 5000m), (Balance(s), Deposit(c)));
            // Sorted by method code so the comparison doesn't depend on the order the rows come
            // back in.
            var list = Rows(svc.PaymentListByInvoiceId(s.InvoiceId)).OrderBy(x => (string)x["payment_method_code"]);
            Assert.Equal(new[] { ("CASH", 40000m), ("DPST", 25000m) },
                list.Select(x => ((string)x["payment_method_code"], (decimal)x["pay_amount"])));
        }

        [Fact]
        public void CancelPayment_RestoresBalanceAndDeposit()
        {
            int c = CustomerWithDeposit();
            var s = NewSale(c, 100000);
            var p = (Payment)Pay(s, "DPST", 25000, c).RetVal;
            Assert.Equal((75000m, 5000m), (Balance(s), Deposit(c)));

            p.Remarks = "salah input";
            Assert.Equal("", svc.PaymentDelete(p));
            // Deleting the deposit payment puts both the invoice balance and the deposit back and
            // removes the row. A second delete of the same payment is refused.
            Assert.Equal((100000m, 30000m), (Balance(s), Deposit(c)));
            Assert.Empty(Rows(svc.PaymentListByInvoiceId(s.InvoiceId)));
            Assert.NotEqual("", svc.PaymentDelete(p));
        }

        [Fact]
        public void RefundOverpaidInvoice_InCashAndToDeposit()
        {
            int c = NewCustomer();
            var s = NewSale(c, 100000);
            Assert.Equal("", Pay(s, "CASH", 150000).RetMsg);
            Assert.Equal(-50000m, Balance(s));

            // Paying 150000 on 100000 leaves −50000. A cash refund of 20000 moves it to −30000
            // and, unlike a refund to deposit, leaves the deposit untouched.
            var r = Refund(s, PaymentGroupType.PAY_REFUND_TO_CUSTOMER, 20000, c);
            Assert.Equal("", r.RetMsg);
            // Refunds get references starting with RF.
            Assert.StartsWith("RF", ((Payment)r.RetVal).PayRefNo);
            Assert.Equal((-30000m, 0m), (Balance(s), Deposit(c)));

            Assert.Equal("", Refund(s, PaymentGroupType.PAY_REFUND_TO_DEPOSIT, 30000, c).RetMsg);
            Assert.Equal((0m, 30000m), (Balance(s), Deposit(c)));
            // The one payment and both refunds are all listed against the invoice.
            Assert.Equal(3, svc.PaymentListByInvoiceId(s.InvoiceId).Rows.Count);
        }

        [Fact]
        public void OtherIncomeAndExpenseEntries()
        {
            string note = TestData.Code("FT");
            Assert.Equal("", svc.FinTransSave(new FinTrans { TransDate = Today, TransTypeCode = "PEND_LAIN", IOFlag = "I",
                                                            Amount = 75000, Remarks = note, CreateBy = 1 }));
            Assert.Equal("", svc.FinTransSave(new FinTrans { TransDate = Today, TransTypeCode = "BIAYA_LAIN", IOFlag = "O",
                                                            Amount = 12500, Remarks = note, CreateBy = 1 }));
            // Entries are picked out by the unique note, and each carries its type's description
            // in the list.
            var mine = Rows(svc.FinTransList(Today, Today)).Where(r => r["remarks"].Equals(note)).ToArray();
            Assert.Equal(new[] { ("I", 75000m, "Pendapatan Lain-lain"), ("O", 12500m, "Biaya Lain-lain") },
                mine.Select(r => ((string)r["io_flag"], (decimal)r["amount"], (string)r["trans_type_desc"])));

            // Deleting the income entry leaves only the expense entry.
            Assert.Equal("", svc.FinTransDelete(new FinTrans { TransId = (long)mine[0]["trans_id"], CreateBy = 1 }));
            Assert.Single(Rows(svc.FinTransList(Today, Today)), r => r["remarks"].Equals(note));
        }

        [Fact]
        public void PettyCashOut()
        {
            int typeId = (int)svc.GetKasKeluarTypeList().Rows[0]["id"];
            string bukti = TestData.Code("KK");
            // The entry is found again by its unique remark, and its date comes back as dd/MM/yyyy
            // text.
            svc.KasKeluarAdd(new CashOut { NoBukti = bukti, TransDate = Today, BiayaId = typeId, Amount = 35000, Remarks = bukti });

            DataRow r = Rows(svc.TransKasKeluarList(Today, Today)).Single(x => x["remarks"].Equals(bukti));
            Assert.Equal((35000m, DateTime.Today.ToString("dd/MM/yyyy")), ((decimal)r["amount"], (string)r["trans_date"]));
            // After the cancel, the entry no longer appears in the list.
            svc.KasKeluarCancel((long)r["id"]);
            Assert.DoesNotContain(Rows(svc.TransKasKeluarList(Today, Today)), x => x["remarks"].Equals(bukti));
        }

        [Fact]
        public void PayPurchaseInvoice()
        {
            var ps = new PurchaseService();
            // The purchase invoice covers items plus courier: 180000 + 20000 = 200000.
            var pm = new PurchaseMaster { PurchaseDate = Today, TotalItemsCost = 180000, KurirCost = 20000, GudangCode = "GST",
                SupplierId = NewSupplier(),
                CreateBy = 1, ItemList = new List<TransMutasi>() };
            Assert.Equal("", ps.PurchaseAddUpdate(pm).RetMsg);
            // The invoice is read straight from the table by purchase id, since the test needs its
            // id and its current balance.
            Func<DataRow> inv = () => new AccessService().ExecSql4Report(
                "SELECT invoice_id, invoice_balance FROM invoice WHERE purchase_id = @1", new object[] { pm.PurchaseId }).Rows[0];
            long invId = (long)inv()["invoice_id"];
            Func<decimal, Payment> pay = a => new Payment { InvoiceId = invId, PayDate = Today, PayGroup = PaymentGroupType.PAY_MX,
                PayMethodTypeCode = "TRF", Amount = a, NamaPembayar = "Toko", Remarks = "cicilan" };

            // 150000 off 200000 leaves 50000. The purchase payment list shows the amount, the date
            // as dd/MM/yyyy text, and the remarks.
            Assert.Equal("", svc.PaymentAdd4Purchase(pay(150000)).RetMsg);
            Assert.Equal(50000m, (decimal)inv()["invoice_balance"]);
            DataRow r = ps.GetPaymentPurchaseList(invId).Rows[0];
            Assert.Equal((150000m, DateTime.Today.ToString("dd/MM/yyyy"), "cicilan"),
                ((decimal)r["amount"], (string)r["pay_date"], (string)r["remarks"]));
            Assert.StartsWith("MX", (string)r["pay_ref_no"]);

            Assert.Equal("", svc.PaymentAdd4Purchase(pay(50000)).RetMsg);
            Assert.Equal(0m, (decimal)inv()["invoice_balance"]);
            // Paying a settled purchase invoice throws, unlike the sale path, which returns a
            // message. No third payment row is kept.
            Assert.ThrowsAny<Exception>(() => svc.PaymentAdd4Purchase(pay(1000)));
            Assert.Equal(2, ps.GetPaymentPurchaseList(invId).Rows.Count);
        }

        [Fact]
        public void PaymentOnSettledInvoice_IsRefused()
        {
            var s = NewSale(NewCustomer(), 50000);
            Assert.Equal("", Pay(s, "TRF", 50000).RetMsg);
            // A further payment on a fully paid sale invoice comes back with this message, and the
            // balance and payment list stay as they were.
            Assert.Equal("Invoice sudah lunas !", Pay(s, "CASH", 1000).RetMsg);
            Assert.Equal(0m, Balance(s));
            Assert.Single(Rows(svc.PaymentListByInvoiceId(s.InvoiceId)));
        }

        [Fact]
        public void PaymentFromTooSmallDeposit_IsRefusedAndRolledBack()
        {
            int c = CustomerWithDeposit();
            var s = NewSale(c, 100000);
            // Drawing 40000 from a deposit of 30000 is refused, and the invoice balance, deposit
            // and payment list are all unchanged.
            Assert.NotEqual("", Pay(s, "DPST", 40000, c).RetMsg);
            Assert.Equal((100000m, 30000m), (Balance(s), Deposit(c)));
            Assert.Empty(Rows(svc.PaymentListByInvoiceId(s.InvoiceId)));
        }
    }
}
