/*
 * Carries one summary record keyed by cabang_code, bulan and tahun, with its post date and
 * creator. All eight amount fields are long, so a value with a fraction cannot be held here.
 */
namespace ERPService.ApiEntity
{
    public class PostLabaRugi
    {
        public string cabang_code { get; set; }
        public string post_date { get; set; }
        public int bulan { get; set; }
        public int tahun { get; set; }
        public string create_by { get; set; }
        public long pendapatan_kotor { get; set; }
        public long diskon_penjualan { get; set; }
        public long return_penjualan { get; set; }
        public long pendapatan_bersih { get; set; }
        public long hpp { get; set; }
        public long laba_kotor { get; set; }
        public long beban_biaya { get; set; }
        public long laba_bersih { get; set; }
    }
}
