/*
 * Data shapes for purchases and returns. PurchaseMaster is a purchase header whose ItemList holds
 * TransMutasi stock lines, and ReturMaster lists its lines as TransMutasi too. ReturChange
 * describes one return line's quantity change, and PurchaseReturn carries a return to a supplier
 * with PurchaseReturnItem lines. PurchaseItems is a separate line shape that carries an expiry
 * date and the last cost next to the new cost. Dates are held as a string plus a numeric
 * timestamp, and nothing here keeps the pair in step or computes any total.
 */
using System.Collections.Generic;

namespace ERPService.Entity
{
    public class PurchaseMaster
    {
        public long PurchaseId { get; set; }
        public long InvoiceId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string PurchaseDate { get; set; }
        /// <summary>
        /// double here, while Invoice and PurchaseReturn use long; a long converts to double
        /// implicitly, but going back needs an explicit cast that drops any fraction.
        /// </summary>
        public double PurchaseDateTs { get; set; }
        public string DueDate { get; set; }
        public double DueDateTs { get; set; }
        public string PurchaseNo { get; set; }
        public string NoFaktur { get; set; }
        public decimal TotalItemsCost { get; set; }
        public decimal KurirCost { get; set; }
        public decimal ChargeAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public string Remarks { get; set; }
        public string GudangCode { get; set; }
        public int CreateBy { get; set; }
        /// <summary>
        /// Null until assigned; each TransMutasi line has its own GudangCode, separate from the
        /// header's GudangCode.
        /// </summary>
        public List<TransMutasi> ItemList { get; set; }
    }

    public class ReturMaster
    {
        public long ReturId { get; set; }
        public string ReturNo { get; set; }
        public string InvoiceNo { get; set; }
        public string ReturTypeCode { get; set; }
        public string ReturDate { get; set; }
        public long TransRefId { get; set; }
        public long InvoiceId { get; set; }
        public decimal TotalHpp { get; set; }
        public decimal TotalPrice { get; set; }
        public int CreateBy { get; set; }
        /// <summary>
        /// Spelled items in lower case, unlike Items or ItemList in the other types here, so any
        /// code that binds by property name has to use this exact spelling.
        /// </summary>
        public List<TransMutasi> items { get; set; }
    }

    public class ReturChange
    {
        public long ReturDetailId { get; set; }
        public long ReturId { get; set; }
        public long InvoiceId { get; set; }
        public int ProductId { get; set; }
        public int FromQty { get; set; }
        public int ToQty { get; set; }
        public decimal UnitCost { get; set; }
        public decimal UnitPrice { get; set; }
        public string Remarks { get; set; }
        public int CreateBy { get; set; }
    }

    public class PurchaseItems
    {
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string TglExpired { get; set; }
        public double TglExpiredTs { get; set; }

        public string UomDesc { get; set; }
        public decimal Qty { get; set; }
        public decimal LastHppUnitCost { get; set; }
        public decimal UnitCost { get; set; }
        /// <summary>
        /// Stored rather than computed from Qty and UnitCost, so whoever fills it has to keep the
        /// three consistent.
        /// </summary>
        public decimal SubTotal { get; set; }
    }

    public class PurchaseReturn
    {
        public long PurchaseReturnId { get; set; }
        public long PurchaseId { get; set; }
        public long InvoiceId { get; set; }
        public string PurchaseReturnDate { get; set; }
        public long PurchaseReturnDateTs { get; set; }
        public string PurchaseReturnNo { get; set; }
        public string PurchaseNo { get; set; }
        public string NoFaktur { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
        public List<PurchaseReturnItem> Items { get; set; } 
    }

    public class PurchaseReturnItem
    {
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string UomDesc { get; set; }
        public decimal Qty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
    }
}
