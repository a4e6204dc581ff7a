-- 07 retur: returns of goods on a sale (type JUAL) or on a purchase (any other type), and their corrections.

CREATE TABLE retur_master (
    retur_id        bigserial PRIMARY KEY,
    retur_no        varchar(50) NOT NULL UNIQUE,
    retur_type_code varchar(10) NOT NULL,
    trans_ref_id    bigint NOT NULL,          -- sale_id for JUAL, purchase_id otherwise
    retur_date      date NOT NULL DEFAULT CURRENT_DATE,
    total_price     numeric NOT NULL DEFAULT 0,
    total_hpp       numeric NOT NULL DEFAULT 0,
    invoice_id      bigint REFERENCES invoice (invoice_id),
    invoice_amount  numeric NOT NULL DEFAULT 0, -- the part of total_price credited to the invoice
    create_by       integer,
    create_at       timestamp NOT NULL DEFAULT now()
);
CREATE INDEX retur_master_ref_idx ON retur_master (trans_ref_id, retur_type_code);

CREATE TABLE retur_details (
    retur_detail_id bigserial PRIMARY KEY,
    retur_id        bigint NOT NULL REFERENCES retur_master (retur_id),
    product_id      integer NOT NULL REFERENCES ms_product (product_id),
    line_id         bigint NOT NULL,          -- sale_product_id for JUAL, purchase_product_id otherwise
    qty_retur       integer NOT NULL,
    unit_price      numeric NOT NULL DEFAULT 0,
    unit_hpp        numeric NOT NULL DEFAULT 0
);
CREATE INDEX retur_details_retur_idx ON retur_details (retur_id);

CREATE TABLE retur_change_log (
    retur_change_id bigserial PRIMARY KEY,
    retur_detail_id bigint NOT NULL REFERENCES retur_details (retur_detail_id),
    from_qty        integer NOT NULL,
    to_qty          integer NOT NULL,
    remarks         text,
    create_by       integer,
    create_at       timestamp NOT NULL DEFAULT now()
);

CREATE FUNCTION sp_retur_master_add(p_retur_no text, p_retur_type_code text, p_trans_ref_id bigint,
    p_total_hpp numeric, p_total_price numeric, p_create_by integer) RETURNS bigint AS $$
    INSERT INTO retur_master (retur_no, retur_type_code, trans_ref_id, total_hpp, total_price, create_by)
    VALUES (p_retur_no, p_retur_type_code, p_trans_ref_id, COALESCE(p_total_hpp, 0), COALESCE(p_total_price, 0), p_create_by)
    RETURNING retur_id;
$$ LANGUAGE sql;

-- Takes the quantity from the first line of the product on the sale (JUAL) or purchase that still has room.
CREATE FUNCTION sp_retur_detail_add(p_retur_id bigint, p_trans_ref_id bigint, p_retur_type_code text,
    p_product_id integer, p_qty integer, p_unit_cost numeric, p_unit_price numeric) RETURNS bigint AS $$
DECLARE
    v_line bigint;
    v_id bigint;
BEGIN
    IF p_retur_type_code = 'JUAL' THEN
        SELECT sale_product_id INTO v_line FROM sale_product
        WHERE sale_id = p_trans_ref_id AND product_id = p_product_id
          AND qty - COALESCE(qty_retur, 0) >= p_qty AND p_qty > 0
        ORDER BY sale_product_id LIMIT 1 FOR UPDATE;
        UPDATE sale_product SET qty_retur = COALESCE(qty_retur, 0) + p_qty WHERE sale_product_id = v_line;
    ELSE
        SELECT purchase_product_id INTO v_line FROM purchase_product
        WHERE purchase_id = p_trans_ref_id AND product_id = p_product_id
          AND qty - COALESCE(qty_retur, 0) >= p_qty AND p_qty > 0
        ORDER BY purchase_product_id LIMIT 1 FOR UPDATE;
        UPDATE purchase_product SET qty_retur = COALESCE(qty_retur, 0) + p_qty WHERE purchase_product_id = v_line;
    END IF;
    IF v_line IS NULL THEN
        RAISE EXCEPTION 'Qty retur produk % melebihi qty faktur !',
            (SELECT product_sku FROM ms_product WHERE product_id = p_product_id);
    END IF;
    INSERT INTO retur_details (retur_id, product_id, line_id, qty_retur, unit_price, unit_hpp)
    VALUES (p_retur_id, p_product_id, v_line, p_qty, COALESCE(p_unit_price, 0), COALESCE(p_unit_cost, 0))
    RETURNING retur_detail_id INTO v_id;
    RETURN v_id;
