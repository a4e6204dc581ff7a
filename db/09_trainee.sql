-- Trainees (siswa): lookups, LPK, partner companies, biodata, pretest scores, company orders.

CREATE TABLE ms_agama (
    agama_id         integer PRIMARY KEY,
    agama_desc_indo  text NOT NULL,
    agama_desc_japan text
);
INSERT INTO ms_agama VALUES (1, 'Islam', 'イスラム教'), (2, 'Kristen', 'キリスト教'),
    (3, 'Katolik', 'カトリック'), (4, 'Hindu', 'ヒンドゥー教'), (5, 'Buddha', '仏教'), (6, 'Konghucu', '儒教');

CREATE TABLE ms_gender (
    gender_code text PRIMARY KEY,
    desc_indo   text,
    desc_japan  text
);
INSERT INTO ms_gender VALUES ('L', 'Laki-laki', '男'), ('P', 'Perempuan', '女');

CREATE TABLE ms_boolean (
    boolean_code       text PRIMARY KEY,
    boolean_desc_indo  text,
    boolean_desc_japan text
);
INSERT INTO ms_boolean VALUES ('N', 'Tidak', '無'), ('Y', 'Ya', '有');

-- pddk_id ascends with the level: the CV lists education by it.
CREATE TABLE ms_pendidikan (
    pddk_id         integer PRIMARY KEY,
    pddk_desc_indo  text NOT NULL,
    pddk_desc_japan text
);
INSERT INTO ms_pendidikan VALUES (1, 'SD', '小学校'), (2, 'SMP', '中学校'), (3, 'SMA', '高等学校'),
    (4, 'SMK', '職業高等学校'), (5, 'D3', '短期大学'), (6, 'S1', '大学'), (7, 'S2', '大学院');

CREATE TABLE ms_status_nikah (
    status_id         integer PRIMARY KEY,
    status_desc_indo  text NOT NULL,
    status_desc_japan text
);
INSERT INTO ms_status_nikah VALUES (1, 'Belum Menikah', '未婚'), (2, 'Menikah', '既婚'), (3, 'Cerai', '離婚');

CREATE TABLE ms_emp_status (
    status_code text PRIMARY KEY,
    status_desc text NOT NULL
);
INSERT INTO ms_emp_status VALUES ('AKTIF', 'Aktif'), ('SELEKSI', 'Ikut Seleksi'), ('LULUS', 'Lulus Seleksi'),
    ('BERANGKAT', 'Sudah Berangkat'), ('KELUAR', 'Keluar');

CREATE TABLE ms_merokok (
    merokok_code       text PRIMARY KEY,
    merokok_desc_indo  text NOT NULL,
    merokok_desc_japan text
);
INSERT INTO ms_merokok VALUES ('N', 'Tidak Merokok', '吸わない'), ('K', 'Kadang-kadang', '時々吸う'),
    ('Y', 'Merokok', '吸う');

CREATE TABLE ms_tangan_dominan (
    tangan_code       text PRIMARY KEY,
    tangan_desc_indo  text,
    tangan_desc_japan text
);
INSERT INTO ms_tangan_dominan VALUES ('KA', 'Kanan', '右'), ('KI', 'Kiri', '左');

CREATE TABLE ms_keluarga_relasi (
    keluarga_code       text PRIMARY KEY,
    keluarga_desc_indo  text NOT NULL,
    keluarga_desc_japan text
);
INSERT INTO ms_keluarga_relasi VALUES ('AYAH', 'Ayah', '父'), ('IBU', 'Ibu', '母'),
    ('KAKAK_LK', 'Kakak Laki-laki', '兄'), ('KAKAK_PR', 'Kakak Perempuan', '姉'),
    ('ADIK_LK', 'Adik Laki-laki', '弟'), ('ADIK_PR', 'Adik Perempuan', '妹'),
    ('SUAMI', 'Suami', '夫'), ('ISTRI', 'Istri', '妻'), ('ANAK_LK', 'Anak Laki-laki', '息子'),
    ('ANAK_PR', 'Anak Perempuan', '娘');

