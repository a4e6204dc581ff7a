/*
 * Carries one trainee monitoring record as a plain property bag with no behavior.
 */
namespace ERPService.Entity
{
   /// <summary>
   /// TglSeleksi, TglBerangkatPlan, TglPddkPlan and TglPulang are plain strings, so no date parsing
   /// or validation happens here.
   /// </summary>
   public class TraineeMonitor
    {
        public long TraineeId { get; set; }
        public long EmpId { get; set; }      
        public string NamaKumiai { get; set; }
        public string NamaPerusahaan { get; set; }
        public string JenisPekerjaan { get; set; }
        public int LamaKontrak { get; set; }
        public int AsalLPK { get; set; }
        public int Tahun { get; set; }
        public string TglSeleksi { get; set; }
        public string TglBerangkatPlan { get; set; }
        public string TglPddkPlan { get; set; }
        public string  TglPulang { get; set; }
        public string Keterangan { get; set; }
        public string userName { get; set; }


    }
}
