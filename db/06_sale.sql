-- Sales: sale header and lines, their invoice (table in 05), shipments, invoice prints, line revisions,
-- discount changes and the older sale-return tables.
-- invoice_balance = total_price - discount + charge_amount - total_retur - total_paid.

CREATE TABLE sales (
    sale_id     bigserial PRIMARY KEY,
    sale_no     varchar(50) NOT NULL UNIQUE,
    customer_id integer NOT NULL REFERENCES ms_customer(customer_id),
    sale_date   date NOT NULL,
    total_price numeric NOT NULL DEFAULT 0,
    create_by   integer,
    create_at   timestamp NOT NULL DEFAULT now()
);

CREATE TABLE sale_product (
    sale_product_id bigserial PRIMARY KEY,
    sale_id         bigint NOT NULL REFERENCES sales(sale_id),
    product_id      integer NOT NULL REFERENCES ms_product(product_id),
    qty             numeric NOT NULL,
    unit_price      numeric NOT NULL DEFAULT 0,
    hpp_unit_cost   numeric NOT NULL DEFAULT 0,
    hpp_unit_real   numeric NOT NULL DEFAULT 0,
    total_price     numeric NOT NULL DEFAULT 0,
    total_hpp       numeric NOT NULL DEFAULT 0,
    total_hpp_real  numeric NOT NULL DEFAULT 0,
    qty_retur       numeric NOT NULL DEFAULT 0,
    remarks         text
);
CREATE INDEX sale_product_sale_id ON sale_product(sale_id);

-- One live shipment per sale: sp_shipment_add updates it in place.
CREATE TABLE shipments (
    shipment_id      bigserial PRIMARY KEY,
    sale_id          bigint NOT NULL REFERENCES sales(sale_id),
    invoice_id       bigint REFERENCES invoice(invoice_id),
    tracking_no      varchar(20) NOT NULL,
    shipment_date    date NOT NULL DEFAULT CURRENT_DATE,
    vehicle_desc     varchar(100),
    vehicle_nopol    varchar(20),
    driver_name      varchar(100),
    driver_mobile_no varchar(50),
    create_by        integer,
    create_at        timestamp NOT NULL DEFAULT now(),
    cancel_date      timestamp
);
CREATE UNIQUE INDEX shipments_live ON shipments(sale_id) WHERE cancel_date IS NULL;

CREATE TABLE invoice_print_log (
    print_log_id bigserial PRIMARY KEY,
    invoice_id   bigint NOT NULL REFERENCES invoice(invoice_id),
    print_by     integer,
    remarks      text,
    print_at     timestamp NOT NULL DEFAULT now()
);
CREATE INDEX invoice_print_log_invoice_id ON invoice_print_log(invoice_id);

-- Revisions of posted sale lines (INSERT adds a line, DELETE removes one).
CREATE TABLE sale_product_log (
    log_id           bigserial PRIMARY KEY,
    sale_product_id  bigint NOT NULL,
    sale_id          bigint NOT NULL REFERENCES sales(sale_id),
    product_id       integer NOT NULL,
    qty              numeric NOT NULL,
    unit_price       numeric NOT NULL,
    hpp_unit_cost    numeric NOT NULL,
    revisi_type_code varchar(10) NOT NULL,
    create_by        integer,
    create_at        timestamp NOT NULL DEFAULT now()
);

CREATE TABLE invoice_discount_log (
    log_id        bigserial PRIMARY KEY,
    invoice_id    bigint NOT NULL REFERENCES invoice(invoice_id),
    from_discount numeric NOT NULL,
    to_discount   numeric NOT NULL,
    create_by     integer,
    create_at     timestamp NOT NULL DEFAULT now()
);

-- The older sale-return path (SaleService.SaleReturnAdd); goods come back into warehouse C1.
CREATE TABLE sale_return (
    sale_return_id bigserial PRIMARY KEY,
    sale_return_no varchar(20) NOT NULL UNIQUE,
    sale_id        bigint NOT NULL REFERENCES sales(sale_id),
    return_date    date NOT NULL,
    total          numeric NOT NULL DEFAULT 0,
    is_tunai       varchar(1) NOT NULL DEFAULT 'N',
    remarks        text,
    create_at      timestamp NOT NULL DEFAULT now()
);

