-- Products: types, units, product master, warehouses, stock per warehouse, stock movements, opening
-- stock, selling prices, quantity price levels, conversions. ms_* are the base tables; product,
-- product_type, uom and inventory_items are the second names the older queries use (plain views).

CREATE TABLE ms_product_type (
    product_type_code varchar PRIMARY KEY,
    product_type_desc varchar
);

CREATE VIEW product_type AS
    SELECT product_type_code, product_type_desc FROM ms_product_type;

CREATE TABLE ms_uom (
    uom_id   serial PRIMARY KEY,
    uom_name varchar NOT NULL
);

CREATE VIEW uom AS
    SELECT uom_id AS uom_code, uom_name AS description FROM ms_uom;

CREATE TABLE ms_product (
    product_id        serial PRIMARY KEY,
    product_sku       varchar NOT NULL UNIQUE,
    product_name      varchar NOT NULL,
    product_type_code varchar NOT NULL REFERENCES ms_product_type(product_type_code),
    product_desc      varchar,
    uom_id            integer NOT NULL REFERENCES ms_uom(uom_id),
    price             numeric(18,2) NOT NULL DEFAULT 0,
    price_grosir      numeric(18,2) NOT NULL DEFAULT 0,
    price_retail      numeric(18,2) NOT NULL DEFAULT 0,
    hpp_unit_cost     numeric(18,2) NOT NULL DEFAULT 0,
    hpp_unit_real     numeric(18,2) NOT NULL DEFAULT 0,
    stock_min         integer NOT NULL DEFAULT 0,
    barcode_no        varchar,
    create_at         timestamp NOT NULL DEFAULT now(),
    cancel_date       timestamp
);

CREATE VIEW product AS
    SELECT product_id, product_sku AS product_code, product_name, price AS product_price,
           hpp_unit_cost AS unit_price_stok, uom_id AS uom_code, barcode_no
    FROM ms_product;

CREATE TABLE ms_gudang (
    gudang_code varchar PRIMARY KEY CHECK (gudang_code <> ''),
    gudang_name varchar NOT NULL
);

INSERT INTO ms_gudang (gudang_code, gudang_name) VALUES ('GST', 'Gudang Toko'), ('C1', 'Gudang C1');

CREATE TABLE product_inventory (
    product_id  integer NOT NULL REFERENCES ms_product(product_id),
    gudang_code varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    qty_stock   numeric(18,2) NOT NULL DEFAULT 0,
    PRIMARY KEY (product_id, gudang_code)
);

CREATE VIEW inventory_items AS
    SELECT product_id, gudang_code, qty_stock AS qty_on_hand FROM product_inventory WHERE gudang_code = 'GST';

CREATE TABLE trans_type (
    trans_type_code varchar PRIMARY KEY,
    trans_type_desc varchar NOT NULL
);

INSERT INTO trans_type (trans_type_code, trans_type_desc) VALUES
    ('BELI', 'Pembelian'), ('RTBL', 'Retur pembelian'), ('JUAL', 'Penjualan'),
    ('JUALREV', 'Revisi penjualan'), ('RTJL', 'Retur penjualan'), ('RTCH', 'Koreksi retur penjualan'),
    ('MTSI', 'Mutasi antar gudang'), ('ADJT', 'Penyesuaian stok'), ('INIT', 'Stok awal');

CREATE TABLE trans_mutasi (
    trans_mutasi_id bigserial PRIMARY KEY,
    trans_date      date NOT NULL,
    io_flag         varchar(1) NOT NULL CHECK (io_flag IN ('I', 'O')),
    gudang_code     varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    trans_type_code varchar NOT NULL REFERENCES trans_type(trans_type_code),
    ref_trans_id    bigint,
    product_id      integer NOT NULL REFERENCES ms_product(product_id),
    qty             integer NOT NULL,
    unit_cost       numeric(18,2) NOT NULL DEFAULT 0,
    total_cost      numeric(18,2) NOT NULL DEFAULT 0,
    create_at       timestamp NOT NULL DEFAULT now()
);

-- Opening stock ('INIT', one per product); other adjust types may share the table.
CREATE TABLE inventory_item_variance (
    variance_id bigserial PRIMARY KEY,
    product_id  integer NOT NULL REFERENCES ms_product(product_id),
    gudang_code varchar NOT NULL REFERENCES ms_gudang(gudang_code),
    qty         numeric(18,2) NOT NULL,
    adjust_type varchar NOT NULL,
    create_at   timestamp NOT NULL DEFAULT now()
);
CREATE UNIQUE INDEX inventory_item_variance_init ON inventory_item_variance (product_id) WHERE adjust_type = 'INIT';