-- NONAME is the photo shown for a student without one (a 1x1 grey PNG).
CREATE TABLE gambar (
    gambar_id text PRIMARY KEY,
    foto      bytea
);
INSERT INTO gambar VALUES ('NONAME', '\x89504e470d0a1a0a0000000d49484452000000010000000108000000003a7e9b550000000a49444154789c6338000000c200c1525e57510000000049454e44ae426082');

CREATE TABLE ms_lpk (
    lpk_id      serial PRIMARY KEY,
    nama_lpk    text NOT NULL,
    alamat      text,
    cancel_date timestamp
);

CREATE TABLE ms_company (
    company_id   serial PRIMARY KEY,
    nama_company text NOT NULL,
    alamat       text,
    cancel_date  timestamp
);

CREATE TABLE emp_person (
    emp_id          bigserial PRIMARY KEY,
    emp_name        text NOT NULL,
    emp_name_jpn    text,
    sex             text,
    dob             date,
    birth_place     text,
    birth_place_jpn text,
    status_nikah_id integer NOT NULL REFERENCES ms_status_nikah(status_id),
    agama_id        integer NOT NULL REFERENCES ms_agama(agama_id),
    hobi_kategori   text,
    hobi_jenis      text,
    create_date     timestamp NOT NULL DEFAULT now(),
    cancel_date     timestamp
);

CREATE TABLE emp_address (
    emp_id       bigint PRIMARY KEY REFERENCES emp_person(emp_id),
    address_line text,
    no_hp        text,
    city         text,
    email        text
);

CREATE TABLE emp_summary (
    emp_id               bigint PRIMARY KEY REFERENCES emp_person(emp_id),
    asal_lpk_id          integer,
    pddk_id              integer,
    last_bhs_jepang_id   integer,
    is_pergi_luar_negeri text,
    count_luar_negeri    integer,
    no_passport          text,
    status_code          text,
    avg_pretest          numeric,
    is_pengalaman_kerja  text,
    count_keluarga       integer,
    merokok_code         text,
    skill                text
);

CREATE TABLE emp_fisik (
    emp_id         bigint PRIMARY KEY REFERENCES emp_person(emp_id),
    foto           bytea,
    tinggi_badan   integer,
    berat_badan    integer,
    uk_pgg         integer,
    uk_sepatu      integer,
    mata_kanan     numeric,
    mata_kiri      numeric,
    gol_darah      text,
    is_kriminal    text,
    is_lemah_warna text,
    tangan_code    text
);

CREATE TABLE pretest_nilai (
    emp_id         bigint NOT NULL REFERENCES emp_person(emp_id),
    test_date      date NOT NULL,
    test_type_code text NOT NULL,
    jml_soal       integer,
    benar          integer,
    salah          integer,
    presentase     integer,
    PRIMARY KEY (emp_id, test_date, test_type_code)
);

CREATE TABLE order_company (
    order_id        bigserial PRIMARY KEY,
    order_date      date NOT NULL DEFAULT current_date,
    company_id      integer NOT NULL REFERENCES ms_company(company_id),
    emp_needs_count integer,
    comments        text,
    cancel_date     timestamp
);

CREATE TABLE order_company_details (
    id              bigserial PRIMARY KEY,
    order_id        bigint NOT NULL REFERENCES order_company(order_id),
    emp_id          bigint NOT NULL REFERENCES emp_person(emp_id),
    emp_status_code text,
    cancel_date     timestamp
);

-- Newest students first, so that BiodataSiswaList's LIMIT 100 keeps the latest.
CREATE VIEW v_siswa_list AS
SELECT emp.emp_id, emp.emp_name, emp.sex, emp.dob,
       date_part('year', age(emp.dob)) || ' Thn ' || date_part('month', age(emp.dob)) || ' Bln' AS umur,
       date_part('year', age(emp.dob)) AS umur_tahun,
       emp.birth_place, emp.agama_id, agm.agama_desc_indo, addr.city, addr.address_line,
       smr.status_code, stt.status_desc, smr.asal_lpk_id, lpk.nama_lpk, smr.pddk_id, pdk.pddk_desc_indo,
       smr.is_pengalaman_kerja, emp.cancel_date