CREATE TABLE sale_return_item (
    sale_return_item_id bigserial PRIMARY KEY,
    sale_return_id      bigint NOT NULL REFERENCES sale_return(sale_return_id),
    product_id          integer NOT NULL REFERENCES ms_product(product_id),
    qty                 numeric NOT NULL,
    unit_price          numeric NOT NULL DEFAULT 0,
    amount_apply        numeric NOT NULL DEFAULT 0
);

-- Sale header, read as (sale_id bigint, message varchar); a message refuses.
CREATE FUNCTION sp_sale_add(p_sale_no text, p_customer_id integer, p_sale_date text, p_total_price numeric,
        p_create_by integer) RETURNS record AS $$
DECLARE
    v_id bigint;
    r record;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM ms_customer WHERE customer_id = p_customer_id) THEN
        SELECT 0::bigint, 'Customer tidak ditemukan !'::varchar INTO r;
        RETURN r;
    END IF;
    IF EXISTS (SELECT 1 FROM sales WHERE sale_no = p_sale_no) THEN
        SELECT 0::bigint, format('No penjualan %s sudah ada !', p_sale_no)::varchar INTO r;
        RETURN r;
    END IF;
    INSERT INTO sales (sale_no, customer_id, sale_date, total_price, create_by)
    VALUES (p_sale_no, p_customer_id, p_sale_date::date, COALESCE(p_total_price, 0), p_create_by)
    RETURNING sale_id INTO v_id;
    SELECT v_id, ''::varchar INTO r;
    RETURN r;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_sale_item_add_rev1(p_sale_id bigint, p_product_id integer, p_qty numeric, p_unit_price numeric,
        p_unit_hpp numeric, p_unit_hpp_real numeric, p_total_price numeric, p_total_hpp numeric,
        p_total_hpp_real numeric) RETURNS bigint AS $$
DECLARE
    v_id bigint;
BEGIN
    -- The stock movement carries the qty as a whole number, so the line must too.
    IF COALESCE(p_qty, 0) <= 0 OR p_qty <> trunc(p_qty) THEN
        RAISE EXCEPTION 'Qty penjualan harus bilangan bulat lebih dari 0 !';
    END IF;
    INSERT INTO sale_product (sale_id, product_id, qty, unit_price, hpp_unit_cost, hpp_unit_real, total_price,
                              total_hpp, total_hpp_real)
    VALUES (p_sale_id, p_product_id, p_qty, COALESCE(p_unit_price, 0), COALESCE(p_unit_hpp, 0),
            COALESCE(p_unit_hpp_real, 0), COALESCE(p_total_price, 0), COALESCE(p_total_hpp, 0),
            COALESCE(p_total_hpp_real, 0))
    RETURNING sale_product_id INTO v_id;
    RETURN v_id;
END;
$$ LANGUAGE plpgsql;

-- The sale's invoice (p_invoice_id is always 0: a new one); the DAO does not check the result, so refusals raise.
CREATE FUNCTION sp_invoice_add(p_invoice_id integer, p_invoice_no text, p_sale_id bigint, p_invoice_date text,
        p_status_type_code text, p_due_date text, p_total_price numeric, p_discount numeric, p_charge_amount numeric,
        p_remarks text, p_salesman_id integer) RETURNS bigint AS $$
