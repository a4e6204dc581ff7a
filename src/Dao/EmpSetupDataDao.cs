/*
 * Reads and writes the LPK and company masters, employee records, pretest scores and company
 * orders in PostgreSQL through the ClsPgConn assigned to db. Lists come back as DataTables from
 * inline SELECT text. Most writes call stored procedures by name with an object array whose order
 * must match the procedure's parameters, and a few writes are inline UPDATEs with @n placeholders.
 * Saving an employee is a chain: the person procedure returns the id, the id is stored back on the
 * entity, and it then keys the address, summary, skill and physical-data writes.
 */
using System;
using PgConn;
using System.Data;
using ERPService.Entity;
using ControlLibs.Utils;
namespace ERPService.Dao
{
    public class EmpSetupDataDao
    {
        /// <summary>
        /// Scratch slot for query text. Every method that runs inline SQL assigns it before
        /// executing, so no text carries over from one call to the next, but all calls on one
        /// instance share this field.
        /// </summary>
        string SQL;
        /// <summary>
        /// Connection wrapper supplied by the caller. It must be set before any method runs,
        /// because every method calls through it and an unset property fails with a
        /// NullReferenceException.
        /// </summary>
        public ClsPgConn db { get; set; }
       
        #region "Setup Data LPK"
        /// <summary>
        /// Returns the active LPK rows (cancel_date is null), ordered by name. lpk_id is cast to
        /// text in SQL, so callers receive it as a string column rather than a number.
        /// </summary>
        public DataTable LKPDataList()
        {
            try
            {
                SQL = @"
                                SELECT
	                                 a.lpk_id::text AS lpk_id
                                    ,a.nama_lpk
                                    ,a.alamat
                                FROM ms_lpk a
                                WHERE a.cancel_date IS NULL
                                ORDER BY a.nama_lpk
                            ";
                return db.execSQL(SQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes id, name and address to the add/update procedure in that position order, and
        /// returns whatever scalar the procedure yields as text. This method gives the returned
        /// value no meaning of its own.
        /// </summary>
        public string LPKDataAddOrUpdate(MsLPK lpk)
        {
            try
            {
                return db.execScalar("sp_ms_lpk_addupdate", 
                    new object[] { 
                        lpk.LpkId,
                        lpk.NamaLpk,
                        lpk.Alamat
                    }).ToString();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removal is left entirely to the delete procedure, keyed by the integer id. Its scalar
        /// result is returned as text.
        /// </summary>
        public string LPKDataDelete(int lpkId)
        {
            try
            {
                return db.execScalar("sp_ms_lpk_delete", new object[] { lpkId }).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region "Setup Data Perusahaan"
        /// <summary>
        /// Same shape as the LPK list, but company_id is not cast, so its column type follows the
        /// table. The query text is built outside the try, which wraps only the execution.
        /// </summary>
        public DataTable CompanyDataList()
        {
            SQL = @"
                        SELECT 
                             a.company_id
                            ,a.nama_company
                            ,a.alamat 
                        FROM ms_company a
                        WHERE a.cancel_date IS NULL
                        ORDER BY a.nama_company
                        ";
            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Arguments go in position order as id, name and address, mirroring the LPK save. The
        /// procedure's scalar comes back as text.
        /// </summary>
        public string CompanyDataAddOrUpdate(MsCompany comp)
        {
            try
            {
                return db.execScalar("sp_ms_company_addupdate",
                    new object[] { 
                        comp.CompanyId,
                        comp.NamaCompany,
                        comp.Alamat
                    }).ToString();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string CompanyDataDelete(int compId)
        {
            try
            {
                return db.execScalar("sp_ms_company_delete", new object[] { compId }).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region "Employee Data"
        public DataTable BiodataSiswaList()
        {
            try
            {
                SQL = @"
                            SELECT 
	                              emp.emp_id
                                 ,emp.emp_name
                                 ,emp.sex
                                 ,emp.dob
                                 ,date_part('year', age(emp.dob)) || ' Thn ' ||
                                  date_part('month', age(emp.dob)) || ' Bln' as umur
                                 ,date_part('year', age(emp.dob)) as umur_tahun
                                 ,emp.birth_place
                                 ,emp.agama_id
                                 ,agm.agama_desc_indo
                                 ,addr.city
                                 ,addr.address_line
	                             ,smr.status_code
                                 ,stt.status_desc
                                 ,smr.asal_lpk_id    
                                 ,lpk.nama_lpk
                                 ,smr.pddk_id
                                 ,pdk.pddk_desc_indo
                                 ,smr.is_pengalaman_kerja
                            FROM emp_person emp
                            INNER JOIN emp_address addr ON emp.emp_id = addr.emp_id
                            INNER JOIN ms_agama agm ON emp.agama_id = agm.agama_id
                            INNER JOIN emp_summary smr ON emp.emp_id = smr.emp_id
                            LEFT JOIN ms_lpk lpk ON smr.asal_lpk_id = lpk.lpk_id
                            LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
                            LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
                            LIMIT 100
                        ";

                // Reads from the v_siswa_list view and excludes rows with cancel_date set. LIMIT
                // 100 returns at most 100 rows, and with no ORDER BY the choice and order of those
                // rows are left to PostgreSQL.
                SQL = "SELECT * FROM v_siswa_list WHERE cancel_date IS NULL LIMIT 100";
                return db.execSQL(SQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Always returns an EmpPerson. When no row matches, the object is returned exactly as its
        /// constructor built it, so a missing id is signalled neither by null nor by an exception.
        /// </summary>
        public EmpPerson GetEmployeeDataById(long empId)
        {
            EmpPerson emp = new EmpPerson();
            try
            {
                // The INNER JOINs require an address, ms_agama, summary and ms_status_nikah row,
                // and if any is missing the query returns nothing. dob_ts is the birth date in
                // epoch seconds: for example, 1970-01-02 gives 86400. COALESCE turns absent counts
                // into 0 and absent flags into empty strings.
                SQL = @"
                                SELECT 
                                      emp.emp_id
                                     ,emp.emp_name
                                     ,emp.emp_name_jpn
                                     ,emp.sex
                                     ,emp.dob
                                     ,date_part('epoch',emp.dob) AS dob_ts
     
                                     ,emp.birth_place
                                     ,emp.birth_place_jpn
                                     ,emp.status_nikah_id
                                     ,nk.status_desc_indo AS status_nikah_desc
                                     ,nk.status_desc_japan AS status_nikah_desc_jpn
     
                                     ,emp.agama_id
                                     ,agm.agama_desc_indo
                                        
                                    -- adderess     
                                     ,addr.address_line
                                     ,addr.city
                                     ,addr.no_hp

	                                --summary     
                                     ,smr.asal_lpk_id    
                                     ,lpk.nama_lpk
                                     ,smr.pddk_id
                                     ,pdk.pddk_desc_indo
                                     ,COALESCE(smr.count_keluarga, 0) AS count_keluarga
                                     ,COALESCE(smr.count_luar_negeri, 0) AS count_luar_negeri
                                     ,emp.hobi_jenis
                                     ,emp.hobi_kategori
                                     ,smr.status_code AS status_siswa_code
                                     ,stt.status_desc AS status_siswa_desc
                                     ,COALESCE(smr.is_pengalaman_kerja,'') AS is_pengalaman_kerja
                                     ,COALESCE(smr.is_pergi_luar_negeri, '') AS is_pergi_luar_negeri
                                     ,smr.no_passport
                                     ,smr.avg_pretest
                                     ,COALESCE(smr.skill,'') AS skill
	                                 ,COALESCE(smr.merokok_code, '') AS merokok_code
                                     ,COALESCE(rkk.merokok_desc_indo, '') AS merokok_desc

                                     -- fisik
                                     ,fsk.berat_badan
                                     ,fsk.gol_darah
                                     ,COALESCE(fsk.is_kriminal, '') AS is_kriminal
                                     ,COALESCE(fsk.is_lemah_warna, '') AS is_lemah_warna
                                     ,fsk.mata_kanan
                                     ,fsk.mata_kiri
                                     ,fsk.tangan_code
                                     ,fsk.tinggi_badan
                                     ,fsk.uk_pgg
                                     ,fsk.uk_sepatu
                                     ,CASE 
                                        WHEN fsk.foto IS NOT NULL THEN fsk.foto
                                        ELSE (SELECT foto FROM gambar WHERE gambar_id='NONAME')
                                      END AS foto    
     
                                FROM emp_person emp
                                INNER JOIN emp_address addr ON emp.emp_id = addr.emp_id
                                INNER JOIN ms_agama agm ON emp.agama_id = agm.agama_id
                                INNER JOIN emp_summary smr ON emp.emp_id = smr.emp_id
                                INNER JOIN ms_status_nikah nk ON emp.status_nikah_id = nk.status_id
                                LEFT JOIN emp_fisik fsk ON emp.emp_id = fsk.emp_id
                                LEFT JOIN ms_lpk lpk ON smr.asal_lpk_id = lpk.lpk_id
                                LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
                                LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
                                LEFT JOIN ms_merokok rkk ON smr.merokok_code = rkk.merokok_code
                                WHERE emp.emp_id = @1

                ";
                // @1 is bound from the single array element, empId.
                DataTable tbl = db.execSQL(SQL, new object[] { empId });
                if(tbl.Rows.Count > 0)
                {
                    // Only the first row is read, and any extra rows produced by the joins are
                    // ignored.
                    emp.EmpId = tbl.Rows[0]["emp_id"].GetFieldForLong();
                    emp.Address.AddressLine = tbl.Rows[0]["address_line"].ToString();
                    emp.Address.City = tbl.Rows[0]["city"].ToString();
                    emp.Address.NoHp = tbl.Rows[0]["no_hp"].ToString();
                    emp.AgamaId = tbl.Rows[0]["agama_id"].GetFieldForInt();
                    emp.AgamaDesc = tbl.Rows[0]["agama_desc_indo"].ToString();
                    // TglLahir receives the dob column as text, while TglLahirTs receives the
                    // epoch-second form computed in the query.
                    emp.TglLahir = tbl.Rows[0]["dob"].ToString();
                    emp.TglLahirTs = tbl.Rows[0]["dob_ts"].GetFieldForLong();
                    emp.BirthPlace = tbl.Rows[0]["birth_place"].ToString();
                    emp.BirthPlaceJPN = tbl.Rows[0]["birth_place_jpn"].ToString();
                    emp.Fisik.BeratBadan = tbl.Rows[0]["berat_badan"].GetFieldForInt();
                    emp.Fisik.GolDarah = tbl.Rows[0]["gol_darah"].ToString();
                    emp.Fisik.MataKanan = tbl.Rows[0]["mata_kanan"].GetFieldForNum();
                    emp.Fisik.MataKiri = tbl.Rows[0]["mata_kiri"].GetFieldForNum();
                    emp.Fisik.KelemahanWarna = tbl.Rows[0]["is_lemah_warna"].ToString();
                    emp.Fisik.PernahKriminal = tbl.Rows[0]["is_kriminal"].ToString();
                    emp.Fisik.TanganDominanCode = tbl.Rows[0]["tangan_code"].ToString();
                    emp.Fisik.TinggiBadan = tbl.Rows[0]["tinggi_badan"].GetFieldForInt();
                    emp.Fisik.UkPgg = tbl.Rows[0]["uk_pgg"].GetFieldForInt();
                    emp.Fisik.UkSepatu = tbl.Rows[0]["uk_sepatu"].GetFieldForInt();
                    // foto can still be null when the employee has no emp_fisik photo and the
                    // fallback gambar row is absent. The guard then leaves Fisik.Foto untouched,
                    // and the cast expects the value to arrive as a byte array.
                    if (tbl.Rows[0]["foto"] != DBNull.Value)
                    {
                        emp.Fisik.Foto = (Byte[])tbl.Rows[0]["foto"];
                    }
                    emp.Gender = tbl.Rows[0]["sex"].ToString();
                    emp.HobiJenis = tbl.Rows[0]["hobi_jenis"].ToString();
                    emp.HobiKategori = tbl.Rows[0]["hobi_kategori"].ToString();
                    emp.NamaLengkap = tbl.Rows[0]["emp_name"].ToString();
                    emp.NamaLengkapJPN = tbl.Rows[0]["emp_name_jpn"].ToString();
                    emp.StatusNikahId = tbl.Rows[0]["status_nikah_id"].GetFieldForInt();
                    emp.StatusNikahDesc = tbl.Rows[0]["status_nikah_desc"].ToString();
                    emp.StatusNikahDescJPN = tbl.Rows[0]["status_nikah_desc_jpn"].ToString();
                    emp.Summary.AsalLpkId = tbl.Rows[0]["asal_lpk_id"].GetFieldForInt();
                    emp.Summary.AsalLpkDesc = tbl.Rows[0]["nama_lpk"].ToString();
                    emp.Summary.AvgPretest = tbl.Rows[0]["avg_pretest"].GetFieldForNum();
                    emp.Summary.CountLuarNegeri = tbl.Rows[0]["count_luar_negeri"].GetFieldForInt();
                    emp.Summary.CountKeluarga = tbl.Rows[0]["count_keluarga"].GetFieldForInt();
                    emp.Summary.IsKeluarNegeri = tbl.Rows[0]["is_pergi_luar_negeri"].ToString();
                    emp.Summary.IsPengalamanKerja = tbl.Rows[0]["is_pengalaman_kerja"].ToString();
                    emp.Summary.LastPddkId = tbl.Rows[0]["pddk_id"].GetFieldForInt();
                    emp.Summary.LastPddkDesc = tbl.Rows[0]["pddk_desc_indo"].ToString();
                    emp.Summary.NoPassport = tbl.Rows[0]["no_passport"].ToString();
                    emp.Summary.StatusEmpCode = tbl.Rows[0]["status_siswa_code"].ToString();
                    emp.Summary.StatusEmpDesc = tbl.Rows[0]["status_siswa_desc"].ToString();
                    emp.Summary.Skill = tbl.Rows[0]["skill"].ToString();
                    emp.Summary.MerokokCode = tbl.Rows[0]["merokok_code"].ToString();
                    emp.Summary.MerokokDesc = tbl.Rows[0]["merokok_desc"].ToString();
                }
                return emp;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes in a fixed order: person, address, summary, skill, then physical data. Each step
        /// is a separate call through db, so an exception stops the chain at that step and
        /// propagates. On success the method returns an empty string.
        /// </summary>
        public string EmployeeDataDasarSaveUpdate(EmpPerson emp)
        {
            
            string result;
            try
            {
                // The returned id is written back onto emp before anything else, because every
                // later write keys on emp.EmpId. The (long) unboxing cast requires the scalar to
                // arrive as a boxed long, and a boxed int or a null would throw.
                emp.EmpId = (long)(db.execScalar("sp_emp_person_addupdate", 
                    new object[] { 
                        emp.EmpId,
                        emp.NamaLengkap,
                        emp.NamaLengkapJPN,
                        emp.Gender,
                        emp.TglLahir,
                        emp.BirthPlace,
                        emp.BirthPlaceJPN,
                        emp.StatusNikahId,
                        emp.AgamaId,
                        emp.HobiKategori,
                        emp.HobiJenis
                    }));

                // The address fields, including Email, follow the id in position order. This
                // step's result is not inspected.
                db.execUpdate("sp_emp_address_saveupdate",
                    new object[] { 
                        emp.EmpId,
                        emp.Address.City,
                        emp.Address.AddressLine,
                        emp.Address.NoHp,
                        emp.Address.Email
                    });

                // Twelve arguments are passed in the procedure's parameter order. Adding or
                // reordering a summary field means changing this array and the procedure signature
                // together.
                db.execUpdate("sp_emp_summary_saveupdate_rev1",
                    new object[] { 
                        emp.EmpId,
                        emp.Summary.AsalLpkId,
                        emp.Summary.LastPddkId,
                        emp.Summary.LastBhsJepangId,
                        emp.Summary.IsKeluarNegeri,
                        emp.Summary.CountLuarNegeri,
                        emp.Summary.NoPassport,
                        emp.Summary.StatusEmpCode,
                        emp.Summary.AvgPretest,
                        emp.Summary.IsPengalamanKerja,
                        emp.Summary.CountKeluarga,
                        emp.Summary.MerokokCode
                    });
                // An UPDATE changes only existing rows, so it must run after the summary step. If
                // no emp_summary row exists for the id, no row changes. @1 takes the skill and @2
                // the id, matching the array order.
                SQL = @"
                                UPDATE emp_summary SET
                                    skill = @1
                                WHERE emp_id = @2
                            ";

                //update skill to postgres, alternative to work around postgres function bug
                db.execUpdateSQL(SQL, new object[] { emp.Summary.Skill, emp.EmpId });

                // Ten physical-data values follow the id. The scalar result is discarded, so only
                // an exception signals a failure at this step.
                db.execScalar("sp_emp_fisik_addupdate_rev1", 
                    new object [] 
                    { 
                        emp.EmpId,
                        emp.Fisik.MataKanan,
                        emp.Fisik.MataKiri,
                        emp.Fisik.TinggiBadan,
                        emp.Fisik.BeratBadan,
                        emp.Fisik.UkPgg,
                        emp.Fisik.UkSepatu,
                        emp.Fisik.GolDarah,
                        emp.Fisik.PernahKriminal,
                        emp.Fisik.TanganDominanCode,
                        emp.Fisik.KelemahanWarna
                    }
                    );

                result = string.Empty;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Soft delete: the emp_person row stays, and only cancel_date is stamped with the
        /// database's NOW(). Calling it again overwrites the stamp with the later time. An unknown
        /// id updates nothing and still returns an empty string.
        /// </summary>
        public string EmployeeDataDelete(long empId)
        {
            string result;
            try
            {
                SQL = "UPDATE emp_person SET cancel_date=NOW() WHERE emp_id=@1";
                db.execUpdateSQL(SQL, new object[] { empId });
                result = string.Empty;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region "Nilai Siswa"
        /// <summary>
        /// Makes one procedure call per score item, and every call shares the same empId and
        /// testDate. An empty list makes no calls and still returns an empty string, while a null
        /// list fails at the foreach. A failure on one item stops the loop, so the items after it
        /// are not written.
        /// </summary>
        public string PretestNilaiSaveUpdate(NilaiSiswa dataNilai)
        {
            string result;
            try
            {
                foreach (var Item in dataNilai.nilai)
                {
                    db.execScalar("sp_pretest_nilai_addupdate", new object[]
                    { 
                        dataNilai.empId,
                        dataNilai.testDate,
                        Item.testTypeCode,
                        Item.jmlSoal,
                        Item.benar,
                        Item.salah,
                        Item.presentase
                    });
                }
                result = string.Empty;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }

        #endregion

        #region "ORDER COMPANY"
        /// <summary>
        /// string.Format splices filter verbatim after om.cancel_date IS NULL. A non-empty value
        /// must therefore begin with a connective such as AND, and it may reference the om, co or
        /// rd aliases. An empty string lists every active order.
        /// </summary>
        public DataTable OrderCompanyList(string filter) 
        {
            // REKAP_DETAIL counts the active detail rows of each active order, and the LEFT JOIN
            // with COALESCE makes orders with no lines show 0. For example, an order with three
            // detail rows, one of them cancelled, gets jml_siswa 2. The INNER JOIN drops orders
            // whose company_id has no ms_company row. order_date is returned twice: once as
            // display text and once as a yyyy-mm-dd string.
            SQL = @"
                        WITH REKAP_DETAIL AS
                        (
                          SELECT 
                               om.order_id
                              ,COUNT(dt.emp_id) AS jumlah 
                          FROM order_company om
                          INNER JOIN order_company_details dt ON om.order_id = dt.order_id
                          WHERE 
                              om.cancel_date IS NULL 
                          AND dt.cancel_date IS NULL
                          GROUP BY om.order_id
                        )

                        SELECT 
	                         om.order_id
                            ,to_char(om.order_date,'DD Mon yyyy') AS order_date
                            ,to_char(om.order_date,'yyyy-mm-DD') AS order_date_str
                            ,om.company_id
                            ,co.nama_company
                            ,om.emp_needs_count
                            ,COALESCE(rd.jumlah, 0) AS jml_siswa
                            ,om.comments  
                        FROM order_company om
                        INNER JOIN ms_company co ON om.company_id = co.company_id
                        LEFT JOIN REKAP_DETAIL rd ON om.order_id = rd.order_id
                        WHERE om.cancel_date IS NULL {0}
                     ";
            try
            {
                return db.execSQL(string.Format(SQL, filter));
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes order id, company id, Catatan and JmlSiswa in that order, and returns the
        /// procedure's scalar as text.
        /// </summary>
        public string OrderCompanyAddUpdate(OrderCompany omComp)
        {
            string result;
            try
            {
                result = db.execScalar("sp_order_company_addupdate",
                    new object[] { 
                        omComp.orderId,
                        omComp.companyId,
                        omComp.Catatan,
                        omComp.JmlSiswa
                    }).ToString();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public string OrderCompanyDelete(long orderId)
        {
            string result;
            try
            {
                result = db.execScalar("sp_order_company_delete",
                    new object[] { 
                        orderId
                    }).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        #endregion

        #region "Order Company Item"

        /// <summary>
        /// Adds one employee line to an order with the given status code. When the call succeeds,
        /// the procedure's scalar text replaces the initial empty result.
        /// </summary>
        public string OrderCompanyItemAdd(OrderCompanyItem itm)
        {
            string result = string.Empty;
            try
            {
                result = db.execScalar("sp_order_company_detail_add",
                    new object[] 
                    { 
                        itm.orderId,
                        itm.empId,
                        itm.empStatusCode
                    }).ToString();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public DataTable OrderCompanyDetailById(long orderId)
        {
            try
            {
                // Lists the active lines of one order with person details. The INNER JOIN on
                // emp_summary drops lines whose employee has no summary row. umur is whole years
                // from age(), so a birth date of 2000-06-15 checked on 2024-06-14 gives 23. foto
                // falls back to the gambar row with the fixed id when emp_fisik has none.
                SQL = @"
                            SELECT 
	                             om.emp_id
                                ,om.emp_status_code
                                ,om.id
                                ,om.order_id
                                ,emp.emp_name
                                ,emp.sex
                                ,to_char(emp.dob,'DD Mon yyyy') AS tgl_lahir
                                ,date_part('year', age(emp.dob)) AS umur
                                ,pdk.pddk_desc_indo
                                ,nkh.status_desc_indo AS status_nikah_desc
                                ,emp.birth_place 
                                ,stt.status_desc
                                ,CASE 
                                    WHEN fsk.foto IS NOT NULL THEN fsk.foto
                                    ELSE (SELECT foto FROM gambar WHERE gambar_id='NONAME')
                                 END AS foto    
                            FROM order_company_details om
                            INNER JOIN emp_person emp ON om.emp_id = emp.emp_id
                            INNER JOIN emp_summary smr ON om.emp_id = smr.emp_id
                            LEFT JOIN emp_fisik fsk ON om.emp_id = fsk.emp_id
                            LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
                            LEFT JOIN ms_status_nikah nkh ON emp.status_nikah_id = nkh.status_id
                            LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
                            WHERE 
                                om.order_id = @1
                            AND om.cancel_date IS NULL
                            ";
                return db.execSQL(SQL, new object[] { orderId });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the line id, order id and employee id from itm and passes them in that order. The
        /// procedure's scalar comes back as text.
        /// </summary>
        public string OrderCompanyDetailDelete(OrderCompanyItem itm)
        {
            string result;
            try
            {
                result = db.execScalar("sp_order_company_detail_delete", 
                    new object[] { 
                        itm.Id,
                        itm.orderId,
                        itm.empId
                    }).ToString();

            }
            catch(Exception ex)
            {
                throw ex;
            }
            return result;
        }
        
        #endregion

    }
}
