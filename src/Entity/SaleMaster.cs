/*
 * Plain data classes with auto-properties and no behaviour, carrying sale, shipment, cash-out,
 * conversion, correction, audit and supplier-change values between the service and DAO layers.
 * CashOut, ItemKoreksi, ProductConversi, AuditLog and SupplierChangePurchase are argument types of
 * service methods in this document.
 */
using System;
using System.Collections.Generic;
using ControlLibs.Utils;

namespace ERPService.Entity
{
    /// <summary>
    /// Header of one sale. Its lines sit in Items, which stays null until a caller assigns a list.
    /// </summary>
    public class SaleMaster
    {
        public long SaleId { get; set; }
        public long InvoiceId { get; set; }
        public string SaleCode { get; set; }
        /// <summary>
        /// The date is carried twice, as text here and as a number in SaleDateTs, and nothing in
        /// this class keeps the two in step.
        /// </summary>
        public string SaleDate { get; set; }
        public long SaleDateTs { get; set; }
        public int CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public String CustomerUP { get; set; }
        public string StatusTypeCode { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal ChargeAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public List<SaleItems> Items { get; set; }
        public string DueDate { get; set; }
        public int DueDays { get; set; }
        public bool IsTunai { get; set; }
        public string Remarks { get; set; }
        public string OperatorName { get; set; }
        public string Shipper { get; set; }
        public string Checker { get; set; }
        public int CreateBy { get; set; }
        public int SalesmanId { get; set; }
        public string SalesmanName { get; set; }
    }

    /// <summary>
    /// One line of a sale. Qty is decimal here, so fractional quantities fit, while SaleItemChange
    /// stores Qty as int.
    /// </summary>
    public class SaleItems
    {
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string UomDesc { get; set; }
        public decimal Qty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitHpp { get; set; }
        public decimal UnitHppReal { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalHpp { get; set; }
        public decimal TotalHppReal { get; set; }
        public decimal Discount { get; set; }
        public decimal AmountApply { get; set; }
    }

    /// <summary>
    /// Refers to one existing sale line through SaleProductId together with SaleId and InvoiceId.
    /// </summary>
    public class SaleItemChange
    {
        public long SaleProductId { get; set; }
        public long SaleId { get; set; }
        public long InvoiceId { get; set; }
        public int ProductId { get; set; }
        public int Qty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal HppUnitCost { get; set; }
        public string RevisiTypeCode { get; set; }
        public int CreateBy { get; set; }
    }

    /// <summary>
    /// Delivery data tied to a sale and an invoice, with the date held both as text and as a
    /// number, as in SaleMaster.
    /// </summary>
    public class Shipment
    {
        public long ShipmentId { get; set; }
        public long SaleId { get; set; }
        public long InvoiceId { get; set; }
        public string TrackNo { get; set; }
        public string ShipmentDate { get; set; }
        public long ShipmentDateTs { get; set; }
        public string VehicleDesc { get; set; }
        public string VehicleNopol { get; set; }
        public string DriverName { get; set; }
        public string DriverContactNo { get; set; }
        public int CreateBy { get; set; }
    }

    public class SaleItem
    {
        public long SaleProductId { get; set; }
        public string Remarks { get; set; }
    }

    public class Cstore
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// Passed whole to PaymentService.KasKeluarAdd. TransDate is text rather than a DateTime, so
    /// its format is whatever the caller supplies.
    /// </summary>
    public class CashOut
    {
        public string NoBukti { get; set; }
        public string TransDate { get; set; }
        public int BiayaId { get; set; }
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// Passed whole to ProductService.ProductKonversiAddUpdate, with IsNew carried alongside
    /// ConversiId.
    /// </summary>
    public class ProductConversi
    {
        public long ConversiId { get; set; }
        public int FromProductId { get; set; }
        public int ToProductId { get; set; }
        public decimal QtyConvert { get; set; }
        public bool IsNew { get; set; }
    }

    /// <summary>
    /// One line of a purchase correction, passed in a list to PurchaseService.PurchaseKoreksi. It
    /// holds quantity, unit cost and total cost as From and To pairs.
    /// </summary>
    public class ItemKoreksi
    {
        public long PurchaseItemId { get; set; }
        public int ProductId { get; set; }
        public decimal FromQty { get; set; }
        public decimal FromUnitCost { get; set; }
        public decimal FromTotalCost { get; set; }
        public decimal ToQty { get; set; }
        public decimal ToUnitCost { get; set; }
        public decimal ToTotalCost { get; set; }
    }

    /// <summary>
    /// Saved by AccessDao.AuditLogSave inside PurchaseService.SupplierChangeTrans, in the same
    /// transaction as the supplier change.
    /// </summary>
    public class AuditLog
    {
        public long AuditId { get; set; }
        public string LogTypeCode { get; set; }
        public string ContentLog { get; set; }
    }

    /// <summary>
    /// Unlike the other classes, its properties are snake_case. It reaches
    /// PurchaseDao.SupplierChangeTrans with the trx_id and the from and to supplier ids, names and
    /// a reason.
    /// </summary>
    public class SupplierChangePurchase
    {
        public long trx_id { get; set; }
        public int from_supplier_id { get; set; }
        public string from_supplier_name { get; set; }
        public int to_supplier_id { get; set; }
        public string to_supplier_name { get; set; }
        public string reason { get; set; }
    }

}
