/*
 * Reads and writes the data behind a CV and a trainee monitor list in a PostgreSQL database,
 * through the db connection that the caller must set before any method runs. Methods that run
 * inline SQL first write it into the shared SQL field and then execute it, so calls on one
 * instance must not overlap. Read methods return either raw DataTables or entity objects:
 * GetCvPersonByEmpId maps one row by hand, while GetCvRiwayatByEmpId has the database build JSON
 * that Newtonsoft turns into a CvRiwayat. Write methods call named routines through execScalar or
 * run short UPDATE statements, and return either the routine's scalar result as text or an empty
 * string.
 */
using PgConn;
using System;
using System.Data;
using ControlLibs.Utils;
using ERPService.Entity;
using Newtonsoft.Json;

namespace ERPService.Dao
{
    public class EmpCreateCvDao
    {
        /// <summary>
        /// Holds the text of the current inline query; each method that uses it overwrites it right
        /// before executing, so its value between calls carries no meaning.
        /// </summary>
        private string SQL;
        public ClsPgConn db { get; set; }

        /// <summary>
        /// Returns emp_id, order_id and foto for each detail row of the order that is not
        /// cancelled. The INNER JOIN on emp_fisik drops persons with no emp_fisik row, so the table
        /// can hold fewer rows than the order has details. An unknown order id yields an empty
        /// table.
        /// </summary>
        public DataTable GetAllEmpPhotoByOrderId(long orderId)
        {
            DataTable dt;
            try
            {
                SQL = @"
                                SELECT 
	                                 dt.emp_id
                                    ,dt.order_id 
                                    ,fsk.foto 
                                FROM order_company_details dt
                                INNER JOIN emp_fisik fsk ON dt.emp_id = fsk.emp_id
                                WHERE
	                                dt.order_id = @1
                                AND dt.cancel_date IS NULL
                            ";
                dt = db.execSQL(SQL, orderId);
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return dt;
        }


        /// <summary>
        /// Builds the _jpn CV header for one person. Because the INNER JOINs need both an
        /// emp_summary and an emp_address row, a missing person or a person lacking either row
        /// gives an empty table. In that case a CvPerson with default values (empId 0, null
        /// strings) is returned rather than null. When several rows match, only the first one is
        /// read.
        /// </summary>
        public CvPerson GetCvPersonByEmpId(long empId)
        {
            DataTable dt;
            CvPerson itm;
            try
            {
                // The CTE keeps only the newest non-cancelled hist_bahasa_jepang row (highest id),
                // so the LEFT JOIN adds at most one row per person. Both @1 occurrences take the
                // single empId argument. The birth date is built from zero-padded parts with the
                // 年, 月 and 日 markers, so month 3, day 7 gives 03月07日 after the four-digit year and
                // 年. usia is whole years from age(), so 25 years and 11 months gives 25.
                SQL = @"
                              WITH BELAJAR_JAPAN AS
                              (
                                  SELECT 
                                       a.emp_id
                                      ,a.lama_belajar AS lama_belajar_jpn
                                      ,a.periode_jpn 
                                  FROM hist_bahasa_jepang a
                                  WHERE a.emp_id = @1
                                  AND a.cancel_date IS NULL
                                  ORDER BY a.id DESC
                                  LIMIT 1
                              )

                              SELECT 
                                    emp.emp_id
                                   ,emp.emp_name
                                   ,emp.emp_name_jpn
                                   ,to_char(emp.dob,'YYYY') ||'年' ||
                                    to_char(emp.dob,'MM') || '月'||
                                    to_char(emp.dob,'DD') || '日' AS tgl_lahir              
                                   ,date_part('year', age(emp.dob)) AS usia 
                                   ,emp.birth_place_jpn  
                                   ,agm.agama_desc_japan 
                                   ,addr.address_line  
                                   ,addr.no_hp
                                   ,jk.desc_japan AS sex_jpn  
                                   ,fsk.tinggi_badan  
                                   ,fsk.berat_badan 
                                   ,fsk.mata_kanan 
                                   ,fsk.mata_kiri 
                                   ,kw.boolean_desc_japan AS is_lemah_warna 
                                   ,fsk.gol_darah
                                   ,fsk.uk_pgg
                                   ,fsk.uk_sepatu
                                   ,krim.boolean_desc_japan AS is_kriminal 
                                   ,tng.tangan_desc_japan AS tangan_dominan_jpn
           
                                   ,nkh.status_desc_japan AS status_nikah_jpn 
                                   ,pdk.pddk_desc_japan AS pddk_akhir_jpn 
                                   ,emp.hobi_kategori AS hobi_jpn 
                                   ,emp.hobi_jenis AS olahraga_jpn
                                   ,bj.lama_belajar_jpn 
                                   ,bj.periode_jpn AS periode_belajar_japan
                                   ,ba.boolean_desc_japan AS is_pergi_luar_negeri
                                   ,rkk.merokok_desc_japan AS merokok_jpn
                                   ,smr.no_passport
                              FROM emp_person emp 
                              INNER JOIN emp_summary smr ON emp.emp_id = smr.emp_id
                              INNER JOIN emp_address addr ON emp.emp_id = addr.emp_id
                              LEFT JOIN emp_fisik fsk ON emp.emp_id = fsk.emp_id
                              LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
                              LEFT JOIN ms_status_nikah nkh ON emp.status_nikah_id = nkh.status_id
                              LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
                              LEFT JOIN ms_gender jk ON emp.sex = jk.gender_code
                              LEFT JOIN ms_boolean ba ON smr.is_pergi_luar_negeri = ba.boolean_code
                              LEFT JOIN ms_boolean krim ON fsk.is_kriminal = krim.boolean_code
                              LEFT JOIN ms_boolean kw ON fsk.is_lemah_warna = kw.boolean_code
                              LEFT JOIN ms_tangan_dominan tng ON fsk.tangan_code = tng.tangan_code
                              LEFT JOIN ms_agama agm ON emp.agama_id = agm.agama_id
                              LEFT JOIN BELAJAR_JAPAN bj ON emp.emp_id = bj.emp_id
                              LEFT JOIN ms_merokok rkk ON smr.merokok_code = rkk.merokok_code
                              WHERE emp.emp_id = @1                            
                            ";
                dt = db.execSQL(SQL, empId);
                
                itm = new CvPerson();

                // Most lookups come from LEFT JOINs, so a missing match arrives as DBNull, which
                // ToString turns into an empty string. Numeric columns go through the ModUtils
                // helpers instead.
                if (dt.Rows.Count > 0)
                {
                    // The direct cast requires emp_id to arrive as a boxed long; any other numeric
                    // type throws InvalidCastException.
                    itm.empId = (long)dt.Rows[0]["emp_id"];
                    itm.namaSiswaIndo = dt.Rows[0]["emp_name"].ToString();
                    itm.namaSiswaJPN = dt.Rows[0]["emp_name_jpn"].ToString();
                    itm.addressLine = dt.Rows[0]["address_line"].ToString();
                    itm.noHP = dt.Rows[0]["no_hp"].ToString();
                    itm.birthPlaceJPN = dt.Rows[0]["birth_place_jpn"].ToString();
                    itm.sexJPN = dt.Rows[0]["sex_jpn"].ToString();
                    itm.statusNikahJPN = dt.Rows[0]["status_nikah_jpn"].ToString();
                    itm.tglLahirJPN = dt.Rows[0]["tgl_lahir"].ToString();
                    itm.usia = ModUtils.GetFieldForInt(dt.Rows[0]["usia"]);
                    itm.agama_desc_japan = dt.Rows[0]["agama_desc_japan"].ToString();
                    itm.golDarah = dt.Rows[0]["gol_darah"].ToString();
                    itm.mataKanan = ModUtils.GetFieldForNum(dt.Rows[0]["mata_kanan"]);
                    itm.mataKiri = ModUtils.GetFieldForNum(dt.Rows[0]["mata_kiri"]);
                    itm.is_lemah_warna = ModUtils.GetFieldForString(dt.Rows[0]["is_lemah_warna"]);
                    itm.beratBadan = ModUtils.GetFieldForInt(dt.Rows[0]["berat_badan"]);
                    itm.tinggiBadan = ModUtils.GetFieldForInt(dt.Rows[0]["tinggi_badan"]);
                    itm.uk_pgg = ModUtils.GetFieldForInt(dt.Rows[0]["uk_pgg"]);
                    itm.uk_sepatu = ModUtils.GetFieldForInt(dt.Rows[0]["uk_sepatu"]);
                    itm.is_kriminal = dt.Rows[0]["is_kriminal"].ToString();
                    itm.tangan_dominan_jpn = dt.Rows[0]["tangan_dominan_jpn"].ToString();
                    itm.merokok_jpn = dt.Rows[0]["merokok_jpn"].ToString();
                    itm.hobiJPN = dt.Rows[0]["hobi_jpn"].ToString();
                    itm.olahragaJPN = dt.Rows[0]["olahraga_jpn"].ToString();
                    itm.pddkAkhirJPN = dt.Rows[0]["pddk_akhir_jpn"].ToString();
                    itm.lamaBelajarJapan = dt.Rows[0]["lama_belajar_jpn"].ToString();
                    itm.periodeBelajarJapan = dt.Rows[0]["periode_belajar_japan"].ToString();
                    itm.isPernahKeLuarNegeri = dt.Rows[0]["is_pergi_luar_negeri"].ToString();
                    itm.noPassport = dt.Rows[0]["no_passport"].ToString();
                }

            }
            catch (Exception exc)
            {
                throw exc;
            }
            return itm;
        }


        /// <summary>
        /// Loads the pendidikan, pekerjaan and keluarga history of one person as one JSON document
        /// and deserializes it into CvRiwayat.
        /// </summary>
        public CvRiwayat GetCvRiwayatByEmpId(long empId)
        {
            string json;
            CvRiwayat riwayat;
            try
            {
                // row_to_json(x) turns the single outer row into one object whose keys are the
                // aliases emp_id, pendidikan, pekerjaan and keluarga, and each subquery aggregates
                // its rows into a JSON array. array_agg over no rows yields NULL, so a section
                // with no rows gives a null list rather than an empty one. LIMIT is applied before
                // aggregation: pendidikan keeps the first 5 rows by pddk_id, pekerjaan the first 5
                // by id and keluarga the first 7 by id. A sixth pekerjaan row is therefore left
                // out.
                SQL = @"
                            SELECT row_to_json(x) AS json_result
                            FROM
                            (
	                            SELECT    
                                   emp.emp_id  
                                  -- pendidikan  	
                                  ,(
                                    SELECT array_to_json(array_agg(row_to_json(t)))
                                    FROM
                                    (
                                      SELECT 
          	                               a.bulan_masuk
                                          ,a.bulan_keluar
                                          ,a.tahun_masuk
                                          ,a.tahun_keluar 	 
                                          ,p.pddk_desc_japan
                                          ,a.periode_jpn
                                          ,a.nama_sekolah
                                          ,a.jurusan_jpn
                                      FROM hist_pendidikan a
                                      INNER JOIN ms_pendidikan p ON a.pddk_id = p.pddk_id
                                      WHERE 
          	                              a.emp_id = @1
                                      AND a.cancel_date IS NULL
                                      ORDER BY a.pddk_id
                                      LIMIT 5  
                                    ) AS t
                                  ) AS pendidikan
    
                                  -- pekerjaan
                                ,(
                                  SELECT array_to_json(array_agg(row_to_json(t)))
                                  FROM
                                  (
                                    SELECT 
			                             b.bulan_masuk
                                        ,b.bulan_keluar
			                            ,b.tahun_masuk
                                        ,b.tahun_keluar
                                        ,b.periode_jpn
                                        ,b.nama_perusahaan
                                        ,b.posisi_pekerjaan_jpn
                                        ,b.gaji_jpy
                                    FROM hist_pekerjaan b
                                    WHERE 
        	                            b.emp_id = @1
                                    AND b.cancel_date IS NULL
                                    ORDER BY b.id
                                    LIMIT 5
                                  ) AS t
                                ) AS pekerjaan
	
                                --keluarga	
                                ,(
                                  SELECT array_to_json(array_agg(row_to_json(t)))
                                  FROM
                                  (
                                    SELECT 
                                         c.keluarga_code
                                        ,kl.keluarga_desc_japan
                                        ,c.nama
                                        ,c.usia
                                        ,c.pekerjaan_jpn
                                        ,c.jenis_kerja_jpn
                                    FROM hist_keluarga c
                                    INNER JOIN ms_keluarga_relasi kl ON c.keluarga_code = kl.keluarga_code
                                    WHERE 
        	                            c.emp_id = @1
                                    AND c.cancel_date IS NULL
                                    ORDER BY c.id
                                    LIMIT 7
                                  ) AS t
                                ) AS keluarga

                                FROM emp_person emp
                                WHERE emp.emp_id = @1

                            ) x
                            ";

                // If emp_id does not exist, the outer query returns no row and Rows[0] throws, so
                // a missing person ends in an exception rather than a null result.
                json = db.execSQL(SQL, empId).Rows[0][0].ToString();
                riwayat = JsonConvert.DeserializeObject<CvRiwayat>(json);
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return riwayat;
        }


        /// <summary>
        /// Lists non-cancelled persons whose create_date falls between awal and akhir. BETWEEN
        /// compares calendar dates and includes both ends, and the caller's filter fragment narrows
        /// the list further.
        /// </summary>
        public DataTable DatabaseSiswaList(string awal, string akhir, string filter)
        {
            try
            {
                // The INNER JOINs keep only persons who have emp_address, ms_agama, emp_summary
                // and emp_fisik rows. seq_no is numbered over the rows left after filtering, so it
                // restarts at 1 for each query. umur joins whole years and the months left over,
                // so 23 years and 4 months gives '23 Thn 4 Bln'. pengalaman_kerja is YA only for
                // 'Y', and 'N', NULL or any other value shows TIDAK.
                SQL = @"
                            SELECT 
                                  emp.emp_id
                                 ,ROW_NUMBER() OVER (ORDER BY emp.create_date) AS seq_no
                                 ,emp.emp_name
                                 ,addr.address_line AS alamat
                                 ,emp.create_date::date AS tgl_input
                                 ,addr.no_hp AS no_telp
                                 ,smr.status_code
                                 ,stt.status_desc
                                 ,lpk.nama_lpk
                                 ,emp.birth_place 
                                 ,emp.dob
                                 ,date_part('year', age(emp.dob)) || ' Thn ' ||
                                  date_part('month', age(emp.dob)) || ' Bln' as umur

                                 --fisik
                                 ,emp.sex
                                 ,fsk.gol_darah AS gd
	                             ,fsk.tinggi_badan AS tb
                                 ,fsk.berat_badan AS bb
                                 ,fsk.uk_pgg AS uc     
                                 ,fsk.uk_sepatu AS us
     
                                 ,agm.agama_desc_indo
                                 ,COALESCE(smr.count_keluarga, 0) AS jml_keluarga
                                 ,pdk.pddk_desc_indo AS pddk_terakhir
                                 ,CASE WHEN smr.is_pengalaman_kerja = 'Y' THEN 'YA' ELSE 'TIDAK' END AS pengalaman_kerja
                                 ,COALESCE(smr.skill,'') AS skill
                                 ,'' AS keterangan
     
                            FROM emp_person emp
                            INNER JOIN emp_address addr ON emp.emp_id = addr.emp_id
                            INNER JOIN ms_agama agm ON emp.agama_id = agm.agama_id
                            INNER JOIN emp_summary smr ON emp.emp_id = smr.emp_id
                            INNER JOIN emp_fisik fsk ON emp.emp_id = fsk.emp_id
                            LEFT JOIN ms_lpk lpk ON smr.asal_lpk_id = lpk.lpk_id
                            LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
                            LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
                            WHERE	
                                emp.cancel_date IS NULL
                            AND emp.create_date::date BETWEEN @1 AND @2
                            {0}
                            ORDER BY emp.create_date
                            ";
                // filter is placed verbatim where {0} stands, after the last WHERE condition, so
                // it must be empty or begin with AND or OR and use the aliases above. Because the
                // text passes through string.Format, any literal brace added to this SQL must be
                // written doubled.
                return db.execSQL(string.Format(SQL, filter), awal, akhir);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        /// <summary>
        /// Returns the non-cancelled trainee_monitor rows in id order, joined to person and address
        /// data and, where present, to LPK data.
        /// </summary>
        public DataTable DaftarTraineeFilter(string filter)
        {
            try
            {
                // Each planned date is sent twice, as a YYYY-MM-DD value and as an MM/YYYY label,
                // and a NULL date gives NULL for both. ttl joins birth_place and the formatted dob
                // with a comma, and if either is NULL the whole ttl is NULL. is_edit starts as 'N'
                // on every row. trn.id > 0 gives the WHERE clause a leading condition, so the
                // filter can be added as an AND clause.
                SQL = @"
                            SELECT 
                                 trn.id
                                ,trn.emp_id
                                ,pers.emp_name
                                ,to_char(trn.tgl_seleksi,'YYYY-MM-DD') AS tgl_seleksi_value
                                ,to_char(trn.tgl_seleksi, 'MM/YYYY') AS tgl_seleksi_label
                                ,trn.nama_kumiai
                                ,lpk.lpk_id 
                                ,lpk.nama_lpk 
                                ,pers.birth_place || ',' || to_char(pers.dob, 'DD Mon YYYY') AS ttl
	                            ,addr.address_line AS alamat   
                                ,trn.perusahaan_penerima
                                ,trn.jenis_pekerjaan
                                ,trn.lama_kontrak_kerja
    
                                ,to_char(trn.rencana_berangkat, 'YYYY-MM-DD') AS rencana_berangkat_value
                                ,to_char(trn.rencana_berangkat, 'MM/YYYY') AS rencana_berangkat_label

                                ,to_char(trn.rencana_pddk_intensive, 'YYYY-MM-DD') AS tgl_pddk_value
                                ,to_char(trn.rencana_pddk_intensive, 'MM/YYYY') AS tgl_pddk_label
    
                                ,to_char(trn.rencana_pulang, 'YYYY-MM-DD') AS tgl_pulang_value
                                ,to_char(trn.rencana_pulang, 'MM/YYYY') AS tgl_pulang_label

                                ,trn.keterangan
                                ,'N' AS is_edit
                            FROM trainee_monitor trn
                            INNER JOIN emp_person pers ON trn.emp_id = pers.emp_id
                            INNER JOIN emp_address addr ON trn.emp_id = addr.emp_id
                            LEFT JOIN emp_summary smr ON trn.emp_id = smr.emp_id
                            LEFT JOIN ms_lpk lpk ON smr.asal_lpk_id = lpk.lpk_id
                            WHERE
                                trn.id > 0 AND trn.cancel_date IS NULL
                            {0}
                            ORDER BY trn.id    
                            ";
                
                // The filter replaces {0} unchanged and no parameters are bound, so any values it
                // needs must already be written into the fragment. Literal braces in the SQL must
                // be doubled.
                return db.execSQL(string.Format(SQL, filter));
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        
        
        /// <summary>
        /// Passes the trainee id and the date string to sp_trainee_tgl_seleksi_save and returns its
        /// scalar result as text; the accepted date format depends on that routine.
        /// </summary>
        public string TraineeTglSeleksi_Update(long traineeId, string tglSeleksi)
        {
            string res;
            try
            {
                res = db.execScalar("sp_trainee_tgl_seleksi_save", traineeId, tglSeleksi).ToString();
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }


        /// <summary>
        /// Sends each item to sp_trainee_bulk_update in list order. A result that is not blank
        /// after trimming is returned at once, so the items before it have already been sent and
        /// the items after it are not. For example, with three items where the second returns text,
        /// the first is applied, that text is returned and the third is never sent. An empty list,
        /// or results that are all blank, give an empty string.
        /// </summary>
        public string TraineeBulkUpdate(System.Collections.Generic.List<TraineeMonitor> data)
        {
            string itm = string.Empty;
            string res; // return value
            try
            {
                foreach (var i in data)
                {
                    itm = db.execScalar("sp_trainee_bulk_update", i.TraineeId, i.JenisPekerjaan, i.NamaKumiai, i.NamaPerusahaan, i.LamaKontrak, i.Keterangan).ToString();
                    if (itm.Trim() != string.Empty)
                    {
                        return itm;
                    }
                }
                res = string.Empty;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }


        /// <summary>
        /// Sends TglBerangkatPlan, TglPddkPlan, TglPulang and LamaKontrak for one trainee. The
        /// routine's result is discarded, so the method returns an empty string whenever the call
        /// does not throw.
        /// </summary>
        public string TraineeUpdateTglBerangkat(TraineeMonitor itm)
        {
            var res = string.Empty;
            try
            {
                db.execScalar("sp_trainee_update_tgl_berangkat", itm.TraineeId, itm.TglBerangkatPlan, itm.TglPddkPlan, itm.TglPulang, itm.LamaKontrak).ToString();
                res = string.Empty;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }


        public string TraineeUpdateAsalLPK(TraineeMonitor itm)
        {
            string res;
            try
            {
                SQL = @"
                            UPDATE emp_summary SET
                                asal_lpk_id = @1
                            WHERE emp_id = @2
                            ";
                db.execUpdateSQL(SQL, itm.AsalLPK, itm.EmpId);
                res = string.Empty;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }


        /// <summary>
        /// Soft-deletes the row by stamping cancel_date with the database time, after which
        /// DaftarTraineeFilter skips it through its cancel_date IS NULL test. Running it again only
        /// moves the stamp forward.
        /// </summary>
        public string TraineeMonitorDelete(TraineeMonitor itm)
        {
            string res;
            try
            {
                SQL = @"
                            UPDATE trainee_monitor SET
                                 cancel_date = NOW()
                            WHERE id = @1
                            ";
                db.execUpdateSQL(SQL, itm.TraineeId);
                res = string.Empty;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }

        /// <summary>
        /// Creates a trainee_monitor entry through sp_trainee_addnew from EmpId and Tahun, and
        /// returns the routine's scalar result as text.
        /// </summary>
        public string TraineeMonitorAddSiswa(TraineeMonitor itm)
        {
            string res;

            try
            {
                res = db.execScalar("sp_trainee_addnew", itm.EmpId, itm.Tahun).ToString();
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return res;
        }
 
    }
}
