/*
 * Reads, saves and soft-deletes an employee's history rows in hist_pendidikan, hist_bahasa_jepang,
 * hist_pekerjaan and hist_keluarga, with one list, one add/update and one delete method per table.
 * Every list query takes the employee id as @1 and skips rows that have a cancel_date. Every
 * delete method only stamps cancel_date, so a deleted row stays in its table but drops out of the
 * lists. Saves go through one stored procedure per table, with arguments matched by position. The
 * caller must set db before any call, because nothing here assigns it. The SQL field is rewritten
 * by each method before use and carries nothing between calls.
 */
using PgConn;
using System;
using System.Data;

namespace ERPService.Dao {
    public class EmpHistoryDao {
        public ClsPgConn db { get; set; }
        string SQL;

        /// <summary>
        /// Because of the INNER JOIN, a hist_pendidikan row appears only when its pddk_id has a
        /// match in ms_pendidikan. The two pddk_desc columns come from that matching master row.
        /// </summary>
        public DataTable HstPendidikanList(Int64 empId) {
            SQL = @"
                            SELECT
                                 hs.id 
	                            ,hs.pddk_id
                                ,pd.pddk_desc_indo
                                ,pd.pddk_desc_japan
    
                                ,hs.bulan_masuk
                                ,hs.tahun_masuk
    
                                ,hs.bulan_keluar
                                ,hs.tahun_keluar 
    
                                ,hs.nama_sekolah
                                ,hs.jurusan_jpn
    
                            FROM hist_pendidikan hs
                            INNER JOIN ms_pendidikan pd ON hs.pddk_id = pd.pddk_id 
                            WHERE 
	                            hs.emp_id = @1
                            AND hs.cancel_date IS NULL
                            ";

            try {
                return db.execSQL(SQL, empId);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the Id with the row values, plus a trailing empty string, to
        /// sp_hist_pendidikan_addupdate. The procedure's scalar result is dropped, so the method
        /// returns an empty string or throws. A caller gets no new id or message back from it.
        /// </summary>
        public string HstPendidikanAddUpdate(Entity.HstPendidikan pddk) {
            try {
                this.db.execScalar("sp_hist_pendidikan_addupdate",
                    pddk.Id,
                    pddk.EmpId,
                    pddk.PendidikanId,
                    pddk.BlnMasuk,
                    pddk.ThnMasuk,
                    pddk.BlnKeluar,
                    pddk.ThnKeluar,
                    pddk.NamaSekolah,
                    pddk.JurusanJPN,
                    string.Empty
                    );

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Soft delete: the row keeps all its data and only gets cancel_date = NOW(), which makes
        /// HstPendidikanList leave it out from then on.
        /// </summary>
        public string HstPendidikanDelete(Int64 hstId) {
            try {
                SQL = @"UPDATE hist_pendidikan SET 
                                cancel_date = NOW()
                             WHERE id = @1;   
                            ";
                this.db.execUpdateSQL(SQL, hstId);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// No master table is joined here, unlike the other three lists, so every uncancelled
        /// hist_bahasa_jepang row of the employee is returned.
        /// </summary>
        public DataTable HstBahasaJepangList(Int64 empId) {
            SQL = @"
                            SELECT 
	                             a.id
                                ,a.emp_id
                                ,a.bulan_keluar
                                ,a.bulan_masuk
                                ,a.tahun_keluar
                                ,a.tahun_masuk
                                ,a.lama_belajar
                                ,a.periode_jpn
                            FROM hist_bahasa_jepang a
                            WHERE 
	                            a.emp_id = @1
                            AND a.cancel_date IS NULL
                            ";

            try {
                return db.execSQL(SQL, empId);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// This is the only add/update in this class that hands back the procedure's scalar, as
        /// text via ToString(). The other three return an empty string whatever their procedure
        /// gives.
        /// </summary>
        public string HstBahasaJepangAddUpdate(Entity.HstBelajarJepang hst) {
            try {
                return this.db.execScalar("sp_hist_bahasa_jepang_addupdate",
                    hst.Id,
                    hst.EmpId,
                    hst.LamaBelajar,
                    hst.BlnMasuk,
                    hst.ThnMasuk,
                    hst.BlnKeluar,
                    hst.ThnKeluar,
                    hst.PeriodeJPN).ToString();
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Same soft delete as HstPendidikanDelete, applied to hist_bahasa_jepang and matched on
        /// its id.
        /// </summary>
        public string HstBahasaJepangDelete(Int64 hstId) {
            try {
                SQL = @"UPDATE hist_bahasa_jepang SET 
                                cancel_date = NOW()
                             WHERE id = @1;   
                            ";
                this.db.execUpdateSQL(SQL, hstId);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The ::int cast returns gaji_jpy as a whole number. If the column is numeric, PostgreSQL
        /// rounds, so 150000.6 comes back as 150001.
        /// </summary>
        public DataTable HstPekerjaanList(Int64 empId) {
            SQL = @"
                            SELECT 
	                             a.id
                                ,a.emp_id
                                ,a.gaji_jpy::int AS gaji_jpy
                                ,a.bulan_masuk
                                ,a.bulan_keluar
                                ,a.tahun_masuk
                                ,a.tahun_keluar 
                                ,a.nama_perusahaan
                                ,a.posisi_pekerjaan_jpn
                                ,a.periode_jpn
                            FROM hist_pekerjaan a
                            WHERE a.emp_id = @1 AND a.cancel_date IS NULL
                            ";

            try {
                return db.execSQL(SQL, empId);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The ten values are matched to the procedure's parameters by position, so reordering them
        /// would store values in the wrong places. The scalar result is discarded and an empty
        /// string is returned.
        /// </summary>
        public String HstPekerjaanAddUpdate(Entity.HstPekerjaan hst) {
            try {
                this.db.execScalar("sp_hist_pekerjaan_addupdate",
                    hst.Id,
                    hst.EmpId,
                    hst.GajiJPY,
                    hst.BlnMasuk,
                    hst.ThnMasuk,
                    hst.BlnKeluar,
                    hst.ThnKeluar,
                    hst.NamaPerusahaan,
                    hst.PosisiKerjaJPN,
                    hst.PeriodeJPN);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Same soft delete pattern, applied to hist_pekerjaan, so HstPekerjaanList no longer shows
        /// the row.
        /// </summary>
        public string HstPekerjaanDelete(Int64 hstId) {
            try {
                SQL = @"UPDATE hist_pekerjaan SET 
                                cancel_date = NOW()
                             WHERE id = @1;   
                            ";
                this.db.execUpdateSQL(SQL, hstId);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Because of the INNER JOIN, a family row appears only if its keluarga_code exists in
        /// ms_keluarga_relasi. The two keluarga_desc columns come from there.
        /// </summary>
        public DataTable HstKeluargaList(Int64 empId) {
            SQL = @"
                            SELECT 
	                             a.id
                                ,a.emp_id
                                ,a.nama
                                ,a.keluarga_code
                                ,b.keluarga_desc_indo
                                ,b.keluarga_desc_japan
                                ,a.usia
                                ,a.pekerjaan_jpn
                                ,a.jenis_kerja_jpn
                            FROM hist_keluarga a
                            INNER JOIN ms_keluarga_relasi b ON a.keluarga_code = b.keluarga_code
                            WHERE a.emp_id = @1 AND a.cancel_date IS NULL
                            ";

            try {
                return db.execSQL(SQL, empId);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// As in HstPekerjaanAddUpdate, the procedure's result is ignored and success shows only as
        /// the absence of an exception.
        /// </summary>
        public String HstKeluargaAddUpdate(Entity.HstKeluarga hst) {
            try {
                this.db.execScalar("sp_hist_keluarga_addupdate",
                    hst.Id,
                    hst.EmpId,
                    hst.KeluargaCode,
                    hst.Nama,
                    hst.Usia,
                    hst.Pekerjaan,
                    hst.JenisKerja);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Same soft delete pattern, applied to hist_keluarga, so HstKeluargaList no longer shows
        /// the row.
        /// </summary>
        public string HstKeluargaDelete(Int64 hstId) {
            try {
                SQL = @"UPDATE hist_keluarga SET 
                                cancel_date = NOW()
                             WHERE id = @1;   
                            ";
                this.db.execUpdateSQL(SQL, hstId);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }
    }
}