FROM emp_person emp
INNER JOIN emp_address addr ON emp.emp_id = addr.emp_id
INNER JOIN ms_agama agm ON emp.agama_id = agm.agama_id
INNER JOIN emp_summary smr ON emp.emp_id = smr.emp_id
LEFT JOIN ms_lpk lpk ON smr.asal_lpk_id = lpk.lpk_id
LEFT JOIN ms_emp_status stt ON smr.status_code = stt.status_code
LEFT JOIN ms_pendidikan pdk ON smr.pddk_id = pdk.pddk_id
ORDER BY emp.emp_id DESC;

-- A date sent as text: '' or NULL gives NULL; 'YYYY-MM' means the first of that month.
CREATE FUNCTION emp_text_to_date(p text) RETURNS date AS $$
    SELECT CASE WHEN trim(p) ~ '^\d{4}-\d{1,2}$' THEN (trim(p) || '-01')::date
                ELSE NULLIF(trim(p), '')::date END;
$$ LANGUAGE sql STABLE;

CREATE FUNCTION sp_ms_lpk_addupdate(p_lpk_id integer, p_nama_lpk text, p_alamat text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_nama_lpk), '') = '' THEN
        RETURN 'Nama LPK harus diisi !';
    END IF;
    IF p_lpk_id = 0 THEN
        INSERT INTO ms_lpk (nama_lpk, alamat) VALUES (p_nama_lpk, p_alamat);
    ELSE
        UPDATE ms_lpk SET nama_lpk = p_nama_lpk, alamat = p_alamat
        WHERE lpk_id = p_lpk_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RETURN 'LPK tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_ms_lpk_delete(p_lpk_id integer) RETURNS text AS $$
BEGIN
    UPDATE ms_lpk SET cancel_date = now() WHERE lpk_id = p_lpk_id AND cancel_date IS NULL;
    RETURN CASE WHEN FOUND THEN '' ELSE 'LPK tidak ditemukan !' END;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_ms_company_addupdate(p_company_id integer, p_nama_company text, p_alamat text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_nama_company), '') = '' THEN
        RETURN 'Nama perusahaan harus diisi !';
    END IF;
    IF p_company_id = 0 THEN
        INSERT INTO ms_company (nama_company, alamat) VALUES (p_nama_company, p_alamat);
    ELSE
        UPDATE ms_company SET nama_company = p_nama_company, alamat = p_alamat
        WHERE company_id = p_company_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RETURN 'Perusahaan tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_ms_company_delete(p_company_id integer) RETURNS text AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM order_company WHERE company_id = p_company_id AND cancel_date IS NULL) THEN
        RETURN 'Perusahaan masih memiliki order !';
    END IF;
    UPDATE ms_company SET cancel_date = now() WHERE company_id = p_company_id AND cancel_date IS NULL;
    RETURN CASE WHEN FOUND THEN '' ELSE 'Perusahaan tidak ditemukan !' END;
END;
$$ LANGUAGE plpgsql;

-- Returns the student's emp_id; the caller unboxes it, so a refusal is an exception.
CREATE FUNCTION sp_emp_person_addupdate(p_emp_id bigint, p_emp_name text, p_emp_name_jpn text, p_sex text,
        p_dob text, p_birth_place text, p_birth_place_jpn text, p_status_nikah_id integer,
        p_agama_id integer, p_hobi_kategori text, p_hobi_jenis text) RETURNS bigint AS $$
DECLARE
    v_id bigint := p_emp_id;
