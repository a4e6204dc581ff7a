/*
 * Integration tests of customer, supplier and salesman records, and of the number counters their
 * codes come from. Each GenCustomerNo or GenSupplierNo call is expected to take the next counter
 * value. A save draws the next one for the new code, written as six digits with leading zeros.
 */
using System;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using Xunit;
using static ERPService.Tests.TestData;

namespace ERPService.Tests
{
    public class CustomerTests
    {
        private readonly CustomerService svc = new CustomerService();
        private readonly CounterService ctr = new CounterService();

        private Customer NewCustomer()
        {
            var c = new Customer { Name = TestData.Code("CS"), PersonName = "Budi", Address = "Jl. Mawar 1", Telp = "0811", Email = "a@toko.id" };
            Assert.Equal("", svc.CustomerAddOrUpdate(c));
            // The id is read back by the code the save filled in.
            c.CustomerId = svc.GetCustomerByCustCode(c.CustomerCode).CustomerId;
            return c;
        }

        [Fact]
        public void ManageCustomers()
        {
            long next = long.Parse(ctr.GenCustomerNo()) + 1;
            var c = NewCustomer();
            // If the counter call gave 41, the new customer's code is expected to be "000042".
            Assert.Equal(next.ToString("000000"), c.CustomerCode);

            var found = svc.GetCustomerByCustCode(c.CustomerCode);
            Assert.True(found.CustomerId > 0);
            Assert.Equal((c.Name, "Jl. Mawar 1", "a@toko.id"), (found.Name, found.Address, found.Email));

            c.Name += "X";
            c.Email = "b@toko.id";
            Assert.Equal("", svc.CustomerAddOrUpdate(c));
            DataRow d = svc.CustomerDetailById(c.CustomerId).Rows[0];
            // After the update the code is unchanged; only the name and email moved.
            Assert.Equal((c.Name, next.ToString("000000"), "b@toko.id"),
                ((string)d["customer_name"], d["customer_code"].ToString(), (string)d["email"]));
            // Row, from TestData, returns the matching row, or null when none matches.
            Assert.Equal("Budi", Row(svc.CustomerList(), "customer_id", c.CustomerId)["customer_person_name"]);
        }

        [Fact]
        public void ManageSuppliers()
        {
            long next = long.Parse(ctr.GenSupplierNo()) + 1;
            var s = new Supplier { Name = TestData.Code("SP"), Address = "Jl. Melati", Email = "s@sup.id", Telp = "0822" };
            Assert.Equal("", svc.SupplierAddUpdate(s));
            Assert.Equal(next.ToString("000000"), s.SupplierCode);

            DataRow r = Row(svc.SupplierList(), "supplier_code", s.SupplierCode);
            Assert.Equal((s.Name, "s@sup.id", "0822"),
                ((string)r["supplier_name"], (string)r["supplier_email"], (string)r["supplier_phone"]));

            s.SupplierId = (int)r["supplier_id"];
            s.Name += "X";
            Assert.Equal("", svc.SupplierAddUpdate(s));
            Assert.Equal(s.Name, Row(svc.SupplierList(), "supplier_id", s.SupplierId)["supplier_name"]);

            Assert.Equal("", svc.SupplierDelete(s.SupplierId));
            Assert.Null(Row(svc.SupplierList(), "supplier_id", s.SupplierId));
            // Deleting the same supplier a second time is refused with a message.
            Assert.NotEqual("", svc.SupplierDelete(s.SupplierId));
        }

        [Fact]
        public void ManageSalesmen()
        {
            var m = new Salesman { Name = TestData.Code("SM"), NoHp = "0833", Address = "Jl. Kenanga", Email = "m@sales.id" };
            Assert.Equal("", svc.SalesmanAddUpdate(m));
            DataRow r = Row(svc.SalesmanList(), "salesman_name", m.Name);
            Assert.Equal(("0833", "m@sales.id"), ((string)r["no_hp"], (string)r["email"]));

            m.SalesmanId = (int)r["salesman_id"];
            m.Name += "X";
            Assert.Equal("", svc.SalesmanAddUpdate(m));
            Assert.Equal(m.Name, Row(svc.SalesmanList(), "salesman_id", m.SalesmanId)["salesman_name"]);

            // The delete is checked through the list.
            svc.SalesmanDelete(m.SalesmanId);
            Assert.Null(Row(svc.SalesmanList(), "salesman_id", m.SalesmanId));

            m.Name = " ";
            // A blank salesman name throws instead of returning a message.
            Assert.ThrowsAny<Exception>(() => svc.SalesmanAddUpdate(m));
        }

        [Fact]
        public void RefusedSaveGivesBackItsCounterNumber()
        {
            long cust = long.Parse(ctr.GenCustomerNo());
            // A refused customer save reports a message, while a refused supplier save throws. In
            // both cases the next counter call gives just one more than before, so the number the
            // save drew was given back.
            Assert.NotEqual("", svc.CustomerAddOrUpdate(new Customer { Name = "" }));
            Assert.Equal(cust + 1, long.Parse(ctr.GenCustomerNo()));

            long sup = long.Parse(ctr.GenSupplierNo());
            Assert.ThrowsAny<Exception>(() => svc.SupplierAddUpdate(new Supplier { Name = "" }));
            Assert.Equal(sup + 1, long.Parse(ctr.GenSupplierNo()));
        }

        [Fact]
        public void DeletedCustomerLeavesListButDetailReads()
        {
            var c = NewCustomer();
            Assert.Equal("", svc.CustomerDelete(c.CustomerId));
            // A deleted customer drops out of the list while its detail can still be read, and a
            // second delete is refused.
            Assert.Null(Row(svc.CustomerList(), "customer_id", c.CustomerId));
            Assert.Equal(c.Name, svc.CustomerDetailById(c.CustomerId).Rows[0]["customer_name"]);
            Assert.NotEqual("", svc.CustomerDelete(c.CustomerId));
        }
    }
}