-- Unit-cost ledger: trans_type PCS/PCR/SLS/SLR (StokPriceType) or INIT; is_init = 'Y' marks the opening cost.
CREATE TABLE product_stok_price (
    product_price_id bigserial PRIMARY KEY,
    product_id       integer NOT NULL REFERENCES ms_product(product_id),
    trans_type       varchar NOT NULL,
    qty              numeric(18,2) NOT NULL DEFAULT 0,
    unit_price       numeric(18,2) NOT NULL DEFAULT 0,
    unit_price_saldo numeric(18,2) NOT NULL DEFAULT 0,
    is_init          varchar(1) NOT NULL DEFAULT 'N',
    create_at        timestamp NOT NULL DEFAULT now()
);

-- discount_price is the amount per unit; discount, its percentage of product_price, follows both.
CREATE TABLE product_price_level (
    id                  bigserial PRIMARY KEY,
    product_id          integer NOT NULL REFERENCES ms_product(product_id),
    price_date          timestamp NOT NULL DEFAULT now(),
    qty_level           integer NOT NULL,
    product_price       numeric(18,2) NOT NULL,
    discount            numeric(18,2) GENERATED ALWAYS AS (round(discount_price * 100 / NULLIF(product_price, 0), 2)) STORED,
    discount_price      numeric(18,2) NOT NULL DEFAULT 0,
    product_price_final numeric(18,2) NOT NULL,
    UNIQUE (product_id, qty_level)
);

-- One from-unit of from_product is qty_convert units of to_product; thru_date set = ended.
CREATE TABLE product_conversi (
    id_conversi     serial PRIMARY KEY,
    from_product_id integer NOT NULL REFERENCES ms_product(product_id),
    to_product_id   integer NOT NULL REFERENCES ms_product(product_id),
    qty_convert     numeric(18,4) NOT NULL,
    from_date       timestamp NOT NULL DEFAULT now(),
    thru_date       timestamp
);
CREATE UNIQUE INDEX product_conversi_active ON product_conversi (from_product_id, to_product_id) WHERE thru_date IS NULL;

-- Stock change of a product in a warehouse by a signed qty; '' or the refusal.
CREATE FUNCTION sp_inventory_item_update(p_product_id integer, p_gudang_code text, p_qty numeric)
RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id) THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_gudang WHERE gudang_code = p_gudang_code) THEN
        RETURN 'Gudang ' || COALESCE(p_gudang_code, '') || ' tidak ditemukan !';
    END IF;
    IF p_qty < 0 THEN
        UPDATE product_inventory SET qty_stock = qty_stock + p_qty
        WHERE product_id = p_product_id AND gudang_code = p_gudang_code AND qty_stock + p_qty >= 0;
        IF NOT FOUND THEN
            RETURN 'Stok ' || (SELECT product_sku FROM ms_product WHERE product_id = p_product_id)
                || ' di gudang ' || p_gudang_code || ' tidak mencukupi !';
        END IF;
    ELSE
        INSERT INTO product_inventory AS pi (product_id, gudang_code, qty_stock)
        VALUES (p_product_id, p_gudang_code, p_qty)
        ON CONFLICT (product_id, gudang_code) DO UPDATE SET qty_stock = pi.qty_stock + p_qty;
    END IF;
    RETURN '';
END $$ LANGUAGE plpgsql;

-- One movement row (qty unsigned, direction in io_flag); '' or the refusal.
CREATE FUNCTION sp_trans_mutasi_add(p_trans_date text, p_io_flag text, p_gudang_code text,
    p_trans_type_code text, p_ref_trans_id bigint, p_product_id integer, p_qty integer,
    p_unit_cost numeric, p_total_cost numeric) RETURNS text AS $$
BEGIN
    IF p_io_flag IS NULL OR p_io_flag NOT IN ('I', 'O') THEN
        RETURN 'Flag mutasi harus I atau O !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM trans_type WHERE trans_type_code = p_trans_type_code) THEN
        RETURN 'Jenis transaksi ' || COALESCE(p_trans_type_code, '') || ' tidak dikenal !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_gudang WHERE gudang_code = p_gudang_code) THEN
        RETURN 'Gudang ' || COALESCE(p_gudang_code, '') || ' tidak ditemukan !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id) THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    INSERT INTO trans_mutasi (trans_date, io_flag, gudang_code, trans_type_code, ref_trans_id,
                              product_id, qty, unit_cost, total_cost)
    VALUES (COALESCE(p_trans_date::date, current_date), p_io_flag, p_gudang_code, p_trans_type_code,
            p_ref_trans_id, p_product_id, abs(p_qty), COALESCE(p_unit_cost, 0), COALESCE(p_total_cost, 0));
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Product type upsert; the DAO drops the result, so a refusal raises.
CREATE FUNCTION proc_producttype_addupdate(p_code text, p_desc text) RETURNS void AS $$
BEGIN
    IF COALESCE(trim(p_code), '') = '' OR p_code = 'AAA' THEN
        RAISE EXCEPTION 'Kode jenis produk tidak valid !';
    END IF;
    INSERT INTO ms_product_type (product_type_code, product_type_desc) VALUES (p_code, p_desc)
    ON CONFLICT (product_type_code) DO UPDATE SET product_type_desc = EXCLUDED.product_type_desc;