END $$ LANGUAGE plpgsql;

-- Credits a sales return to the sale's invoice; raises when the invoice is not the return's sale's.
CREATE FUNCTION sp_invoice_retur_add_rev1(p_invoice_id bigint, p_retur_id bigint, p_total_price numeric)
RETURNS void AS $$
BEGIN
    UPDATE retur_master rm SET invoice_id = p_invoice_id, invoice_amount = p_total_price
    FROM invoice i
    WHERE rm.retur_id = p_retur_id AND rm.retur_type_code = 'JUAL' AND rm.invoice_id IS NULL
      AND i.invoice_id = p_invoice_id AND i.sale_id = rm.trans_ref_id;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Invoice % tidak sesuai dengan retur %', p_invoice_id, p_retur_id;
    END IF;
    UPDATE invoice SET total_retur = COALESCE(total_retur, 0) + p_total_price,
        invoice_balance = COALESCE(total_price, 0) - COALESCE(discount, 0) + COALESCE(charge_amount, 0)
            - COALESCE(total_retur, 0) - p_total_price - COALESCE(total_paid, 0)
    WHERE invoice_id = p_invoice_id;
END $$ LANGUAGE plpgsql;

-- Corrects the quantity of one sales-return line; the caller moves the stock.
CREATE FUNCTION sp_retur_sale_change(p_retur_detail_id bigint, p_retur_id bigint, p_product_id integer,
    p_from_qty integer, p_to_qty integer, p_remarks text, p_create_by integer) RETURNS text AS $$
DECLARE
    d retur_details%ROWTYPE;
    v_room numeric;
    v_diff integer := p_to_qty - p_from_qty;
BEGIN
    SELECT rd.* INTO d FROM retur_details rd JOIN retur_master rm ON rm.retur_id = rd.retur_id
    WHERE rd.retur_detail_id = p_retur_detail_id AND rd.retur_id = p_retur_id
      AND rd.product_id = p_product_id AND rm.retur_type_code = 'JUAL'
    FOR UPDATE;
    IF NOT FOUND THEN
        RETURN 'Data retur tidak ditemukan !';
    END IF;
    IF d.qty_retur <> p_from_qty THEN
        RETURN 'Qty retur sudah berubah, silakan muat ulang data !';
    END IF;
    SELECT qty - COALESCE(qty_retur, 0) INTO v_room FROM sale_product WHERE sale_product_id = d.line_id FOR UPDATE;
    IF p_to_qty < 0 OR v_diff > COALESCE(v_room, 0) THEN
        RETURN 'Qty retur melebihi qty jual !';
    END IF;
    UPDATE retur_details SET qty_retur = p_to_qty WHERE retur_detail_id = p_retur_detail_id;
    UPDATE sale_product SET qty_retur = COALESCE(qty_retur, 0) + v_diff WHERE sale_product_id = d.line_id;
    UPDATE retur_master SET total_price = total_price + v_diff * d.unit_price,
        total_hpp = total_hpp + v_diff * d.unit_hpp
    WHERE retur_id = p_retur_id;
    INSERT INTO retur_change_log (retur_detail_id, from_qty, to_qty, remarks, create_by)
    VALUES (p_retur_detail_id, p_from_qty, p_to_qty, p_remarks, p_create_by);
    RETURN '';
END $$ LANGUAGE plpgsql;

-- Brings the invoice in line with a corrected return: credits the change in its total_price.
CREATE FUNCTION sp_invoice_retur_change_rev1(p_invoice_id bigint, p_retur_id bigint) RETURNS text AS $$
DECLARE
    v_diff numeric;
BEGIN
    SELECT total_price - invoice_amount INTO v_diff FROM retur_master
    WHERE retur_id = p_retur_id AND invoice_id = p_invoice_id FOR UPDATE;
    IF NOT FOUND THEN
        RETURN 'Invoice retur tidak ditemukan !';
    END IF;
    UPDATE retur_master SET invoice_amount = total_price WHERE retur_id = p_retur_id;
    UPDATE invoice SET total_retur = COALESCE(total_retur, 0) + v_diff,
        invoice_balance = COALESCE(total_price, 0) - COALESCE(discount, 0) + COALESCE(charge_amount, 0)
            - COALESCE(total_retur, 0) - v_diff - COALESCE(total_paid, 0)
    WHERE invoice_id = p_invoice_id;
    RETURN '';
END $$ LANGUAGE plpgsql;
