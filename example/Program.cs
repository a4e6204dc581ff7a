/*
 * Runs one pass through the services against the configured database. It saves a customer and a
 * supplier, sets up a product type, a unit and a product, books a purchase of 24 units into
 * warehouse GST, and sells 10 on credit. It then prints the sale code, the stock row and the
 * invoice balance. Each later step uses ids read back from the earlier saves, so the steps must
 * keep this order, and any service message that is not blank stops the run with an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;

// A desktop client's day in short: a customer and a product, stock bought in, part of it sold.
class Program
{
    static void Main()
    {
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        // A time stamp to the millisecond is appended to names and codes so repeated runs don't
        // collide in Find's single-match lookups.
        string tag = DateTime.Now.ToString("HHmmssfff");
        var customers = new CustomerService();
        var products = new ProductService();

        var cust = new Customer { Name = "Toko Maju " + tag, Address = "Jl. Merdeka 1" };
        Check(customers.CustomerAddOrUpdate(cust));
        // Re-reads the customer by the code the save filled in, to pick up the CustomerId the sale
        // needs.
        cust = customers.GetCustomerByCustCode(cust.CustomerCode);

        var supplier = new Supplier { Name = "Pemasok " + tag };
        Check(customers.SupplierAddUpdate(supplier));
        int supplierId = (int)Find(customers.SupplierList(), "supplier_code", supplier.SupplierCode)["supplier_id"];

        products.ProductTypeAddUpdate(new ProductType { Kode = "T" + tag, Deskripsi = "Minuman" });
        Check(products.SatuanBarangAddOrUpdate("", "Botol " + tag, true));
        var pm = new ProductMaster
        {
            ProductCode = "SKU" + tag, ProductName = "Air Mineral", ProductTypeCode = "T" + tag, Price = 5000, HppUnit = 3000,
            UomId = Convert.ToInt32(Find(products.GetUomList(), "uom_name", "Botol " + tag)["uom_id"])
        };
        Check(products.ProductMasterAddUpdate(pm));
        pm.ProductId = Convert.ToInt32(Find(products.ProductMasterList(), "product_sku", pm.ProductCode)["product_id"]);

        var purchase = new PurchaseMaster
        {
            SupplierId = supplierId, PurchaseDate = today, NoFaktur = "F" + tag, TotalItemsCost = 24 * 3000m, CreateBy = 1,
            ItemList = new List<TransMutasi> { new TransMutasi {
                // 24 × 3000 gives 72000, the same figure as the master's TotalItemsCost.
                ProductId = pm.ProductId, Qty = 24, UnitCost = 3000, TotalCost = 24 * 3000m, IOFlag = "I",
                GudangCode = "GST", TransTypeCode = TRANS_TYPE_CODE.BELI, TransDate = today } }
        };
        Check(new PurchaseService().PurchaseAddUpdate(purchase).RetMsg);

        var sales = new SaleService();
        var sale = new SaleMaster
        {
            CustomerId = cust.CustomerId, SaleDate = today, DueDate = "", StatusTypeCode = "KREDIT", CreateBy = 1, TotalPrice = 10 * 5000m,
            Items = new List<SaleItems> { new SaleItems {
                ProductId = pm.ProductId, ProductName = pm.ProductName, Qty = 10, UnitPrice = 5000, TotalPrice = 10 * 5000m } }
        };
        Check(sales.SaleMasterAdd(sale).RetMsg);

        DataRow stock = products.GetStokByProductId(pm.ProductId).Rows[0];
        Invoice inv = sales.InvoiceDataBySaleId(sale.SaleId);
        Console.WriteLine("Sale {0} to {1}", sale.SaleCode, cust.Name);
        Console.WriteLine("Stock left of {0}: {1}", pm.ProductName, stock["qty_on_hand"]);
        Console.WriteLine("Invoice balance: {0:N0}", inv.InvoiceBalance);
    }

    static DataRow Find(DataTable table, string column, string value)
    {
        // Single throws when no row or more than one row matches. Values are compared as strings,
        // so an int id column matches "7".
        return table.AsEnumerable().Single(r => r[column].ToString() == value);
    }

    static void Check(string message)
    {
        // A blank or whitespace-only message means success.
        if (!string.IsNullOrWhiteSpace(message)) throw new Exception(message);
    }
}
