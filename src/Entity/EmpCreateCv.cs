/*
 * Plain data classes whose only logic is a few field initialisers; they carry person records,
 * history rows, order links and the CV objects that EmpCreateCvDao fills. CvPerson is filled
 * column by column in GetCvPersonByEmpId. CvRiwayat and its three item classes are filled by
 * Newtonsoft from JSON built by the database, so their property names must match the SQL column
 * aliases. EmpPerson and NilaiSiswa create their nested objects and lists as public fields, so
 * these are non-null on a new instance, while CvRiwayat's lists are properties that stay null
 * until filled.
 */
using ControlLibs.Utils;
using System;
using System.Collections.Generic;

namespace ERPService.Entity
{
    public class MsLPK
    {
        public int LpkId { get; set; }
        public string NamaLpk { get; set; }
        public string Alamat { get; set; }
    }

    public class MsCompany
    {
        public int CompanyId { get; set; }
        public string NamaCompany { get; set; }
        public string Alamat { get; set; }
    }

    public class Umur
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }

    public class EmpPerson
    {
        public long EmpId { get; set; }
        public string NamaLengkap { get; set; }
        public string NamaLengkapJPN { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// The birth date is held both as text and as a long in TglLahirTs, and nothing in this
        /// class keeps the two in step.
        /// </summary>
        public string TglLahir { get; set; }
        public long TglLahirTs { get; set; }

        public string BirthPlace { get; set; }
        public string BirthPlaceJPN { get; set; }
        public int StatusNikahId { get; set; }
        public string StatusNikahDesc { get; set; }
        public string StatusNikahDescJPN { get; set; }
        public int AgamaId { get; set; }
        public string AgamaDesc { get; set; }
        public string AgamaDescJPN { get; set; }
        public string HobiKategori { get; set; }
        public string HobiJenis { get; set; }
        public string Umur { get; set; }

        /// <summary>
        /// These are public fields rather than properties and are created with each EmpPerson, so
        /// nested values can be set without null checks. Newtonsoft also reads and writes public
        /// fields.
        /// </summary>
        public EmpAddress Address = new EmpAddress();
        public EmpFisik Fisik = new EmpFisik();
        public EmpSummary Summary = new EmpSummary();
    }


    public class EmpAddress
    {
        public string AddressLine { get; set; }
        public string City { get; set; }
        public string NoHp { get; set; }
        public string Email { get; set; }
    }


    public class EmpFisik
    {
        /// <summary>
        /// These measurements are decimal, while CvPerson holds tinggiBadan, beratBadan, uk_pgg and
        /// uk_sepatu as int. Copying between the two needs an explicit cast, which drops any
        /// fraction.
        /// </summary>
        public decimal MataKanan { get; set; }
        public decimal MataKiri { get; set; }
        public decimal TinggiBadan { get; set; }
        public decimal BeratBadan { get; set; }
        public decimal UkPgg { get; set; }
        public decimal UkSepatu { get; set; }
        public string GolDarah { get; set; }
        public string PernahKriminal { get; set; }
        public string KelemahanWarna { get; set; }
        public string MerokokCode { get; set; }
        public string TanganDominanCode { get; set; }
        /// <summary>
        /// Binary content matching the foto column that GetAllEmpPhotoByOrderId returns.
        /// </summary>
        public byte[] Foto { get; set; }
    }


    public class EmpSummary
    {
        public int AsalLpkId { get; set; }
        public string AsalLpkDesc { get; set; }

        public int LastPddkId { get; set; }
        public string LastPddkDesc { get; set; }
        public string StatusEmpCode { get; set; }
        public string StatusEmpDesc { get; set; }

        public int LastBhsJepangId { get; set; }
        public string IsKeluarNegeri { get; set; }
        public int CountLuarNegeri { get; set; }
        public int CountKeluarga { get; set; }
        public string NoPassport { get; set; }

        public decimal AvgPretest { get; set; }
        public string IsPengalamanKerja { get; set; }
        public string Skill { get; set; }

        public string MerokokCode { get; set; }
        public string MerokokDesc { get; set; }
    }

    /// <summary>
    /// benar, salah and presentase are stored as given; nothing in this class derives presentase
    /// from the counts.
    /// </summary>
    public class PretestNilai
    {
        public string testTypeCode { get; set; }
        public int jmlSoal { get; set; }
        public int benar { get; set; }
        public int salah { get; set; }
        public int presentase { get; set; }
    }

    public class NilaiSiswa
    {
        public long empId { get; set; }
        public string testDate { get; set; }

        /// <summary>
        /// A new NilaiSiswa starts with an empty list that is ready for Add, and it serializes as
        /// [] rather than null.
        /// </summary>
        public List<PretestNilai> nilai = new List<PretestNilai>();
    }

    public class HstPendidikan
    {
        public long Id { get; set; } 
        public long EmpId { get; set; }
        public int PendidikanId { get; set; } 
        public string PendidikanDescIndo { get; set; }
        public string PendidikanDescJPN { get; set; }
        public string BlnMasuk { get; set; } 
        public string ThnMasuk { get; set; } 
        public string BlnKeluar { get; set; } 
        public string ThnKeluar { get; set; } 
        public string NamaSekolah { get; set; } 
        public string JurusanJPN { get; set; } 
    }

    public class HstBelajarJepang
    {
        public long Id { get; set; } 
        public long EmpId { get; set; } 
        public string LamaBelajar { get; set; } 
        public string BlnMasuk { get; set; } 
        public string BlnKeluar { get; set; } 
        public string ThnMasuk { get; set; } 
        public string ThnKeluar { get; set; } 
        public string PeriodeJPN { get; set; } 
    }

    public class HstPekerjaan
    {
        public long Id { get; set; } 
        public long EmpId { get; set; }
        public int GajiJPY { get; set; } 
        public string BlnMasuk { get; set; } 
        public string BlnKeluar { get; set; } 
        public string ThnMasuk { get; set; } 
        public string ThnKeluar { get; set; } 
        public string NamaPerusahaan { get; set; } 
        public string PosisiKerjaJPN { get; set; } 
        public string PeriodeJPN { get; set; }
    }

    public class HstKeluarga
    {
        public long Id { get; set; } 
        public long EmpId { get; set; }
        public int Usia { get; set; }
        public string KeluargaCode { get; set; }
        public string KeluargaDesc { get; set; }
        public string Nama { get; set; } 
        public string Pekerjaan { get; set; } 
        public string JenisKerja { get; set; }
    }


    public class OrderCompany
    {
        public long orderId { get; set; }
        public int companyId { get; set; }
        public string companyName { get; set; }
        public string orderDate { get; set; }
        public string orderDateStr { get; set; }
        public int JmlSiswa { get; set; }
        public string Catatan { get; set; }
    }

    public class OrderCompanyItem
    {
        public Int64 Id { get; set; }
        public Int64 orderId { get; set; }
        public Int64 empId { get; set; }
        public string empStatusCode { get; set; }
    }


    /// <summary>
    /// Flat result of GetCvPersonByEmpId. Strings come from ToString on columns, so lookups with no
    /// match hold empty strings, and if the query finds no row every member keeps its default
    /// value.
    /// </summary>
    public class CvPerson
    {
        public long empId { get; set; }
        public string namaSiswaIndo { get; set; }
        public string namaSiswaJPN { get; set; }
        public string tglLahirJPN { get; set; }
        public int usia { get; set; }
        public string usiaStr { get; set; }
        public string birthPlaceJPN { get; set; }
        public string agama_desc_japan { get; set; }
        public string addressLine { get; set; }
        public string noHP { get; set; }
        public string sexJPN { get; set; }
        /// <summary>
        /// Filled through ModUtils.GetFieldForInt, whereas mataKanan and mataKiri are filled
        /// through GetFieldForNum and keep their decimals.
        /// </summary>
        public int tinggiBadan { get; set; } 
        public int beratBadan { get; set; } 
        public decimal mataKanan { get; set; }
        public decimal mataKiri { get; set; }
        public string is_lemah_warna { get; set; } 
        public string golDarah { get; set; }
        public int uk_pgg { get; set; } 
        public int uk_sepatu { get; set; } 
        public string is_kriminal { get; set; }
        public string tangan_dominan_jpn { get; set; } 
        public string merokok_jpn { get; set; }
        public string statusNikahJPN { get; set; }
        public string pddkAkhirJPN { get; set; }
        public string hobiJPN { get; set; }
        public string olahragaJPN { get; set; }
        public string lamaBelajarJapan { get; set; } 
        public string periodeBelajarJapan { get; set; }
        public string isPernahKeLuarNegeri { get; set; }
        public string noPassport { get; set; }
    }


    /// <summary>
    /// Target of JsonConvert in GetCvRiwayatByEmpId; emp_id and the three list names match the keys
    /// that row_to_json produces. A list is null when its section has no rows, because array_agg
    /// over nothing yields NULL, so callers must check a list before iterating it.
    /// </summary>
    public class CvRiwayat
    {
        public long emp_id { get; set; }
        public List<PendidikanHistItem> pendidikan { get; set; }
        public List<PekerjaanHistItem> pekerjaan { get; set; }
        public List<KeluargaHistItem> keluarga { get; set; }
    }

    /// <summary>
    /// Each property name equals a column alias in the pendidikan subquery. Newtonsoft skips
    /// unmatched JSON keys by default, so renaming a property on either side leaves it null without
    /// any error.
    /// </summary>
    public class PendidikanHistItem
    {
        public string bulan_masuk { get; set; }
        public string bulan_keluar { get; set; }
        public string tahun_masuk { get; set; } 
        public string tahun_keluar { get; set; }
        public string pddk_desc_japan { get; set; } 
        public string periode_jpn { get; set; } 
        public string nama_sekolah { get; set; } 
        public string jurusan_jpn { get; set; }
    }

    /// <summary>
    /// Matches the aliases of the pekerjaan subquery, which sends at most five rows per person.
    /// </summary>
    public class PekerjaanHistItem
    {
        public string bulan_masuk { get; set; }
        public string bulan_keluar { get; set; } 
        public string tahun_masuk { get; set; } 
        public string tahun_keluar { get; set; } 
        public string periode_jpn { get; set; } 
        public string nama_perusahaan { get; set; } 
        public string posisi_pekerjaan_jpn { get; set; }
        /// <summary>
        /// gaji_jpy is a non-nullable int, so a JSON null or a value that is not a whole number
        /// within int range makes deserialization throw.
        /// </summary>
        public int gaji_jpy { get; set; }
    }

    /// <summary>
    /// Matches the keluarga subquery. Because of its INNER JOIN, only rows whose keluarga_code
    /// exists in ms_keluarga_relasi appear, at most seven per person.
    /// </summary>
    public class KeluargaHistItem
    {
        public string keluarga_code { get; set; }
        public string keluarga_desc_japan { get; set; }
        public string nama { get; set; }
        /// <summary>
        /// usia is a non-nullable int, so a NULL usia in the database makes JsonConvert throw for
        /// the whole CvRiwayat.
        /// </summary>
        public int usia { get; set; }
        public string pekerjaan_jpn { get; set; }
        public string jenis_kerja_jpn { get; set; }
    }
}
