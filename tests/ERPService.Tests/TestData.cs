/*
 * Builds the unique codes and master records the tests start from by calling the services
 * themselves. Each save is asserted to return an empty message, and the new row is then read back
 * to learn its id. The assembly attribute makes test collections run one at a time.
 */
using System;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERPService.Tests
{
    /// <summary>Unique codes and the masters most tests start from, made through the services.</summary>
    public static class TestData
    {
        /// <summary>
        /// Fixed once when the class is first used, in yyyy-MM-dd form, and passed as both ends of
        /// a one-day date range in report queries.
        /// </summary>
        public static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// The prefix is followed by the first 10 hex digits of a new GUID, upper-cased, so "CS"
        /// gives a 12-character code that is unlikely to match rows from earlier runs.
        /// </summary>
        public static string Code(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        /// <summary>
        /// Matches on string form, so an int id still finds a string column. Returns null when
        /// nothing matches, which the delete checks rely on, and throws if more than one row
        /// matches.
        /// </summary>
        public static DataRow Row(DataTable t, string col, object val)
        {
            return t.Rows.Cast<DataRow>().SingleOrDefault(r => r[col].ToString() == val.ToString());
        }

        public static int NewCustomer()
        {
            var cs = new CustomerService();
            var c = new Customer { Name = Code("CS"), Address = "Jl. Mawar 1" };
            Assert.Equal("", cs.CustomerAddOrUpdate(c));
            // The customer is read back by the CustomerCode held on c after the save to get its
            // id.
            return cs.GetCustomerByCustCode(c.CustomerCode).CustomerId;
        }

        public static int NewSupplier(CustomerService cs = null)
        {
            cs = cs ?? new CustomerService();
            var s = new Supplier { Name = Code("SUP"), Address = "Jl. Pasar 1" };
            Assert.Equal("", cs.SupplierAddUpdate(s));
            // The supplier id comes from the list row whose supplier_code matches, because the
            // save returns only a message.
            return Convert.ToInt32(Row(cs.SupplierList(), "supplier_code", s.SupplierCode)["supplier_id"]);
        }

        // A product of its own type and unit costing hpp a unit, with qty as opening stock at GST.
        public static ProductMaster NewProduct(decimal hpp, int qty = 0, ProductService ps = null)
        {
            ps = ps ?? new ProductService();
            string type = Code("T"), uom = Code("U");
            ps.ProductTypeAddUpdate(new ProductType { Kode = type, Deskripsi = "Jenis " + type });
            Assert.Equal("", ps.SatuanBarangAddOrUpdate("", uom, true));
            var pm = new ProductMaster
            {
                ProductCode = Code("P"), ProductName = "Barang " + type, Description = "Deskripsi", ProductTypeCode = type,
                UomId = Convert.ToInt32(Row(ps.GetUomList(), "uom_name", uom)["uom_id"]),
                Price = 15000, PriceGrosir = 14000, PriceRetail = 15500, HppUnit = hpp, StokMin = 2
            };
            Assert.Equal("", ps.ProductMasterAddUpdate(pm));
            // The id is found by product_sku matching ProductCode; QtyAwal is set only after the
            // save and is sent as opening stock only when it is above zero.
            pm.ProductId = Convert.ToInt32(Row(ps.ProductMasterList(), "product_sku", pm.ProductCode)["product_id"]);
            pm.QtyAwal = qty;
            if (qty > 0) Assert.Equal("", ps.ProductStokInitAdd(pm));
            return pm;
        }
    }
}
