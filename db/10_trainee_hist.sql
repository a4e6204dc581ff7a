-- Trainees: education, Japanese-study, work and family histories (read by the CV) and trainee monitoring.

CREATE TABLE hist_pendidikan (
    id           bigserial PRIMARY KEY,
    emp_id       bigint NOT NULL REFERENCES emp_person(emp_id),
    pddk_id      integer NOT NULL REFERENCES ms_pendidikan(pddk_id),
    bulan_masuk  text,
    tahun_masuk  text,
    bulan_keluar text,
    tahun_keluar text,
    nama_sekolah text,
    jurusan_jpn  text,
    periode_jpn  text,
    cancel_date  timestamp
);

CREATE TABLE hist_bahasa_jepang (
    id           bigserial PRIMARY KEY,
    emp_id       bigint NOT NULL REFERENCES emp_person(emp_id),
    lama_belajar text,
    bulan_masuk  text,
    bulan_keluar text,
    tahun_masuk  text,
    tahun_keluar text,
    periode_jpn  text,
    cancel_date  timestamp
);

CREATE TABLE hist_pekerjaan (
    id                   bigserial PRIMARY KEY,
    emp_id               bigint NOT NULL REFERENCES emp_person(emp_id),
    gaji_jpy             integer NOT NULL DEFAULT 0,
    bulan_masuk          text,
    bulan_keluar         text,
    tahun_masuk          text,
    tahun_keluar         text,
    nama_perusahaan      text,
    posisi_pekerjaan_jpn text,
    periode_jpn          text,
    cancel_date          timestamp
);

CREATE TABLE hist_keluarga (
    id              bigserial PRIMARY KEY,
    emp_id          bigint NOT NULL REFERENCES emp_person(emp_id),
    keluarga_code   text NOT NULL REFERENCES ms_keluarga_relasi(keluarga_code),
    nama            text,
    usia            integer NOT NULL DEFAULT 0,
    pekerjaan_jpn   text,
    jenis_kerja_jpn text,
    cancel_date     timestamp
);

CREATE TABLE trainee_monitor (
    id                     bigserial PRIMARY KEY,
    emp_id                 bigint NOT NULL REFERENCES emp_person(emp_id),
    tahun                  integer,
    tgl_seleksi            date,
    nama_kumiai            text,
    perusahaan_penerima    text,
    jenis_pekerjaan        text,
    lama_kontrak_kerja     integer,
    rencana_berangkat      date,
    rencana_pddk_intensive date,
    rencana_pulang         date,
    keterangan             text,
    cancel_date            timestamp
);

-- The 10th argument is always '' from the code (no period on the education form).
CREATE FUNCTION sp_hist_pendidikan_addupdate(p_id bigint, p_emp_id bigint, p_pddk_id integer,
        p_bulan_masuk text, p_tahun_masuk text, p_bulan_keluar text, p_tahun_keluar text,
        p_nama_sekolah text, p_jurusan_jpn text, p_periode_jpn text) RETURNS text AS $$
BEGIN
    IF p_id = 0 THEN
        INSERT INTO hist_pendidikan (emp_id, pddk_id, bulan_masuk, tahun_masuk, bulan_keluar, tahun_keluar,
                                     nama_sekolah, jurusan_jpn, periode_jpn)
        VALUES (p_emp_id, p_pddk_id, p_bulan_masuk, p_tahun_masuk, p_bulan_keluar, p_tahun_keluar,
                p_nama_sekolah, p_jurusan_jpn, p_periode_jpn);
    ELSE
        UPDATE hist_pendidikan SET pddk_id = p_pddk_id, bulan_masuk = p_bulan_masuk, tahun_masuk = p_tahun_masuk,
               bulan_keluar = p_bulan_keluar, tahun_keluar = p_tahun_keluar, nama_sekolah = p_nama_sekolah,
               jurusan_jpn = p_jurusan_jpn, periode_jpn = p_periode_jpn
        WHERE id = p_id AND emp_id = p_emp_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Riwayat pendidikan tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_hist_bahasa_jepang_addupdate(p_id bigint, p_emp_id bigint, p_lama_belajar text,
        p_bulan_masuk text, p_tahun_masuk text, p_bulan_keluar text, p_tahun_keluar text,
        p_periode_jpn text) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM emp_person WHERE emp_id = p_emp_id AND cancel_date IS NULL) THEN
        RETURN 'Siswa tidak ditemukan !';
    END IF;
    IF p_id = 0 THEN
        INSERT INTO hist_bahasa_jepang (emp_id, lama_belajar, bulan_masuk, tahun_masuk, bulan_keluar,
                                        tahun_keluar, periode_jpn)
        VALUES (p_emp_id, p_lama_belajar, p_bulan_masuk, p_tahun_masuk, p_bulan_keluar, p_tahun_keluar,
                p_periode_jpn);
    ELSE
        UPDATE hist_bahasa_jepang SET lama_belajar = p_lama_belajar, bulan_masuk = p_bulan_masuk,
               tahun_masuk = p_tahun_masuk, bulan_keluar = p_bulan_keluar, tahun_keluar = p_tahun_keluar,
               periode_jpn = p_periode_jpn
        WHERE id = p_id AND emp_id = p_emp_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RETURN 'Riwayat belajar bahasa Jepang tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_hist_pekerjaan_addupdate(p_id bigint, p_emp_id bigint, p_gaji_jpy integer,
        p_bulan_masuk text, p_tahun_masuk text, p_bulan_keluar text, p_tahun_keluar text,
        p_nama_perusahaan text, p_posisi_pekerjaan_jpn text, p_periode_jpn text) RETURNS text AS $$
