/*
 * Exercises the trainee side of the service layer: master lists for training centres and
 * companies, student biodata, pretest scores, company orders and their student items, history
 * sections, CV building, the student report and trainee monitoring. Each test makes its own
 * student, company or order through the helpers, using unique codes, and finds the new row again
 * by reading a list back. It then checks the empty string that a save returns on success and the
 * refusal messages for duplicates. Several checks depend on lookup ids mapping to fixed
 * descriptions, such as education id 3 reading back as SMA.
 */
using System;
using System.Data;
using System.Linq;
using ERPService.Entity;
using ERPService.Service;
using Xunit;
using static ERPService.Tests.TestData;

namespace ERPService.Tests
{
    public class TraineeTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets fresh service
        /// objects.
        /// </summary>
        private readonly EmpSetupDataService setup = new EmpSetupDataService();
        private readonly EmpHistoryService hst = new EmpHistoryService();
        private readonly EmpCreateCvService cv = new EmpCreateCvService();

        /// <summary>
        /// Saves a student with the address, summary and physical sections filled in; the save
        /// writes the new id back into e.EmpId, which every caller uses. LastPddkId 3,
        /// StatusNikahId 1 and AgamaId 1 are the ids the tests expect to read back as SMA, Belum
        /// Menikah and Islam.
        /// </summary>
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
            e.Fisik = new EmpFisik { TinggiBadan = 170, BeratBadan = 60, MataKanan = 1.0m, MataKiri = 0.8m, UkPgg = 80, UkSepatu = 23.5m, GolDarah = "O", PernahKriminal = "N", TanganDominanCode = "KA", KelemahanWarna = "N" };
            Assert.Equal("", setup.EmployeeDataDasarSaveUpdate(e));
            Assert.True(e.EmpId > 0);
            return e;
        }

        private int NewCompany()
        {
            // The company is found again by this unique name, because the save returns only a
            // message.
            string name = TestData.Code("CO");
            Assert.Equal("", setup.CompanyDataAddOrUpdate(new MsCompany { NamaCompany = name, Alamat = "Osaka" }));
            return (int)Row(setup.CompanyDataList(), "nama_company", name)["company_id"];
        }

        private long NewOrder(string note)
        {
            // Orders have no unique name, so a unique note is stored as the comment and the order
            // is found again by filtering on om.comments. Rows[0] assumes the note matches exactly
            // one order.
            Assert.Equal("", setup.OrderCompanyAddUpdate(new OrderCompany { companyId = NewCompany(), Catatan = note, JmlSiswa = 3 }));
            return (long)setup.OrderCompanyList(" AND om.comments = '" + note + "'").Rows[0]["order_id"];
        }

        [Fact]
        public void ManageLpk()
        {
            string name = TestData.Code("LPK");
            Assert.Equal("", setup.LPKDataAddOrUpdate(new MsLPK { NamaLpk = name, Alamat = "Bekasi" }));
            DataRow r = Row(setup.LKPDataList(), "nama_lpk", name);
            // This list returns lpk_id as a string, so it is parsed; Row can still find it by the
            // int later because it compares string forms.
            int id = int.Parse((string)r["lpk_id"]);
            Assert.Equal("Bekasi", r["alamat"]);

            // Passing an existing LpkId makes the save update that row instead of adding one.
            Assert.Equal("", setup.LPKDataAddOrUpdate(new MsLPK { LpkId = id, NamaLpk = name, Alamat = "Bogor" }));
            Assert.Equal("Bogor", Row(setup.LKPDataList(), "lpk_id", id)["alamat"]);
            // A name of only a space is refused with a non-empty message.
            Assert.NotEqual("", setup.LPKDataAddOrUpdate(new MsLPK { NamaLpk = " " }));

            Assert.Equal("", setup.LPKDataDelete(id));
            // A null from Row shows the deleted centre no longer appears in the list.
            Assert.Null(Row(setup.LKPDataList(), "lpk_id", id));
        }

        [Fact]
        public void ManageCompanies()
        {
            int id = NewCompany();
            string name = TestData.Code("CO");
            // Saving with the same CompanyId updates both the name and the address of that row.
            Assert.Equal("", setup.CompanyDataAddOrUpdate(new MsCompany { CompanyId = id, NamaCompany = name, Alamat = "Kobe" }));
            Assert.Equal("Kobe", Row(setup.CompanyDataList(), "company_id", id)["alamat"]);
            Assert.Equal(name, Row(setup.CompanyDataList(), "company_id", id)["nama_company"]);

            Assert.Equal("", setup.CompanyDataDelete(id));
            Assert.Null(Row(setup.CompanyDataList(), "company_id", id));
        }

        [Fact]
        public void StudentBiodata()
        {
            var e = NewStudent();
            // The biodata list joins lookup descriptions, so agama id 1 and education id 3 come
            // back as Islam and SMA.
            DataRow r = Row(setup.BiodataSiswaList(), "emp_id", e.EmpId);
            Assert.Equal((e.NamaLengkap, "Bandung", "Islam", "SMA"),
                ((string)r["emp_name"], (string)r["city"], (string)r["agama_desc_indo"], (string)r["pddk_desc_indo"]));

            var d = setup.GetEmployeeDataById(e.EmpId);
            Assert.Equal((e.NamaLengkap, "ブディ", "Bandung", "Jl. Dago 1", "Belum Menikah"),
                (d.NamaLengkap, d.NamaLengkapJPN, d.Address.City, d.Address.AddressLine, d.StatusNikahDesc));
            Assert.Equal((170m, 0.8m, "KA", "Las", "Aktif", "Y", 4),
                (d.Fisik.TinggiBadan, d.Fisik.MataKiri, d.Fisik.TanganDominanCode, d.Summary.Skill, d.Summary.StatusEmpDesc, d.Summary.IsPengalamanKerja, d.Summary.CountKeluarga));
            // A photo value is expected on read even though NewStudent set none.
            Assert.NotNull(d.Fisik.Foto);
            // The body sizes read are those stored, so an edit stores them unchanged.
            Func<decimal> shoe = () => Convert.ToDecimal(cv.DatabaseSiswaList(TestData.Today, TestData.Today, " AND emp.emp_id = " + e.EmpId).Rows[0]["us"]);
            Assert.Equal(d.Fisik.UkSepatu, shoe());

            d.NamaLengkap += "X";
            d.Address.NoHp = "0899";
            // The read-back object carries EmpId, so this save is an update rather than a second
            // student.
            Assert.Equal("", setup.EmployeeDataDasarSaveUpdate(d));
            Assert.Equal(d.Fisik.UkSepatu, shoe());
            var d2 = setup.GetEmployeeDataById(e.EmpId);
            // Only the name and phone were changed; the city and birth timestamp must survive the
            // round trip unchanged.
            Assert.Equal((d.NamaLengkap, "0899", "Bandung", d.TglLahirTs), (d2.NamaLengkap, d2.Address.NoHp, d2.Address.City, d2.TglLahirTs));

            Assert.Equal("", setup.EmployeeDataDelete(e.EmpId));
            // After deletion, the student is gone from the biodata list.
            Assert.Null(Row(setup.BiodataSiswaList(), "emp_id", e.EmpId));
        }

        [Fact]
        public void PretestScores()
        {
            var e = NewStudent();
            var n = new NilaiSiswa { empId = e.EmpId, testDate = "2024-05-02" };
            n.nilai.Add(new PretestNilai { testTypeCode = "BUNPO", jmlSoal = 10, benar = 8, salah = 2, presentase = 80 });
            n.nilai.Add(new PretestNilai { testTypeCode = "KANJI", jmlSoal = 10, benar = 6, salah = 4, presentase = 60 });
            // Scores of 8 of 10 and 6 of 10 give the average of 70 checked next.
            Assert.Equal("", setup.PretestNilaiSaveUpdate(n));
            Assert.Equal(70m, setup.GetEmployeeDataById(e.EmpId).Summary.AvgPretest);

            n.nilai.RemoveAt(1);
            n.nilai[0].presentase = 100;
            // The resave sends only BUNPO, with presentase now set to 100.
            Assert.Equal("", setup.PretestNilaiSaveUpdate(n));
            // The expected 80 equals BUNPO's 8 correct of 10 rather than the presentase of 100,
            // and KANJI's 60 no longer counts toward the average.
            Assert.Equal(80m, setup.GetEmployeeDataById(e.EmpId).Summary.AvgPretest);
        }

        [Fact]
        public void CompanyOrders()
        {
            string note = TestData.Code("OR"), filter = " AND om.comments = '" + note + "'";
            long orderId = NewOrder(note);
            DataRow r = setup.OrderCompanyList(filter).Rows[0];
            int co = (int)r["company_id"];
            // JmlSiswa is stored as emp_needs_count (3), while jml_siswa counts the students in
            // the order, 0 until one is added; the order date is expected to be today.
            Assert.Equal((3, 0L, DateTime.Today.ToString("yyyy-MM-dd")), ((int)r["emp_needs_count"], (long)r["jml_siswa"], (string)r["order_date_str"]));

            // Passing orderId updates the order; needs go from 3 to 5, and the one student added
            // next makes jml_siswa 1.
            Assert.Equal("", setup.OrderCompanyAddUpdate(new OrderCompany { orderId = orderId, companyId = co, Catatan = note, JmlSiswa = 5 }));
            var e = NewStudent();
            var itm = new OrderCompanyItem { orderId = orderId, empId = e.EmpId, empStatusCode = "SELEKSI" };
            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            r = setup.OrderCompanyList(filter).Rows[0];
            Assert.Equal((5, 1L), ((int)r["emp_needs_count"], (long)r["jml_siswa"]));

            // Detail rows join student and lookup data, and include the photo as a byte array.
            DataRow dt = setup.OrderCompanyDetailById(orderId).Rows[0];
            Assert.Equal((e.NamaLengkap, "SMA", "Belum Menikah"), ((string)dt["emp_name"], (string)dt["pddk_desc_indo"], (string)dt["status_nikah_desc"]));
            Assert.IsType<byte[]>(dt["foto"]);

            // The detail row id identifies the single item to delete.
            itm.Id = (long)dt["id"];
            Assert.Equal("", setup.OrderCompanyDetailDelete(itm));
            Assert.Equal(0, setup.OrderCompanyDetailById(orderId).Rows.Count);

            // The item is added back so that deleting the order must also clear its items, which
            // the last check confirms.
            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            Assert.Equal("", setup.OrderCompanyDelete(orderId));
            Assert.Equal(0, setup.OrderCompanyList(filter).Rows.Count);
            Assert.Equal(0, setup.OrderCompanyDetailById(orderId).Rows.Count);
        }

        [Fact]
        public void ReadLookupByName()
        {
            // A lookup table read by name; the test expects its first two rows to be SD and SMP.
            DataTable dt = new EmpKatalogService().execSqlTableOrView("ms_pendidikan");
            Assert.Equal(("SD", "SMP"), ((string)dt.Rows[0]["pddk_desc_indo"], (string)dt.Rows[1]["pddk_desc_indo"]));
            // Views can be read by name as well; v_siswa_list carries an umur column.
            Assert.True(new EmpKatalogService().execSqlTableOrView("v_siswa_list").Columns.Contains("umur"));
        }

        [Fact]
        public void EducationHistory()
        {
            long emp = NewStudent().EmpId;
            var p = new HstPendidikan { EmpId = emp, PendidikanId = 3, BlnMasuk = "07", ThnMasuk = "2015", BlnKeluar = "06", ThnKeluar = "2018", NamaSekolah = "SMA 1", JurusanJPN = "理科" };
            // Education id 3 reads back with its Japanese description, and the entry year comes
            // back as tahun_masuk.
            Assert.Equal("", hst.HstPendidikanAddUpdate(p));
            DataRow r = hst.HstPendidikanList(emp).Rows[0];
            Assert.Equal(("SMA 1", "高等学校", "2015"), ((string)r["nama_sekolah"], (string)r["pddk_desc_japan"], (string)r["tahun_masuk"]));

            // Setting Id from the list turns the next save into an update, so the list still holds
            // exactly one row afterwards.
            p.Id = (long)r["id"];
            p.NamaSekolah = "SMA 2";
            Assert.Equal("", hst.HstPendidikanAddUpdate(p));
            Assert.Equal("SMA 2", Assert.Single(hst.HstPendidikanList(emp).Rows.Cast<DataRow>())["nama_sekolah"]);
            // Deleting by that id empties the student's education list.
            Assert.Equal("", hst.HstPendidikanDelete(p.Id));
            Assert.Equal(0, hst.HstPendidikanList(emp).Rows.Count);
        }

        [Fact]
        public void JapaneseStudyHistory()
        {
            long emp = NewStudent().EmpId;
            var b = new HstBelajarJepang { EmpId = emp, LamaBelajar = "6 bulan", BlnMasuk = "01", ThnMasuk = "2023", BlnKeluar = "06", ThnKeluar = "2023", PeriodeJPN = "2023年1月～6月" };
            // The period text in Japanese is stored and returned as given, in periode_jpn.
            Assert.Equal("", hst.HstBahasaJepangAddUpdate(b));
            DataRow r = hst.HstBahasaJepangList(emp).Rows[0];
            Assert.Equal(("6 bulan", "2023年1月～6月"), ((string)r["lama_belajar"], (string)r["periode_jpn"]));

            // Same update-by-Id pattern as EducationHistory, here changing the study length from 6
            // to 8 months.
            b.Id = (long)r["id"];
            b.LamaBelajar = "8 bulan";
            Assert.Equal("", hst.HstBahasaJepangAddUpdate(b));
            Assert.Equal("8 bulan", Assert.Single(hst.HstBahasaJepangList(emp).Rows.Cast<DataRow>())["lama_belajar"]);
            Assert.Equal("", hst.HstBahasaJepangDelete(b.Id));
            Assert.Equal(0, hst.HstBahasaJepangList(emp).Rows.Count);
        }

        [Fact]
        public void WorkHistory()
        {
            long emp = NewStudent().EmpId;
            var w = new HstPekerjaan { EmpId = emp, GajiJPY = 30000, BlnMasuk = "01", ThnMasuk = "2019", BlnKeluar = "12", ThnKeluar = "2021", NamaPerusahaan = "PT Maju", PosisiKerjaJPN = "溶接工", PeriodeJPN = "2019年～2021年" };
            Assert.Equal("", hst.HstPekerjaanAddUpdate(w));
            DataRow r = hst.HstPekerjaanList(emp).Rows[0];
            // gaji_jpy comes back as an int, and the Japanese position is read from
            // posisi_pekerjaan_jpn.
            Assert.Equal((30000, "PT Maju", "溶接工"), ((int)r["gaji_jpy"], (string)r["nama_perusahaan"], (string)r["posisi_pekerjaan_jpn"]));

            // Same update-by-Id pattern; the salary goes from 30000 to 35000.
            w.Id = (long)r["id"];
            w.GajiJPY = 35000;
            Assert.Equal("", hst.HstPekerjaanAddUpdate(w));
            Assert.Equal(35000, Assert.Single(hst.HstPekerjaanList(emp).Rows.Cast<DataRow>())["gaji_jpy"]);
            Assert.Equal("", hst.HstPekerjaanDelete(w.Id));
            Assert.Equal(0, hst.HstPekerjaanList(emp).Rows.Count);
        }

        [Fact]
        public void Family()
        {
            long emp = NewStudent().EmpId;
            var k = new HstKeluarga { EmpId = emp, KeluargaCode = "AYAH", Nama = "Slamet", Usia = 50, Pekerjaan = "農業", JenisKerja = "自営" };
            Assert.Equal("", hst.HstKeluargaAddUpdate(k));
            DataRow r = hst.HstKeluargaList(emp).Rows[0];
            // KeluargaCode AYAH resolves to both an Indonesian and a Japanese description; age
            // comes back as an int.
            Assert.Equal(("Slamet", "Ayah", "父", 50), ((string)r["nama"], (string)r["keluarga_desc_indo"], (string)r["keluarga_desc_japan"], (int)r["usia"]));

            // Same update-by-Id pattern; age goes from 50 to 51.
            k.Id = (long)r["id"];
            k.Usia = 51;
            Assert.Equal("", hst.HstKeluargaAddUpdate(k));
            Assert.Equal(51, Assert.Single(hst.HstKeluargaList(emp).Rows.Cast<DataRow>())["usia"]);
            Assert.Equal("", hst.HstKeluargaDelete(k.Id));
            Assert.Equal(0, hst.HstKeluargaList(emp).Rows.Count);
        }

        [Fact]
        public void StudentCv()
        {
            long emp = NewStudent().EmpId;
            // These history saves are not asserted here; the CV reads below check what they
            // stored.
            hst.HstPendidikanAddUpdate(new HstPendidikan { EmpId = emp, PendidikanId = 3, NamaSekolah = "SMA 1" });
            hst.HstPendidikanAddUpdate(new HstPendidikan { EmpId = emp, PendidikanId = 2, NamaSekolah = "SMP 1" });
            Assert.Equal("", hst.HstBahasaJepangAddUpdate(new HstBelajarJepang { EmpId = emp, LamaBelajar = "6 bulan", PeriodeJPN = "2023年" }));
            hst.HstPekerjaanAddUpdate(new HstPekerjaan { EmpId = emp, GajiJPY = 30000, NamaPerusahaan = "PT Maju" });
            hst.HstKeluargaAddUpdate(new HstKeluarga { EmpId = emp, KeluargaCode = "IBU", Nama = "Sri", Usia = 48 });

            CvPerson p = cv.GetCvPersonByEmpId(emp);
            // The CV turns stored values into Japanese forms: the birth date 2000-03-15 as
            // 2000年03月15日, Gender L as 男, and lookup id 3 as 高等学校.
            Assert.Equal(("ブディ", "2000年03月15日", "男", "イスラム教", "未婚", "高等学校"),
                (p.namaSiswaJPN, p.tglLahirJPN, p.sexJPN, p.agama_desc_japan, p.statusNikahJPN, p.pddkAkhirJPN));
            // Stored codes are shown as Japanese text: PernahKriminal N as 無, TanganDominanCode KA
            // as 右 and MerokokCode N as 吸わない. Only HobiKategori appears as the hobby.
            Assert.Equal(("6 bulan", "2023年", "無", "右", "吸わない", "読書", 170),
                (p.lamaBelajarJapan, p.periodeBelajarJapan, p.is_kriminal, p.tangan_dominan_jpn, p.merokok_jpn, p.hobiJPN, p.tinggiBadan));
            // Born 2000-03-15, so the age is at least 24 from 2024 on; using >= keeps the check
            // true in later years.
            Assert.True(p.usia >= 24);
            Assert.Equal("X123", p.noPassport);

            CvRiwayat h = cv.GetCvRiwayatByEmpId(emp);
            // The id 2 entry is expected before the id 3 entry, although it was saved second.
            Assert.Equal(new[] { "中学校", "高等学校" }, h.pendidikan.Select(x => x.pddk_desc_japan));
            Assert.Equal(("PT Maju", 30000), (h.pekerjaan[0].nama_perusahaan, h.pekerjaan[0].gaji_jpy));
            Assert.Equal(("Sri", "母", 48), (h.keluarga[0].nama, h.keluarga[0].keluarga_desc_japan, h.keluarga[0].usia));

            long order = NewOrder(TestData.Code("OR"));
            setup.OrderCompanyItemAdd(new OrderCompanyItem { orderId = order, empId = emp, empStatusCode = "SELEKSI" });
            // After the student is added to a new order, that order yields exactly one photo row,
            // for this student.
            Assert.Equal(emp, Assert.Single(cv.GetAllEmpPhotoByOrderId(order).Rows.Cast<DataRow>())["emp_id"]);
        }

        [Fact]
        public void StudentReport()
        {
            var e = NewStudent();
            string filter = " AND emp.emp_id = " + e.EmpId;
            // The report takes a date range besides the filter; a student created today appears in
            // the today-to-today range.
            DataRow r = Assert.Single(cv.DatabaseSiswaList(TestData.Today, TestData.Today, filter).Rows.Cast<DataRow>());
            // IsPengalamanKerja Y is reported as YA, and TinggiBadan as the int column tb.
            Assert.Equal((e.NamaLengkap, "Jl. Dago 1", "SMA", "YA", "Las", 170),
                ((string)r["emp_name"], (string)r["alamat"], (string)r["pddk_terakhir"], (string)r["pengalaman_kerja"], (string)r["skill"], (int)r["tb"]));
            // The same student is absent from a range that is wholly in 2020.
            Assert.Empty(cv.DatabaseSiswaList("2020-01-01", "2020-12-31", filter).Rows);
        }

        [Fact]
        public void TraineeMonitoring()
        {
            long emp = NewStudent().EmpId;
            string filter = " AND trn.emp_id = " + emp;
            // Adding a trainee returns only a message, so the trainee id is read back from the
            // list filtered on trn.emp_id.
            Assert.Equal("", cv.TraineeMonitorAddSiswa(new TraineeMonitor { EmpId = emp, Tahun = 2024 }));
            var t = new TraineeMonitor { EmpId = emp, TraineeId = (long)cv.DaftarTraineeFilter(filter).Rows[0]["id"] };

            // The selection date 2024-05-10 is later expected as the label 05/2024.
            Assert.Equal("", cv.TraineeTglSeleksi_Update(t.TraineeId, "2024-05-10"));
            t.JenisPekerjaan = "溶接"; t.NamaKumiai = "Kumiai A"; t.NamaPerusahaan = "Osaka KK"; t.LamaKontrak = 3; t.Keterangan = "ok";
            // A bulk update of a one-item list sets the job, kumiai, company, contract length and
            // notes.
            Assert.Equal("", cv.TraineeBulkUpdate(new System.Collections.Generic.List<TraineeMonitor> { t }));
            t.TglBerangkatPlan = "2024-10"; t.TglPddkPlan = "2024-08-01"; t.TglPulang = "2027-10-01";
            // A planned departure given as year-month 2024-10 is expected back as 2024-10-01.
            Assert.Equal("", cv.TraineeUpdateTglBerangkat(t));
            string lpk = TestData.Code("LPK");
            setup.LPKDataAddOrUpdate(new MsLPK { NamaLpk = lpk });
            // The centre id is found by its unique name and parsed from the string column, as in
            // ManageLpk.
            t.AsalLPK = int.Parse((string)Row(setup.LKPDataList(), "nama_lpk", lpk)["lpk_id"]);
            Assert.Equal("", cv.TraineeUpdateAsalLPK(t));

            DataRow r = cv.DaftarTraineeFilter(filter).Rows[0];
            Assert.Equal(("05/2024", "Kumiai A", "Osaka KK", 3, lpk), ((string)r["tgl_seleksi_label"], (string)r["nama_kumiai"], (string)r["perusahaan_penerima"], (int)r["lama_kontrak_kerja"], (string)r["nama_lpk"]));
            Assert.Equal(("2024-10-01", "2024-08-01", "2027-10-01"), ((string)r["rencana_berangkat_value"], (string)r["tgl_pddk_value"], (string)r["tgl_pulang_value"]));

            // Deleting the trainee leaves no row for this student in the filtered list.
            Assert.Equal("", cv.TraineeMonitorDelete(t));
            Assert.Equal(0, cv.DaftarTraineeFilter(filter).Rows.Count);
        }

        [Fact]
        public void TraineeTwiceRefused()
        {
            long emp = NewStudent().EmpId;
            Assert.Equal("", cv.TraineeMonitorAddSiswa(new TraineeMonitor { EmpId = emp, Tahun = 2024 }));
            // A second add for the same student is refused even with a different Tahun, and only
            // one trainee row remains.
            Assert.Equal("Siswa sudah terdaftar sebagai trainee !", cv.TraineeMonitorAddSiswa(new TraineeMonitor { EmpId = emp, Tahun = 2025 }));
            Assert.Equal(1, cv.DaftarTraineeFilter(" AND trn.emp_id = " + emp).Rows.Count);
        }

        [Fact]
        public void StudentTwiceInOrderRefused()
        {
            long orderId = NewOrder(TestData.Code("OR"));
            var itm = new OrderCompanyItem { orderId = orderId, empId = NewStudent().EmpId, empStatusCode = "SELEKSI" };
            Assert.Equal("", setup.OrderCompanyItemAdd(itm));
            // Adding the same student to the same order again is refused, and the order keeps one
            // detail row.
            Assert.Equal("Siswa sudah ada di order ini !", setup.OrderCompanyItemAdd(itm));
            Assert.Equal(1, setup.OrderCompanyDetailById(orderId).Rows.Count);
        }

        [Fact]
        public void BadNameRefused()
        {
            // A name that carries a semicolon and a second statement must be rejected with
            // ArgumentException rather than read.
            Assert.Throws<ArgumentException>(() => new EmpKatalogService().execSqlTableOrView("ms_agama; DROP TABLE ms_agama"));
        }
    }
}
