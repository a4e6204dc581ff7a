/*
 * Defines transaction type codes as string constants. Most values are four-letter codes such as
 * RTBL, not the constant names.
 */
namespace ERPService.Entity
{
    public static class TRANS_TYPE_CODE
    {
        public const string BELI = "BELI";
        public const string RETUR_BELI = "RTBL";
        public const string JUAL = "JUAL";
        public const string JUAL_REVISI = "JUALREV";
        public const string RETUR_JUAL = "RTJL";
        public const string RETUR_CHANGE = "RTCH";
        public const string MUTASI = "MTSI";
        public const string ADJUST = "ADJT";
    }   
}