BEGIN
    IF COALESCE(trim(p_emp_name), '') = '' THEN
        RAISE EXCEPTION 'Nama siswa harus diisi !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_agama WHERE agama_id = p_agama_id) THEN
        RAISE EXCEPTION 'Agama belum dipilih !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_status_nikah WHERE status_id = p_status_nikah_id) THEN
        RAISE EXCEPTION 'Status nikah belum dipilih !';
    END IF;
    IF p_emp_id = 0 THEN
        INSERT INTO emp_person (emp_name, emp_name_jpn, sex, dob, birth_place, birth_place_jpn,
                                status_nikah_id, agama_id, hobi_kategori, hobi_jenis)
        VALUES (p_emp_name, p_emp_name_jpn, p_sex, emp_text_to_date(p_dob), p_birth_place, p_birth_place_jpn,
                p_status_nikah_id, p_agama_id, p_hobi_kategori, p_hobi_jenis)
        RETURNING emp_id INTO v_id;
    ELSE
        UPDATE emp_person SET emp_name = p_emp_name, emp_name_jpn = p_emp_name_jpn, sex = p_sex,
               dob = emp_text_to_date(p_dob), birth_place = p_birth_place, birth_place_jpn = p_birth_place_jpn,
               status_nikah_id = p_status_nikah_id, agama_id = p_agama_id,
               hobi_kategori = p_hobi_kategori, hobi_jenis = p_hobi_jenis
        WHERE emp_id = p_emp_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Siswa tidak ditemukan !';
        END IF;
    END IF;
    RETURN v_id;
END;
$$ LANGUAGE plpgsql;

-- A NULL email keeps the stored one: the edit form never loads it.
CREATE FUNCTION sp_emp_address_saveupdate(p_emp_id bigint, p_city text, p_address_line text, p_no_hp text,
        p_email text) RETURNS text AS $$
    INSERT INTO emp_address AS a (emp_id, city, address_line, no_hp, email)
    VALUES (p_emp_id, p_city, p_address_line, p_no_hp, p_email)
    ON CONFLICT (emp_id) DO UPDATE SET city = p_city, address_line = p_address_line, no_hp = p_no_hp,
        email = COALESCE(p_email, a.email)
    RETURNING '';
$$ LANGUAGE sql;

CREATE FUNCTION sp_emp_summary_saveupdate_rev1(p_emp_id bigint, p_asal_lpk_id integer, p_pddk_id integer,
        p_last_bhs_jepang_id integer, p_is_pergi_luar_negeri text, p_count_luar_negeri integer,
        p_no_passport text, p_status_code text, p_avg_pretest numeric, p_is_pengalaman_kerja text,
        p_count_keluarga integer, p_merokok_code text) RETURNS text AS $$
    INSERT INTO emp_summary (emp_id, asal_lpk_id, pddk_id, last_bhs_jepang_id, is_pergi_luar_negeri,
        count_luar_negeri, no_passport, status_code, avg_pretest, is_pengalaman_kerja, count_keluarga, merokok_code)
    VALUES (p_emp_id, p_asal_lpk_id, p_pddk_id, p_last_bhs_jepang_id, p_is_pergi_luar_negeri,
        p_count_luar_negeri, p_no_passport, p_status_code, p_avg_pretest, p_is_pengalaman_kerja,
        p_count_keluarga, p_merokok_code)
    ON CONFLICT (emp_id) DO UPDATE SET asal_lpk_id = p_asal_lpk_id, pddk_id = p_pddk_id,
        last_bhs_jepang_id = p_last_bhs_jepang_id, is_pergi_luar_negeri = p_is_pergi_luar_negeri,
        count_luar_negeri = p_count_luar_negeri, no_passport = p_no_passport, status_code = p_status_code,
        avg_pretest = p_avg_pretest, is_pengalaman_kerja = p_is_pengalaman_kerja,
        count_keluarga = p_count_keluarga, merokok_code = p_merokok_code
    RETURNING '';
$$ LANGUAGE sql;

-- The photo is left as it is.
CREATE FUNCTION sp_emp_fisik_addupdate_rev1(p_emp_id bigint, p_mata_kanan numeric, p_mata_kiri numeric,
        p_tinggi_badan numeric, p_berat_badan numeric, p_uk_pgg numeric, p_uk_sepatu numeric,
        p_gol_darah text, p_is_kriminal text, p_tangan_code text, p_is_lemah_warna text) RETURNS text AS $$
    INSERT INTO emp_fisik (emp_id, mata_kanan, mata_kiri, tinggi_badan, berat_badan, uk_pgg, uk_sepatu,
        gol_darah, is_kriminal, tangan_code, is_lemah_warna)
    VALUES (p_emp_id, p_mata_kanan, p_mata_kiri, p_tinggi_badan, p_berat_badan, p_uk_pgg, p_uk_sepatu,
        p_gol_darah, p_is_kriminal, p_tangan_code, p_is_lemah_warna)
    ON CONFLICT (emp_id) DO UPDATE SET mata_kanan = p_mata_kanan, mata_kiri = p_mata_kiri,
        tinggi_badan = p_tinggi_badan, berat_badan = p_berat_badan, uk_pgg = p_uk_pgg, uk_sepatu = p_uk_sepatu,
        gol_darah = p_gol_darah, is_kriminal = p_is_kriminal, tangan_code = p_tangan_code,
        is_lemah_warna = p_is_lemah_warna
    RETURNING '';