END $$ LANGUAGE plpgsql;

-- true when any product (cancelled ones too) still uses the type.
CREATE FUNCTION proc_product_isexist_type(p_code text) RETURNS boolean AS $$
    SELECT EXISTS (SELECT 1 FROM ms_product WHERE product_type_code = p_code);
$$ LANGUAGE sql;

-- Insert (p_product_id 0) or update a product; '' or the refusal, checked before writing.
CREATE FUNCTION sp_product_addupdate_rev1(p_product_id integer, p_sku text, p_name text, p_type text,
    p_price numeric, p_price_grosir numeric, p_price_retail numeric, p_hpp numeric, p_uom_id integer,
    p_stok_min integer, p_desc text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_sku), '') = '' THEN RETURN 'Kode produk harus diisi !'; END IF;
    IF COALESCE(trim(p_name), '') = '' THEN RETURN 'Nama produk harus diisi !'; END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_product_type WHERE product_type_code = p_type) THEN
        RETURN 'Jenis produk tidak ditemukan !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM ms_uom WHERE uom_id = p_uom_id) THEN
        RETURN 'Satuan tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM ms_product WHERE product_sku = p_sku AND product_id <> p_product_id) THEN
        RETURN 'Kode produk ' || p_sku || ' sudah digunakan !';
    END IF;
    IF p_product_id = 0 THEN
        INSERT INTO ms_product (product_sku, product_name, product_type_code, product_desc, uom_id, price,
                                price_grosir, price_retail, hpp_unit_cost, stock_min)
        VALUES (p_sku, p_name, p_type, p_desc, p_uom_id, COALESCE(p_price, 0), COALESCE(p_price_grosir, 0),
                COALESCE(p_price_retail, 0), COALESCE(p_hpp, 0), COALESCE(p_stok_min, 0));
    ELSE
        UPDATE ms_product SET product_sku = p_sku, product_name = p_name, product_type_code = p_type,
            product_desc = p_desc, uom_id = p_uom_id, price = COALESCE(p_price, 0),
            price_grosir = COALESCE(p_price_grosir, 0), price_retail = COALESCE(p_price_retail, 0),
            hpp_unit_cost = COALESCE(p_hpp, 0), stock_min = COALESCE(p_stok_min, 0)
        WHERE product_id = p_product_id AND cancel_date IS NULL;
        IF NOT FOUND THEN RETURN 'Produk tidak ditemukan !'; END IF;
    END IF;
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Soft delete; refused while the product has stock in any warehouse.
CREATE FUNCTION proc_product_del(p_product_id integer) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id AND cancel_date IS NULL) THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM product_inventory WHERE product_id = p_product_id AND qty_stock <> 0) THEN
        RETURN 'Produk masih memiliki stok, tidak bisa dihapus !';
    END IF;
    UPDATE ms_product SET cancel_date = now() WHERE product_id = p_product_id;
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Opening stock at GST: the INIT variance row, the opening cost row and the stock with its movement.
CREATE FUNCTION proc_product_stok_init_add(p_product_id integer, p_qty integer, p_hpp numeric)
RETURNS text AS $$
DECLARE
    v_id  bigint;
    v_msg text;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id AND cancel_date IS NULL) THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    IF COALESCE(p_qty, 0) <= 0 OR COALESCE(p_hpp, 0) < 0 THEN
        RETURN 'Qty atau HPP stok awal tidak valid !';
    END IF;
    IF EXISTS (SELECT 1 FROM inventory_item_variance WHERE product_id = p_product_id AND adjust_type = 'INIT') THEN
        RETURN 'Stok awal produk ini sudah pernah diinput !';
    END IF;
    INSERT INTO inventory_item_variance (product_id, gudang_code, qty, adjust_type)
    VALUES (p_product_id, 'GST', p_qty, 'INIT') RETURNING variance_id INTO v_id;
    INSERT INTO product_stok_price (product_id, trans_type, qty, unit_price, unit_price_saldo, is_init)
    VALUES (p_product_id, 'INIT', p_qty, p_hpp, p_hpp, 'Y');
    v_msg := sp_inventory_item_update(p_product_id, 'GST', p_qty);
    IF v_msg <> '' THEN RETURN v_msg; END IF;
    RETURN sp_trans_mutasi_add(current_date::text, 'I', 'GST', 'INIT', v_id, p_product_id, p_qty, p_hpp, p_qty * p_hpp);
