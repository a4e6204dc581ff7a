-- Stock: warehouse transfers, stock adjustments and their types, expiry batches.
-- The stock itself (product_inventory) moves only through the movements InventoryDao posts
-- (sp_inventory_item_update / sp_trans_mutasi_add); the functions here write headers only.

CREATE TABLE mutasi_barang (
    mutasi_id        bigserial PRIMARY KEY,
    product_id       integer NOT NULL REFERENCES ms_product(product_id),
    from_gudang_code varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    to_gudang_code   varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    qty              integer NOT NULL,
    unit_cost        numeric(18) NOT NULL,
    create_by        integer,
    create_at        timestamp NOT NULL DEFAULT now()
);

-- ref_source: what trans_ref_no must name for this type; NULL = no reference needed.
-- ADJ = an earlier adjustment's number, BELI = a purchase number, JUAL = a sale number.
CREATE TABLE adjust_types (
    adjust_type_code varchar(20) PRIMARY KEY,
    adjust_type_desc varchar(100) NOT NULL,
    ref_source       varchar(10)
);

INSERT INTO adjust_types (adjust_type_code, adjust_type_desc, ref_source) VALUES
    ('OPNM', 'Stok Opname', NULL),
    ('RUSAK', 'Barang Rusak', NULL),
    ('HILANG', 'Barang Hilang', NULL),
    ('EXPIRED', 'Barang Kadaluarsa', NULL),
    ('KOREKSI', 'Koreksi Adjust Stok', 'ADJ'),
    ('KRBELI', 'Koreksi Pembelian', 'BELI'),
    ('KRJUAL', 'Koreksi Penjualan', 'JUAL');

CREATE TABLE adjust_stok (
    adjust_stok_id   bigserial PRIMARY KEY,
    adjust_stok_no   varchar(20) NOT NULL UNIQUE,
    adjust_stok_date timestamp NOT NULL DEFAULT now(),
    product_id       integer NOT NULL REFERENCES ms_product(product_id),
    gudang_code      varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    from_qty         integer NOT NULL,
    to_qty           integer NOT NULL,
    unit_cost        numeric(18) NOT NULL,
    remarks          text,
    create_by        integer,
    adjust_type_code varchar(20) REFERENCES adjust_types(adjust_type_code),
    trans_ref_no     varchar(50)
);

CREATE TABLE inventory_item_batch (
    batch_id       bigserial PRIMARY KEY,
    product_id     integer NOT NULL REFERENCES ms_product(product_id),
    container_code varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    expired_date   date NOT NULL,
    qty_adjust     numeric NOT NULL,
    qty_saldo      numeric NOT NULL,
    create_at      timestamp NOT NULL DEFAULT now(),
    close_date     timestamp
);

-- Transfer header; returns (mutasi_id, unit cost) for the two MTSI legs the DAO posts.
CREATE FUNCTION sp_mutasi_barang_add(p_product_id integer, p_from text, p_to text, p_qty integer,
                                     p_create_by integer) RETURNS record AS $$
DECLARE
    v_cost numeric(18);
    v_id   bigint;
    r      record;
BEGIN
    IF p_qty IS NULL OR p_qty <= 0 THEN
        RAISE EXCEPTION 'Qty mutasi harus lebih dari 0 !';
    END IF;
    IF p_from = p_to THEN
        RAISE EXCEPTION 'Gudang asal dan tujuan tidak boleh sama !';
    END IF;
    SELECT COALESCE(hpp_unit_cost, 0) INTO v_cost FROM ms_product WHERE product_id = p_product_id;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Produk tidak ditemukan !';
    END IF;
    INSERT INTO mutasi_barang (product_id, from_gudang_code, to_gudang_code, qty, unit_cost, create_by)
    VALUES (p_product_id, p_from, p_to, p_qty, v_cost, p_create_by)
    RETURNING mutasi_id INTO v_id;
    SELECT v_id::bigint, v_cost::numeric(18) INTO r;
    RETURN r;
END;
$$ LANGUAGE plpgsql;

-- Adjustment header, numbered ADJ + 8 digits from counter ADJUST_CODE. from_qty must be the
-- warehouse's current stock, so that posting the difference leaves to_qty in stock.
CREATE FUNCTION sp_adjust_stock_addrev1(p_product_id integer, p_gudang text, p_from_qty integer,
                                        p_to_qty integer, p_remarks text, p_create_by integer,
                                        p_type text, p_ref text) RETURNS record AS $$
DECLARE
    v_cost  numeric(18);
    v_stock numeric;
    v_id    bigint;
    r       record;