$$ LANGUAGE sql;

-- One score per student, date and test type; the student's average follows the scores.
CREATE FUNCTION sp_pretest_nilai_addupdate(p_emp_id bigint, p_test_date text, p_test_type_code text,
        p_jml_soal integer, p_benar integer, p_salah integer, p_presentase integer) RETURNS text AS $$
BEGIN
    INSERT INTO pretest_nilai (emp_id, test_date, test_type_code, jml_soal, benar, salah, presentase)
    VALUES (p_emp_id, COALESCE(emp_text_to_date(p_test_date), current_date), p_test_type_code,
            p_jml_soal, p_benar, p_salah, p_presentase)
    ON CONFLICT (emp_id, test_date, test_type_code) DO UPDATE SET jml_soal = p_jml_soal, benar = p_benar,
        salah = p_salah, presentase = p_presentase;
    UPDATE emp_summary SET avg_pretest = (SELECT round(avg(presentase), 2) FROM pretest_nilai
                                          WHERE emp_id = p_emp_id)
    WHERE emp_id = p_emp_id;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_order_company_addupdate(p_order_id bigint, p_company_id integer, p_comments text,
        p_emp_needs_count integer) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_company WHERE company_id = p_company_id AND cancel_date IS NULL) THEN
        RETURN 'Perusahaan tidak ditemukan !';
    END IF;
    IF p_order_id = 0 THEN
        INSERT INTO order_company (company_id, comments, emp_needs_count)
        VALUES (p_company_id, p_comments, p_emp_needs_count);
    ELSE
        UPDATE order_company SET company_id = p_company_id, comments = p_comments,
                                 emp_needs_count = p_emp_needs_count
        WHERE order_id = p_order_id AND cancel_date IS NULL;
        IF NOT FOUND THEN
            RETURN 'Order tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Cancels the order's students with it: the detail queries check only the detail row.
CREATE FUNCTION sp_order_company_delete(p_order_id bigint) RETURNS text AS $$
BEGIN
    UPDATE order_company SET cancel_date = now() WHERE order_id = p_order_id AND cancel_date IS NULL;
    IF NOT FOUND THEN
        RETURN 'Order tidak ditemukan !';
    END IF;
    UPDATE order_company_details SET cancel_date = now() WHERE order_id = p_order_id AND cancel_date IS NULL;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_order_company_detail_add(p_order_id bigint, p_emp_id bigint, p_emp_status_code text)
        RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM order_company WHERE order_id = p_order_id AND cancel_date IS NULL) THEN
        RETURN 'Order tidak ditemukan !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM emp_person WHERE emp_id = p_emp_id AND cancel_date IS NULL) THEN
        RETURN 'Siswa tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM order_company_details
               WHERE order_id = p_order_id AND emp_id = p_emp_id AND cancel_date IS NULL) THEN
        RETURN 'Siswa sudah ada di order ini !';
    END IF;
    INSERT INTO order_company_details (order_id, emp_id, emp_status_code)
    VALUES (p_order_id, p_emp_id, p_emp_status_code);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_order_company_detail_delete(p_id bigint, p_order_id bigint, p_emp_id bigint) RETURNS text AS $$
BEGIN
    UPDATE order_company_details SET cancel_date = now()
    WHERE id = p_id AND order_id = p_order_id AND emp_id = p_emp_id AND cancel_date IS NULL;
    RETURN CASE WHEN FOUND THEN '' ELSE 'Data siswa di order tidak ditemukan !' END;
END;
$$ LANGUAGE plpgsql;
