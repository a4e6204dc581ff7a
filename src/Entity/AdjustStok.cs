/*
 * Carries stock adjustment data. AdjustStok holds one adjustment's header, with a product, its
 * from and to quantities, and an optional Items list of per-product AdjustStokItem values.
 * AdjustBatchExpired describes an adjustment against a single batch.
 */
using System.Collections.Generic;
namespace ERPService.Entity
{
    public class AdjustStok
    {
        public long AdjustStokId { get; set; }
        public string AdjustStokNo { get; set; }

        public string GudangCode { get; set; }
        public string GudangName { get; set; }
        
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }

        public int FromQty { get; set; }
        public int ToQty { get; set; }
        public string Remarks { get; set; }
        public decimal UnitCost { get; set; }
        public int CreateBy { get; set; }

        public string AdjustTypeCode { get; set; }
        public string TransRefNo { get; set; }

        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<AdjustStokItem> Items { get; set; }
    }

    public class AdjustStokItem
    {
        public int ProductId { get; set; }
        public decimal QtyAdjust { get; set; }

        public decimal QtyOnHand { get; set; }
        public decimal QtyFisik { get; set; }
    }

    public class AdjustBatchExpired
    {
        public long BatchId { get; set; }
        public int ProductId { get; set; }
        public string ContainerId { get; set; }
        /// <summary>
        /// Held as text, so its format depends on whoever fills it.
        /// </summary>
        public string ExpiredDate { get; set; }
        public decimal QtyAdjust { get; set; }
        public decimal QtySaldo { get; set; }
    }
}