DECLARE
    v_id bigint;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM sales WHERE sale_id = p_sale_id) THEN
        RAISE EXCEPTION 'Penjualan tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM invoice WHERE sale_id = p_sale_id) THEN
        RAISE EXCEPTION 'Invoice penjualan ini sudah ada !';
    END IF;
    INSERT INTO invoice (invoice_no, sale_id, invoice_date, due_date, status_type_code, total_price, discount,
                         charge_amount, invoice_balance, remarks, salesman_id)
    VALUES (p_invoice_no, p_sale_id, p_invoice_date::date, NULLIF(p_due_date, '')::date, p_status_type_code,
            COALESCE(p_total_price, 0), COALESCE(p_discount, 0), COALESCE(p_charge_amount, 0),
            COALESCE(p_total_price, 0) - COALESCE(p_discount, 0) + COALESCE(p_charge_amount, 0),
            p_remarks, NULLIF(p_salesman_id, 0))
    RETURNING invoice_id INTO v_id;
    RETURN v_id;
END;
$$ LANGUAGE plpgsql;

-- Adds the sale's shipment, or updates its live one.
CREATE FUNCTION sp_shipment_add(p_sale_id bigint, p_invoice_id bigint, p_tracking_no text, p_shipment_date text,
        p_vehicle_desc text, p_vehicle_nopol text, p_driver_name text, p_driver_mobile_no text,
        p_create_by integer) RETURNS text AS $$
DECLARE
    v_invoice_id bigint;
BEGIN
    SELECT invoice_id INTO v_invoice_id FROM invoice WHERE sale_id = p_sale_id;
    IF NOT FOUND THEN
        RETURN 'Penjualan tidak ditemukan !';
    END IF;
    IF COALESCE(trim(p_tracking_no), '') = '' THEN
        RETURN 'No surat jalan harus diisi !';
    END IF;
    UPDATE shipments SET tracking_no = p_tracking_no,
                         shipment_date = COALESCE(NULLIF(p_shipment_date, '')::date, CURRENT_DATE),
                         vehicle_desc = p_vehicle_desc, vehicle_nopol = p_vehicle_nopol, driver_name = p_driver_name,
                         driver_mobile_no = p_driver_mobile_no, create_by = p_create_by
    WHERE sale_id = p_sale_id AND cancel_date IS NULL;
    IF NOT FOUND THEN
        INSERT INTO shipments (sale_id, invoice_id, tracking_no, shipment_date, vehicle_desc, vehicle_nopol,
                               driver_name, driver_mobile_no, create_by)
        VALUES (p_sale_id, v_invoice_id, p_tracking_no, COALESCE(NULLIF(p_shipment_date, '')::date, CURRENT_DATE),
                p_vehicle_desc, p_vehicle_nopol, p_driver_name, p_driver_mobile_no, p_create_by);
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Logs one print and returns the invoice's number of prints.
CREATE FUNCTION sp_invoice_print_log_add(p_invoice_id bigint, p_print_by integer, p_remarks text)
RETURNS integer AS $$
    INSERT INTO invoice_print_log (invoice_id, print_by, remarks) VALUES (p_invoice_id, p_print_by, p_remarks);
    SELECT count(*)::integer FROM invoice_print_log WHERE invoice_id = p_invoice_id;
$$ LANGUAGE sql;

-- Revision of a posted sale: INSERT adds a line, DELETE removes line p_sale_product_id (its qty must match).
-- The caller moves the stock and then calls sp_invoice_sale_change.
CREATE FUNCTION sp_sale_product_log_add(p_sale_product_id bigint, p_sale_id bigint, p_product_id integer,
        p_qty integer, p_unit_price numeric, p_hpp_unit_cost numeric, p_revisi_type_code text,
        p_create_by integer) RETURNS text AS $$