BEGIN
    IF p_to_qty IS NULL OR p_to_qty < 0 THEN
        RAISE EXCEPTION 'Qty akhir tidak boleh kurang dari 0 !';
    END IF;
    SELECT COALESCE(hpp_unit_cost, 0) INTO v_cost FROM ms_product WHERE product_id = p_product_id;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Produk tidak ditemukan !';
    END IF;
    SELECT qty_stock INTO v_stock FROM product_inventory
    WHERE product_id = p_product_id AND gudang_code = p_gudang FOR UPDATE;
    IF COALESCE(v_stock, 0) <> p_from_qty THEN
        RAISE EXCEPTION 'Qty awal (%) tidak sama dengan stok gudang (%) !', p_from_qty, COALESCE(v_stock, 0);
    END IF;
    INSERT INTO adjust_stok (adjust_stok_no, product_id, gudang_code, from_qty, to_qty, unit_cost,
                             remarks, create_by, adjust_type_code, trans_ref_no)
    VALUES ('ADJ' || lpad(utils_master_counter('ADJUST_CODE')::text, 8, '0'), p_product_id, p_gudang,
            p_from_qty, p_to_qty, v_cost, p_remarks, p_create_by, NULLIF(p_type, ''), NULLIF(p_ref, ''))
    RETURNING adjust_stok_id INTO v_id;
    SELECT v_id::bigint, v_cost::numeric(18) INTO r;
    RETURN r;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_adjust_stock_add(p_product_id integer, p_gudang text, p_from_qty integer,
                                    p_to_qty integer, p_remarks text, p_create_by integer) RETURNS record AS $$
BEGIN
    RETURN sp_adjust_stock_addrev1(p_product_id, p_gudang, p_from_qty, p_to_qty, p_remarks, p_create_by, NULL, NULL);
END;
$$ LANGUAGE plpgsql;

-- '' when the reference suits the adjust type (see adjust_types.ref_source), else the refusal.
CREATE FUNCTION sp_adjust_transref_validate(p_type text, p_ref text) RETURNS text AS $$
DECLARE
    v_src text;
BEGIN
    SELECT ref_source INTO v_src FROM adjust_types WHERE adjust_type_code = p_type;
    IF NOT FOUND THEN
        RETURN 'Jenis adjust tidak dikenal !';
    END IF;
    IF v_src IS NULL THEN
        RETURN '';
    END IF;
    IF COALESCE(trim(p_ref), '') = '' THEN
        RETURN 'No. referensi harus diisi !';
    END IF;
    IF v_src = 'ADJ' THEN
        PERFORM 1 FROM adjust_stok WHERE adjust_stok_no = p_ref;
    ELSIF v_src = 'BELI' THEN
        PERFORM 1 FROM purchase WHERE purchase_no = p_ref;
    ELSE
        PERFORM 1 FROM sales WHERE sale_no = p_ref;
    END IF;
    IF FOUND THEN
        RETURN '';
    END IF;
    RETURN 'No. referensi ' || p_ref || ' tidak ditemukan !';
END;
$$ LANGUAGE plpgsql;

-- container_code holds a warehouse code: a product's open batches there may not exceed that
-- warehouse's stock. Both return '' when they fit.
CREATE FUNCTION proc_inventory_batch_adjust_compare_qty(p_product_id integer, p_container text) RETURNS text AS $$
DECLARE
    v_batch numeric;
    v_stock numeric;
BEGIN
    SELECT COALESCE(sum(qty_saldo), 0) INTO v_batch FROM inventory_item_batch
    WHERE product_id = p_product_id AND container_code = p_container AND close_date IS NULL;
    SELECT COALESCE(sum(qty_stock), 0) INTO v_stock FROM product_inventory
    WHERE product_id = p_product_id AND gudang_code = p_container;
    IF v_batch > v_stock THEN
        RETURN 'Total qty batch (' || v_batch || ') melebihi stok gudang (' || v_stock || ') !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Check before a new batch of p_qty is inserted (called outside a transaction; reads only).
CREATE FUNCTION proc_inventory_batch_adjust_cek(p_product_id integer, p_container text,
                                                p_qty numeric) RETURNS text AS $$
DECLARE
    v_batch numeric;
    v_stock numeric;
BEGIN
    IF COALESCE(p_qty, 0) <= 0 THEN
        RETURN 'Qty Adjust tidak boleh <= 0 (Nol) !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_gudang WHERE gudang_code = p_container) THEN
        RETURN 'Gudang tidak ditemukan !';
    END IF;
    SELECT COALESCE(sum(qty_saldo), 0) + p_qty INTO v_batch FROM inventory_item_batch
    WHERE product_id = p_product_id AND container_code = p_container AND close_date IS NULL;
    SELECT COALESCE(sum(qty_stock), 0) INTO v_stock FROM product_inventory
    WHERE product_id = p_product_id AND gudang_code = p_container;
    IF v_batch > v_stock THEN
        RETURN 'Total qty batch (' || v_batch || ') melebihi stok gudang (' || v_stock || ') !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
