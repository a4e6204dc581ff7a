namespace ERPService.Entity
{
    /// <summary>
    /// Three-letter price source codes, one for each purchase or sale direction and its return.
    /// </summary>
    public static class StokPriceType
    {
        public const string PURCHASE = "PCS";//pembelian
        public const string PURCHASE_RTN = "PCR";//retur beli
        public const string SALES = "SLS";//penjualan
        public const string SALES_RTN = "SLR";//retur jual
    }
}