DECLARE
    v_line sale_product%ROWTYPE;
    v_id bigint := p_sale_product_id;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM sales WHERE sale_id = p_sale_id) THEN
        RETURN 'Penjualan tidak ditemukan !';
    END IF;
    IF p_revisi_type_code = 'INSERT' THEN
        IF COALESCE(p_qty, 0) <= 0 THEN
            RETURN 'Qty revisi harus lebih dari 0 !';
        END IF;
        IF NOT EXISTS (SELECT 1 FROM ms_product WHERE product_id = p_product_id) THEN
            RETURN 'Produk tidak ditemukan !';
        END IF;
        INSERT INTO sale_product (sale_id, product_id, qty, unit_price, hpp_unit_cost, hpp_unit_real, total_price,
                                  total_hpp, total_hpp_real)
        SELECT p_sale_id, p_product_id, p_qty, p_unit_price, p_hpp_unit_cost, hpp_unit_real, p_qty * p_unit_price,
               p_qty * p_hpp_unit_cost, p_qty * hpp_unit_real
        FROM ms_product WHERE product_id = p_product_id
        RETURNING sale_product_id INTO v_id;
    ELSIF p_revisi_type_code = 'DELETE' THEN
        SELECT * INTO v_line FROM sale_product
        WHERE sale_product_id = p_sale_product_id AND sale_id = p_sale_id AND product_id = p_product_id FOR UPDATE;
        IF NOT FOUND OR v_line.qty <> p_qty THEN
            RETURN 'Data revisi tidak sama dengan data penjualan !';
        END IF;
        IF v_line.qty_retur > 0 THEN
            RETURN 'Item penjualan sudah diretur, tidak bisa dihapus !';
        END IF;
        DELETE FROM sale_product WHERE sale_product_id = p_sale_product_id;
    ELSE
        RETURN 'Jenis revisi ' || COALESCE(p_revisi_type_code, '') || ' tidak dikenal !';
    END IF;
    INSERT INTO sale_product_log (sale_product_id, sale_id, product_id, qty, unit_price, hpp_unit_cost,
                                  revisi_type_code, create_by)
    VALUES (v_id, p_sale_id, p_product_id, p_qty, COALESCE(p_unit_price, 0), COALESCE(p_hpp_unit_cost, 0),
            p_revisi_type_code, p_create_by);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Sale and invoice totals again from the sale's lines.
CREATE FUNCTION sp_invoice_sale_change(p_invoice_id bigint, p_sale_id bigint) RETURNS text AS $$
DECLARE
    v_total numeric := (SELECT COALESCE(sum(total_price), 0) FROM sale_product WHERE sale_id = p_sale_id);
BEGIN
    UPDATE invoice SET total_price = v_total,
                       invoice_balance = v_total - discount + charge_amount - total_retur - total_paid
    WHERE invoice_id = p_invoice_id AND sale_id = p_sale_id;
    IF NOT FOUND THEN
        RETURN 'Invoice penjualan tidak ditemukan !';
    END IF;
    UPDATE sales SET total_price = v_total WHERE sale_id = p_sale_id;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION sp_invoice_discount_change(p_invoice_id bigint, p_discount numeric, p_create_by integer)
RETURNS text AS $$
DECLARE
    v_inv invoice%ROWTYPE;
BEGIN
    SELECT * INTO v_inv FROM invoice WHERE invoice_id = p_invoice_id AND sale_id IS NOT NULL FOR UPDATE;
    IF NOT FOUND THEN
        RETURN 'Invoice penjualan tidak ditemukan !';
    END IF;
    IF COALESCE(p_discount, -1) < 0 OR p_discount > v_inv.total_price + v_inv.charge_amount THEN
        RETURN 'Diskon tidak valid !';
    END IF;
    UPDATE invoice SET discount = p_discount,
                       invoice_balance = total_price - p_discount + charge_amount - total_retur - total_paid
    WHERE invoice_id = p_invoice_id;
    INSERT INTO invoice_discount_log (invoice_id, from_discount, to_discount, create_by)
    VALUES (p_invoice_id, v_inv.discount, p_discount, p_create_by);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Older sale return: header; the DAO reads the id, so refusals raise.
CREATE FUNCTION proc_sale_return_add(p_sale_id bigint, p_return_date text, p_return_no text, p_total numeric,
        p_is_tunai text, p_remarks text) RETURNS bigint AS $$
    INSERT INTO sale_return (sale_return_no, sale_id, return_date, total, is_tunai, remarks)
    VALUES (p_return_no, p_sale_id, COALESCE(NULLIF(p_return_date, '')::date, CURRENT_DATE), COALESCE(p_total, 0),
            p_is_tunai, p_remarks)
    RETURNING sale_return_id;