BEGIN
    IF p_id = 0 THEN
        INSERT INTO hist_pekerjaan (emp_id, gaji_jpy, bulan_masuk, tahun_masuk, bulan_keluar, tahun_keluar,
                                    nama_perusahaan, posisi_pekerjaan_jpn, periode_jpn)
        VALUES (p_emp_id, COALESCE(p_gaji_jpy, 0), p_bulan_masuk, p_tahun_masuk, p_bulan_keluar, p_tahun_keluar,
                p_nama_perusahaan, p_posisi_pekerjaan_jpn, p_periode_jpn);
    ELSE
        UPDATE hist_pekerjaan SET gaji_jpy = COALESCE(p_gaji_jpy, 0), bulan_masuk = p_bulan_masuk,
               tahun_masuk = p_tahun_masuk, bulan_keluar = p_bulan_keluar, tahun_keluar = p_tahun_keluar,
               nama_perusahaan = p_nama_perusahaan, posisi_pekerjaan_jpn = p_posisi_pekerjaan_jpn,
               periode_jpn = p_periode_jpn
        WHERE id = p_id AND emp_id = p_emp_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Riwayat pekerjaan tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_hist_keluarga_addupdate(p_id bigint, p_emp_id bigint, p_keluarga_code text, p_nama text,
        p_usia integer, p_pekerjaan_jpn text, p_jenis_kerja_jpn text) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_keluarga_relasi WHERE keluarga_code = p_keluarga_code) THEN
        RAISE EXCEPTION 'Hubungan keluarga tidak ditemukan !';
    END IF;
    IF p_id = 0 THEN
        INSERT INTO hist_keluarga (emp_id, keluarga_code, nama, usia, pekerjaan_jpn, jenis_kerja_jpn)
        VALUES (p_emp_id, p_keluarga_code, p_nama, COALESCE(p_usia, 0), p_pekerjaan_jpn, p_jenis_kerja_jpn);
    ELSE
        UPDATE hist_keluarga SET keluarga_code = p_keluarga_code, nama = p_nama, usia = COALESCE(p_usia, 0),
               pekerjaan_jpn = p_pekerjaan_jpn, jenis_kerja_jpn = p_jenis_kerja_jpn
        WHERE id = p_id AND emp_id = p_emp_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Data keluarga tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_trainee_addnew(p_emp_id bigint, p_tahun integer) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM emp_person WHERE emp_id = p_emp_id AND cancel_date IS NULL) THEN
        RETURN 'Siswa tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM trainee_monitor WHERE emp_id = p_emp_id AND cancel_date IS NULL) THEN
        RETURN 'Siswa sudah terdaftar sebagai trainee !';
    END IF;
    INSERT INTO trainee_monitor (emp_id, tahun) VALUES (p_emp_id, p_tahun);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_trainee_tgl_seleksi_save(p_trainee_id bigint, p_tgl_seleksi text) RETURNS text AS $$
BEGIN
    UPDATE trainee_monitor SET tgl_seleksi = emp_text_to_date(p_tgl_seleksi)
    WHERE id = p_trainee_id AND cancel_date IS NULL;
    RETURN CASE WHEN FOUND THEN '' ELSE 'Trainee tidak ditemukan !' END;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_trainee_bulk_update(p_trainee_id bigint, p_jenis_pekerjaan text, p_nama_kumiai text,
        p_nama_perusahaan text, p_lama_kontrak integer, p_keterangan text) RETURNS text AS $$
BEGIN
    UPDATE trainee_monitor SET jenis_pekerjaan = p_jenis_pekerjaan, nama_kumiai = p_nama_kumiai,
           perusahaan_penerima = p_nama_perusahaan, lama_kontrak_kerja = p_lama_kontrak, keterangan = p_keterangan
    WHERE id = p_trainee_id AND cancel_date IS NULL;
    RETURN CASE WHEN FOUND THEN '' ELSE 'Trainee tidak ditemukan !' END;
END;
$$ LANGUAGE plpgsql;

-- The caller drops the result, so a refusal is an exception.
CREATE FUNCTION sp_trainee_update_tgl_berangkat(p_trainee_id bigint, p_tgl_berangkat text, p_tgl_pddk text,
        p_tgl_pulang text, p_lama_kontrak integer) RETURNS text AS $$
BEGIN
    UPDATE trainee_monitor SET rencana_berangkat = emp_text_to_date(p_tgl_berangkat),
           rencana_pddk_intensive = emp_text_to_date(p_tgl_pddk),
           rencana_pulang = emp_text_to_date(p_tgl_pulang),
           lama_kontrak_kerja = p_lama_kontrak
    WHERE id = p_trainee_id AND cancel_date IS NULL;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Trainee tidak ditemukan !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
