using System;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using Xunit;

namespace ERPService.Tests
{
    public class TraineeTests
    {
        private readonly EmpSetupDataService setup = new EmpSetupDataService();

        private static DataRow Find(DataTable dt, string col, object val)
        {
            return dt.Rows.Cast<DataRow>().FirstOrDefault(r => r[col].ToString() == val.ToString());
        }

        private EmpPerson NewStudent()
        {
            var e = new EmpPerson
            {
                NamaLengkap = TestData.Code("SW"), NamaLengkapJPN = "ブディ", Gender = "L", TglLahir = "2000-03-15",
                BirthPlace = "Bandung", BirthPlaceJPN = "バンドン", StatusNikahId = 1, AgamaId = 1,
                HobiKategori = "読書", HobiJenis = "サッカー"
            };
            e.Address = new EmpAddress { City = "Bandung", AddressLine = "Jl. Dago 1", NoHp = "0812", Email = "s@lpk.id" };
            e.Summary = new EmpSummary { LastPddkId = 3, IsKeluarNegeri = "N", StatusEmpCode = "AKTIF", IsPengalamanKerja = "Y", CountKeluarga = 4, MerokokCode = "N", Skill = "Las", NoPassport = "X123" };
            e.Fisik = new EmpFisik { TinggiBadan = 170, BeratBadan = 60, MataKanan = 1.0m, MataKiri = 0.8m, UkPgg = 80, UkSepatu = 42, GolDarah = "O", PernahKriminal = "N", TanganDominanCode = "KA", KelemahanWarna = "N" };
            Assert.Equal("", setup.EmployeeDataDasarSaveUpdate(e));
            Assert.True(e.EmpId > 0);
            return e;
        }

        private int NewCompany()
        {
            string name = TestData.Code("CO");
            Assert.Equal("", setup.CompanyDataAddOrUpdate(new MsCompany { NamaCompany = name, Alamat = "Osaka" }));
            return (int)Find(setup.CompanyDataList(), "nama_company", name)["company_id"];
        }

        private long NewOrder(string note)
        {
            Assert.Equal("", setup.OrderCompanyAddUpdate(new OrderCompany { companyId = NewCompany(), Catatan = note, JmlSiswa = 3 }));
            return (long)setup.OrderCompanyList(" AND om.comments = '" + note + "'").Rows[0]["order_id"];
        }

        [Fact]
        public void T1_ManageLpk()
        {
            string name = TestData.Code("LPK");
            Assert.Equal("", setup.LPKDataAddOrUpdate(new MsLPK { NamaLpk = name, Alamat = "Bekasi" }));
            DataRow r = Find(setup.LKPDataList(), "nama_lpk", name);
            int id = int.Parse((string)r["lpk_id"]);
            Assert.Equal("Bekasi", r["alamat"]);

            Assert.Equal("", setup.LPKDataAddOrUpdate(new MsLPK { LpkId = id, NamaLpk = name, Alamat = "Bogor" }));
            Assert.Equal("Bogor", Find(setup.LKPDataList(), "lpk_id", id)["alamat"]);
            Assert.NotEqual("", setup.LPKDataAddOrUpdate(new MsLPK { NamaLpk = " " }));

            Assert.Equal("", setup.LPKDataDelete(id));
            Assert.Null(Find(setup.LKPDataList(), "lpk_id", id));
        }

        [Fact]
        public void T2_ManageCompanies()
        {
            int id = NewCompany();
            string name = TestData.Code("CO");
            Assert.Equal("", setup.CompanyDataAddOrUpdate(new MsCompany { CompanyId = id, NamaCompany = name, Alamat = "Kobe" }));
            Assert.Equal("Kobe", Find(setup.CompanyDataList(), "company_id", id)["alamat"]);
            Assert.Equal(name, Find(setup.CompanyDataList(), "company_id", id)["nama_company"]);

            Assert.Equal("", setup.CompanyDataDelete(id));
            Assert.Null(Find(setup.CompanyDataList(), "company_id", id));
        }

        [Fact]
        public void T3_StudentBiodata()
        {
            var e = NewStudent();
            DataRow r = Find(setup.BiodataSiswaList(), "emp_id", e.EmpId);
            Assert.Equal((e.NamaLengkap, "Bandung", "Islam", "SMA"),
                ((string)r["emp_name"], (string)r["city"], (string)r["agama_desc_indo"], (string)r["pddk_desc_indo"]));

            var d = setup.GetEmployeeDataById(e.EmpId);
            Assert.Equal((e.NamaLengkap, "ブディ", "Bandung", "Jl. Dago 1", "Belum Menikah"),
                (d.NamaLengkap, d.NamaLengkapJPN, d.Address.City, d.Address.AddressLine, d.StatusNikahDesc));
            Assert.Equal((170m, 0.8m, "KA", "Las", "Aktif", "Y", 4),
                (d.Fisik.TinggiBadan, d.Fisik.MataKiri, d.Fisik.TanganDominanCode, d.Summary.Skill, d.Summary.StatusEmpDesc, d.Summary.IsPengalamanKerja, d.Summary.CountKeluarga));
            Assert.NotNull(d.Fisik.Foto);

            d.NamaLengkap += "X";
            d.Address.NoHp = "0899";
            Assert.Equal("", setup.EmployeeDataDasarSaveUpdate(d));
            var d2 = setup.GetEmployeeDataById(e.EmpId);
            Assert.Equal((d.NamaLengkap, "0899", "Bandung", d.TglLahirTs), (d2.NamaLengkap, d2.Address.NoHp, d2.Address.City, d2.TglLahirTs));

            Assert.Equal("", setup.EmployeeDataDelete(e.EmpId));
            Assert.Null(Find(setup.BiodataSiswaList(), "emp_id", e.EmpId));
        }