$$ LANGUAGE sql;

-- '' when the sale still holds that qty of the product (sold less already returned).
CREATE FUNCTION proc_sale_return_cek_qty(p_sale_id bigint, p_product_id integer, p_product_name text,
        p_qty numeric) RETURNS text AS $$
DECLARE
    v_sisa numeric;
BEGIN
    SELECT COALESCE(sum(qty - qty_retur), 0) INTO v_sisa FROM sale_product
    WHERE sale_id = p_sale_id AND product_id = p_product_id;
    IF COALESCE(p_qty, 0) <= 0 OR p_qty > v_sisa THEN
        RETURN format('Qty retur %s tidak valid, sisa penjualan %s !', p_product_name, v_sisa);
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- The return line, and its qty counted as returned on the sale lines (first line with room first).
CREATE FUNCTION proc_sale_return_item_add(p_return_id bigint, p_product_id integer, p_qty numeric,
        p_unit_price numeric, p_amount_apply numeric) RETURNS void AS $$
DECLARE
    v_left numeric := p_qty;
    v_take numeric;
    l record;
BEGIN
    INSERT INTO sale_return_item (sale_return_id, product_id, qty, unit_price, amount_apply)
    VALUES (p_return_id, p_product_id, p_qty, COALESCE(p_unit_price, 0), COALESCE(p_amount_apply, 0));
    FOR l IN SELECT sp.sale_product_id, sp.qty - sp.qty_retur AS room
             FROM sale_product sp JOIN sale_return sr ON sr.sale_id = sp.sale_id
             WHERE sr.sale_return_id = p_return_id AND sp.product_id = p_product_id AND sp.qty > sp.qty_retur
             ORDER BY sp.sale_product_id FOR UPDATE OF sp LOOP
        EXIT WHEN v_left <= 0;
        v_take := least(v_left, l.room);
        UPDATE sale_product SET qty_retur = qty_retur + v_take WHERE sale_product_id = l.sale_product_id;
        v_left := v_left - v_take;
    END LOOP;
    IF v_left > 0 THEN
        RAISE EXCEPTION 'Qty retur melebihi sisa penjualan !';
    END IF;
END;
$$ LANGUAGE plpgsql;

-- What goes back to stock for a returned product: the source product(s) of an active conversion into it
-- (qty / qty_convert), else the product itself; each with its unit cost.
CREATE FUNCTION proc_sale_item_merge_convert(p_product_id integer, p_qty numeric)
RETURNS TABLE (product_id integer, qty numeric, unit_price numeric) AS $$
    SELECT pc.from_product_id, p_qty / pc.qty_convert, pd.hpp_unit_cost
    FROM product_conversi pc JOIN ms_product pd ON pd.product_id = pc.from_product_id
    WHERE pc.to_product_id = p_product_id AND pc.thru_date IS NULL
    UNION ALL
    SELECT pd.product_id, p_qty, pd.hpp_unit_cost
    FROM ms_product pd
    WHERE pd.product_id = p_product_id
      AND NOT EXISTS (SELECT 1 FROM product_conversi pc WHERE pc.to_product_id = p_product_id AND pc.thru_date IS NULL);
$$ LANGUAGE sql;

-- A cash return set against the sale's invoice: total_retur up, balance down.
CREATE FUNCTION proc_invoice_update_return_sale(p_invoice_id bigint, p_amount numeric) RETURNS text AS $$
BEGIN
    UPDATE invoice SET total_retur = total_retur + COALESCE(p_amount, 0),
                       invoice_balance = total_price - discount + charge_amount - (total_retur + COALESCE(p_amount, 0))
                                         - total_paid
    WHERE invoice_id = p_invoice_id AND sale_id IS NOT NULL;
    IF NOT FOUND THEN
        RETURN 'Invoice penjualan tidak ditemukan !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