END $$ LANGUAGE plpgsql;

-- A quantity price level; called outside a transaction, so it checks before it writes.
CREATE FUNCTION prod_product_price_level_add(p_product_id integer, p_qty_level integer, p_price numeric,
    p_diskon numeric, p_price_final numeric) RETURNS text AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id AND cancel_date IS NULL) THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    IF COALESCE(p_qty_level, 0) <= 0 THEN RETURN 'Qty level harus lebih dari 0 !'; END IF;
    IF COALESCE(p_price, 0) <= 0 OR COALESCE(p_diskon, 0) < 0 OR p_diskon > p_price THEN
        RETURN 'Harga atau diskon tidak valid !';
    END IF;
    IF EXISTS (SELECT 1 FROM product_price_level WHERE product_id = p_product_id AND qty_level = p_qty_level) THEN
        RETURN 'Level harga untuk qty ' || p_qty_level || ' sudah ada !';
    END IF;
    INSERT INTO product_price_level (product_id, qty_level, product_price, discount_price, product_price_final)
    VALUES (p_product_id, p_qty_level, p_price, p_diskon, p_price_final);
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Units: the code is the uom_id as text; a new unit gets the next id. Outside a transaction: checks first.
CREATE FUNCTION proc_uom_add_update(p_kode text, p_nama text, p_is_new boolean) RETURNS text AS $$
DECLARE
    v_id integer := CASE WHEN trim(p_kode) ~ '^[0-9]{1,9}$' THEN trim(p_kode)::integer END;
BEGIN
    IF COALESCE(trim(p_nama), '') = '' THEN RETURN 'Nama satuan harus diisi !'; END IF;
    IF EXISTS (SELECT 1 FROM ms_uom WHERE lower(uom_name) = lower(trim(p_nama))
               AND (p_is_new OR uom_id <> v_id)) THEN
        RETURN 'Satuan ' || trim(p_nama) || ' sudah ada !';
    END IF;
    IF p_is_new THEN
        INSERT INTO ms_uom (uom_name) VALUES (trim(p_nama));
    ELSE
        UPDATE ms_uom SET uom_name = trim(p_nama) WHERE uom_id = v_id;
        IF NOT FOUND THEN RETURN 'Satuan tidak ditemukan !'; END IF;
    END IF;
    RETURN '';
END $$ LANGUAGE plpgsql;

CREATE FUNCTION proc_uom_delete(p_kode text) RETURNS text AS $$
DECLARE
    v_id integer := CASE WHEN trim(p_kode) ~ '^[0-9]{1,9}$' THEN trim(p_kode)::integer END;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_uom WHERE uom_id = v_id) THEN RETURN 'Satuan tidak ditemukan !'; END IF;
    IF EXISTS (SELECT 1 FROM ms_product WHERE uom_id = v_id) THEN
        RETURN 'Satuan masih digunakan produk, tidak bisa dihapus !';
    END IF;
    DELETE FROM ms_uom WHERE uom_id = v_id;
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Add a conversion, or change the qty of the active one for the pair. Outside a transaction: checks first.
CREATE FUNCTION proc_product_conversi_add_update(p_from integer, p_to integer, p_qty numeric, p_is_new boolean)
RETURNS text AS $$
BEGIN
    IF p_from = p_to THEN RETURN 'Produk asal dan tujuan tidak boleh sama !'; END IF;
    IF (SELECT count(*) FROM ms_product WHERE product_id IN (p_from, p_to) AND cancel_date IS NULL) < 2 THEN
        RETURN 'Produk tidak ditemukan !';
    END IF;
    IF COALESCE(p_qty, 0) <= 0 THEN RETURN 'Qty konversi harus lebih dari 0 !'; END IF;
    IF p_is_new THEN
        IF EXISTS (SELECT 1 FROM product_conversi WHERE from_product_id = p_from AND to_product_id = p_to
                   AND thru_date IS NULL) THEN
            RETURN 'Konversi produk ini sudah ada !';
        END IF;
        INSERT INTO product_conversi (from_product_id, to_product_id, qty_convert) VALUES (p_from, p_to, p_qty);
    ELSE
        UPDATE product_conversi SET qty_convert = p_qty
        WHERE from_product_id = p_from AND to_product_id = p_to AND thru_date IS NULL;
        IF NOT FOUND THEN RETURN 'Konversi produk tidak ditemukan !'; END IF;
    END IF;
    RETURN '';
END $$ LANGUAGE plpgsql;