        [Fact]
        public void T4_PretestScores()
        {
            var e = NewStudent();
            var n = new NilaiSiswa { empId = e.EmpId, testDate = "2024-05-02" };
            n.nilai.Add(new PretestNilai { testTypeCode = "BUNPO", jmlSoal = 10, benar = 8, salah = 2, presentase = 80 });
            n.nilai.Add(new PretestNilai { testTypeCode = "KANJI", jmlSoal = 10, benar = 6, salah = 4, presentase = 60 });
            Assert.Equal("", setup.PretestNilaiSaveUpdate(n));
            Assert.Equal(70m, setup.GetEmployeeDataById(e.EmpId).Summary.AvgPretest);

            n.nilai.RemoveAt(1);
            n.nilai[0].presentase = 100;
            Assert.Equal("", setup.PretestNilaiSaveUpdate(n));
            Assert.Equal(80m, setup.GetEmployeeDataById(e.EmpId).Summary.AvgPretest);
        }

        [Fact]
        public void T9_CompanyOrders()
        {
            string note = TestData.Code("OR"), filter = " AND om.comments = '" + note + "'";
            long orderId = NewOrder(note);
            DataRow r = setup.OrderCompanyList(filter).Rows[0];
            int co = (int)r["company_id"];
            Assert.Equal((3, 0L, DateTime.Today.ToString("yyyy-MM-dd")), ((int)r["emp_needs_count"], (long)r["jml_siswa"], (string)r["order_date_str"]));

            Assert.Equal("", setup.OrderCompanyAddUpdate(new OrderCompany { orderId = orderId, companyId = co, Catatan = note, JmlSiswa = 5 }));
            var e = NewStudent();
            var itm = new OrderCompanyItem { orderId = orderId, empId = e.EmpId, empStatusCode = "SELEKSI" };
            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            r = setup.OrderCompanyList(filter).Rows[0];
            Assert.Equal((5, 1L), ((int)r["emp_needs_count"], (long)r["jml_siswa"]));

            DataRow dt = setup.OrderCompanyDetailById(orderId).Rows[0];
            Assert.Equal((e.NamaLengkap, "SMA", "Belum Menikah"), ((string)dt["emp_name"], (string)dt["pddk_desc_indo"], (string)dt["status_nikah_desc"]));
            Assert.IsType<byte[]>(dt["foto"]);

            itm.Id = (long)dt["id"];
            Assert.Equal("", setup.OrderCompanyDetailDelete(itm));
            Assert.Equal(0, setup.OrderCompanyDetailById(orderId).Rows.Count);

            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            Assert.Equal("", setup.OrderCompanyDelete(orderId));
            Assert.Equal(0, setup.OrderCompanyList(filter).Rows.Count);
            Assert.Equal(0, setup.OrderCompanyDetailById(orderId).Rows.Count);
        }

        [Fact]
        public void T13_ReadLookupByName()
        {
            DataTable dt = new EmpKatalogService().execSqlTableOrView("ms_pendidikan");
            Assert.Equal(("SD", "SMP"), ((string)dt.Rows[0]["pddk_desc_indo"], (string)dt.Rows[1]["pddk_desc_indo"]));
            Assert.True(new EmpKatalogService().execSqlTableOrView("v_siswa_list").Columns.Contains("umur"));
        }

        [Fact]
        public void T9_StudentTwiceInOrderRefused()
        {
            long orderId = NewOrder(TestData.Code("OR"));
            var itm = new OrderCompanyItem { orderId = orderId, empId = NewStudent().EmpId, empStatusCode = "SELEKSI" };
            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            Assert.Equal("Siswa sudah ada di order ini !", setup.OrderCompanyItemAdd(itm));
            Assert.Equal(1, setup.OrderCompanyDetailById(orderId).Rows.Count);
        }

        [Fact]
        public void T13_BadNameRefused()
        {
            Assert.Throws<ArgumentException>(() => new EmpKatalogService().execSqlTableOrView("ms_agama; DROP TABLE ms_agama"));
        }
    }
}
