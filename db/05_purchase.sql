-- Purchases, purchase returns, line corrections, and the invoice table shared with sales and payments.

CREATE TABLE purchase (
    purchase_id      bigserial PRIMARY KEY,
    purchase_no      varchar(20) NOT NULL UNIQUE,
    purchase_date    date NOT NULL,
    supplier_id      integer NOT NULL REFERENCES supplier(supplier_id),
    no_faktur        varchar(50),
    total_items_cost numeric NOT NULL DEFAULT 0,
    kurir_cost       numeric NOT NULL DEFAULT 0,
    final_total_cost numeric NOT NULL DEFAULT 0,
    create_by        integer,
    create_at        timestamp NOT NULL DEFAULT now()
);

CREATE TABLE purchase_product (
    purchase_product_id bigserial PRIMARY KEY,
    purchase_id         bigint NOT NULL REFERENCES purchase(purchase_id),
    product_id          integer NOT NULL REFERENCES ms_product(product_id),
    qty                 numeric NOT NULL,
    unit_cost           numeric NOT NULL DEFAULT 0,
    total_cost          numeric NOT NULL DEFAULT 0,
    qty_retur           numeric NOT NULL DEFAULT 0
);

CREATE VIEW purchase_items AS
SELECT purchase_product_id, purchase_id, product_id, qty, unit_cost AS unit_price, total_cost AS amount, qty_retur
FROM purchase_product;

CREATE TABLE purchase_product_koreksi (
    koreksi_id          bigserial PRIMARY KEY,
    purchase_product_id bigint NOT NULL REFERENCES purchase_product(purchase_product_id),
    purchase_id         bigint NOT NULL,
    product_id          integer NOT NULL REFERENCES ms_product(product_id),
    from_qty            numeric NOT NULL,
    from_unit_cost      numeric NOT NULL,
    to_qty              numeric NOT NULL,
    to_unit_cost        numeric NOT NULL,
    create_at           timestamp NOT NULL DEFAULT now()
);

CREATE TABLE purchase_return (
    purchase_return_id   bigserial PRIMARY KEY,
    purchase_return_code varchar(20) NOT NULL UNIQUE,
    purchase_id          bigint NOT NULL REFERENCES purchase(purchase_id),
    purchase_return_date date NOT NULL,
    amount               numeric NOT NULL DEFAULT 0,
    remarks              text,
    is_apply_invoice     varchar(1),
    create_at            timestamp NOT NULL DEFAULT now()
);

CREATE TABLE purchase_return_items (
    purchase_return_item_id bigserial PRIMARY KEY,
    purchase_return_id      bigint NOT NULL REFERENCES purchase_return(purchase_return_id),
    product_id              integer NOT NULL REFERENCES ms_product(product_id),
    qty                     numeric NOT NULL,
    unit_price              numeric NOT NULL DEFAULT 0,
    amount                  numeric NOT NULL DEFAULT 0
);

-- One invoice per sale (sale_id) or per purchase (purchase_id).
-- invoice_balance = total_price - discount + charge_amount - total_retur - total_paid.
CREATE TABLE invoice (
    invoice_id       bigserial PRIMARY KEY,
    invoice_no       varchar(50),
    sale_id          bigint,
    purchase_id      bigint REFERENCES purchase(purchase_id),
    invoice_date     date NOT NULL DEFAULT CURRENT_DATE,
    due_date         date,
    status_type_code varchar(20),
    total_price      numeric NOT NULL DEFAULT 0,
    discount         numeric NOT NULL DEFAULT 0,
    charge_amount    numeric NOT NULL DEFAULT 0,
    total_retur      numeric NOT NULL DEFAULT 0,
    total_paid       numeric NOT NULL DEFAULT 0,
    invoice_balance  numeric NOT NULL DEFAULT 0,
    remarks          text,
    salesman_id      integer,
    create_at        timestamp NOT NULL DEFAULT now()
);
CREATE INDEX invoice_sale_id ON invoice(sale_id);
CREATE INDEX invoice_purchase_id ON invoice(purchase_id);

-- One ledger entry; the type (PCS, PCR, SLS, SLR) gives its direction. unit_price_saldo is the entry's own unit price.
CREATE FUNCTION proc_product_stok_price_add(p_product_id integer, p_qty numeric, p_unit_price numeric,
        p_trans_type text) RETURNS text AS $$
BEGIN
    INSERT INTO product_stok_price (product_id, trans_type, qty, unit_price, unit_price_saldo)
    VALUES (p_product_id, p_trans_type, p_qty, p_unit_price,
            p_unit_price);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- A line correction in the ledger: 'O' takes the old purchase out, 'I' puts the new one in; unit_price_saldo
-- is the entry's own unit cost.
CREATE FUNCTION proc_product_stok_price_koreksi(p_product_id integer, p_qty numeric, p_unit_cost numeric,
        p_total numeric, p_flag text) RETURNS text AS $$
BEGIN
    INSERT INTO product_stok_price (product_id, trans_type, qty, unit_price, unit_price_saldo)
    VALUES (p_product_id, 'PCS', CASE WHEN p_flag = 'I' THEN p_qty ELSE -p_qty END, p_unit_cost, p_unit_cost);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- The older stock call: adds a signed qty, kept numeric, to product_inventory at a warehouse; the DAO drops the result.
CREATE FUNCTION proc_inventory_item_addupdate(p_product_id integer, p_location text, p_qty numeric) RETURNS text AS $$
DECLARE
    v_msg text := sp_inventory_item_update(p_product_id, p_location, p_qty);
BEGIN
    IF COALESCE(v_msg, '') <> '' THEN
        RAISE EXCEPTION '%', v_msg;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Header and its invoice (balance = items + kurir). A purchase number already used is refused.
CREATE FUNCTION sp_purchase_add(p_purchase_no text, p_supplier_id integer, p_purchase_date text,
        p_total_items_cost numeric, p_kurir_cost numeric, p_create_by integer, p_no_faktur text) RETURNS record AS $$
DECLARE
    v_id bigint;
    v_total numeric := COALESCE(p_total_items_cost, 0) + COALESCE(p_kurir_cost, 0);
    r record;
BEGIN
    IF EXISTS (SELECT 1 FROM purchase WHERE purchase_no = p_purchase_no) THEN
        SELECT 0::bigint, format('No pembelian %s sudah ada !', p_purchase_no)::varchar INTO r;
        RETURN r;
    END IF;
    IF NOT EXISTS (SELECT 1 FROM supplier WHERE supplier_id = p_supplier_id) THEN
        SELECT 0::bigint, 'Supplier tidak ditemukan !'::varchar INTO r;
        RETURN r;
    END IF;
    INSERT INTO purchase (purchase_no, purchase_date, supplier_id, no_faktur, total_items_cost, kurir_cost,
                          final_total_cost, create_by)
    VALUES (p_purchase_no, p_purchase_date::date, p_supplier_id, NULLIF(p_no_faktur, ''), COALESCE(p_total_items_cost, 0),
            COALESCE(p_kurir_cost, 0), v_total, p_create_by)
    RETURNING purchase_id INTO v_id;
    INSERT INTO invoice (invoice_no, purchase_id, invoice_date, total_price, invoice_balance)
    VALUES (p_purchase_no, v_id, p_purchase_date::date, v_total, v_total);
    SELECT v_id, ''::varchar INTO r;
    RETURN r;
END;
$$ LANGUAGE plpgsql;

-- A purchase line (its id links the stock movement) and its PCS ledger entry.
CREATE FUNCTION sp_purchase_item_add(p_purchase_id bigint, p_product_id integer, p_qty numeric,
        p_unit_cost numeric) RETURNS bigint AS $$
DECLARE
    v_id bigint;
BEGIN
    INSERT INTO purchase_product (purchase_id, product_id, qty, unit_cost, total_cost)
    VALUES (p_purchase_id, p_product_id, p_qty, p_unit_cost, p_qty * p_unit_cost)
    RETURNING purchase_product_id INTO v_id;
    PERFORM proc_product_stok_price_add(p_product_id, p_qty, p_unit_cost, 'PCS');
    RETURN v_id;
END;
$$ LANGUAGE plpgsql;

-- Corrects one line: the from-values must match it. Qty and cost follow into the purchase, its invoice
-- and the stock of the warehouse the line came into. The DAO drops the result, so refusals raise.
CREATE FUNCTION proc_purchase_item_koreksi_add(p_item_id bigint, p_purchase_id bigint, p_product_id integer,
        p_from_qty numeric, p_from_unit_cost numeric, p_to_qty numeric, p_to_unit_cost numeric) RETURNS void AS $$
DECLARE
    v_line purchase_product%ROWTYPE;
    v_diff numeric := p_to_qty * p_to_unit_cost - p_from_qty * p_from_unit_cost;
    v_dqty numeric := p_to_qty - p_from_qty;
    v_gudang text;
    v_msg text;
BEGIN
    SELECT * INTO v_line FROM purchase_product
    WHERE purchase_product_id = p_item_id AND purchase_id = p_purchase_id AND product_id = p_product_id FOR UPDATE;
    IF NOT FOUND OR v_line.qty <> p_from_qty OR v_line.unit_cost <> p_from_unit_cost THEN
        RAISE EXCEPTION 'Data koreksi tidak sama dengan data pembelian !';
    END IF;
    IF p_to_qty < v_line.qty_retur THEN
        RAISE EXCEPTION 'Qty koreksi lebih kecil dari qty yang sudah diretur !';
    END IF;
    INSERT INTO purchase_product_koreksi (purchase_product_id, purchase_id, product_id, from_qty, from_unit_cost,
                                          to_qty, to_unit_cost)
    VALUES (p_item_id, p_purchase_id, p_product_id, p_from_qty, p_from_unit_cost, p_to_qty, p_to_unit_cost);
    UPDATE purchase_product SET qty = p_to_qty, unit_cost = p_to_unit_cost, total_cost = p_to_qty * p_to_unit_cost
    WHERE purchase_product_id = p_item_id;
    UPDATE purchase SET total_items_cost = total_items_cost + v_diff, final_total_cost = final_total_cost + v_diff
    WHERE purchase_id = p_purchase_id;
    UPDATE invoice SET total_price = total_price + v_diff, invoice_balance = invoice_balance + v_diff
    WHERE purchase_id = p_purchase_id;
    IF v_dqty <> 0 THEN
        SELECT gudang_code INTO v_gudang FROM trans_mutasi
        WHERE ref_trans_id = p_item_id AND trans_type_code = 'BELI' ORDER BY 1 LIMIT 1;
        v_gudang := COALESCE(v_gudang, 'GST');
        v_msg := sp_inventory_item_update(p_product_id, v_gudang, v_dqty);
        IF COALESCE(v_msg, '') <> '' THEN
            RAISE EXCEPTION '%', v_msg;
        END IF;
        v_msg := sp_trans_mutasi_add(to_char(CURRENT_DATE, 'YYYY-MM-DD'), CASE WHEN v_dqty > 0 THEN 'I' ELSE 'O' END,
                     v_gudang, 'BELI', p_item_id, p_product_id, abs(v_dqty)::integer, p_to_unit_cost,
                     abs(v_dqty) * p_to_unit_cost);
        IF COALESCE(v_msg, '') <> '' THEN
            RAISE EXCEPTION '%', v_msg;
        END IF;
    END IF;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION proc_purchase_return_add(p_purchase_id bigint, p_return_date text, p_return_no text,
        p_amount numeric, p_remarks text) RETURNS bigint AS $$
DECLARE
    v_id bigint;
BEGIN
    INSERT INTO purchase_return (purchase_return_code, purchase_id, purchase_return_date, amount, remarks)
    VALUES (p_return_no, p_purchase_id, p_return_date::date, COALESCE(p_amount, 0), p_remarks)
    RETURNING purchase_return_id INTO v_id;
    RETURN v_id;
END;
$$ LANGUAGE plpgsql;

-- '' when the purchase still holds that qty of the product (bought less already returned).
CREATE FUNCTION proc_purchase_return_cek_qty(p_purchase_id bigint, p_product_id integer, p_product_name text,
        p_qty numeric) RETURNS text AS $$
DECLARE
    v_sisa numeric;
BEGIN
    SELECT COALESCE(sum(qty - qty_retur), 0) INTO v_sisa FROM purchase_product
    WHERE purchase_id = p_purchase_id AND product_id = p_product_id;
    IF p_qty <= 0 OR p_qty > v_sisa THEN
        RETURN format('Qty retur %s tidak valid, sisa pembelian %s !', p_product_name, v_sisa);
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- The return line, and its qty counted as returned on the purchase lines (first line with room first).
CREATE FUNCTION proc_purchase_return_item_add(p_return_id bigint, p_product_id integer, p_qty numeric,
        p_unit_price numeric, p_amount numeric) RETURNS void AS $$
DECLARE
    v_left numeric := p_qty;
    v_take numeric;
    l record;
BEGIN
    INSERT INTO purchase_return_items (purchase_return_id, product_id, qty, unit_price, amount)
    VALUES (p_return_id, p_product_id, p_qty, p_unit_price, p_amount);
    FOR l IN SELECT pp.purchase_product_id, pp.qty - pp.qty_retur AS room
             FROM purchase_product pp JOIN purchase_return pr ON pr.purchase_id = pp.purchase_id
             WHERE pr.purchase_return_id = p_return_id AND pp.product_id = p_product_id AND pp.qty > pp.qty_retur
             ORDER BY pp.purchase_product_id FOR UPDATE OF pp LOOP
        EXIT WHEN v_left <= 0;
        v_take := least(v_left, l.room);
        UPDATE purchase_product SET qty_retur = qty_retur + v_take WHERE purchase_product_id = l.purchase_product_id;
        v_left := v_left - v_take;
    END LOOP;
    IF v_left > 0 THEN
        RAISE EXCEPTION 'Qty retur melebihi sisa pembelian !';
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Kriteria: 'TANGGAL' (param1..param2 as 'YYYY-MM-DD'), 'SUPPLIER' (param1 = supplier id),
-- anything else: return or purchase number containing param1.
CREATE FUNCTION proc_purchase_return_list(p_kriteria text, p_param1 text, p_param2 text)
RETURNS TABLE (purchase_return_id bigint, purchase_return_code varchar, purchase_return_date text,
               purchase_id bigint, purchase_no varchar, no_faktur varchar, supplier_id integer, supplier_name text,
               amount numeric, remarks text, is_apply_invoice varchar) AS $$
BEGIN
    RETURN QUERY
    SELECT pr.purchase_return_id, pr.purchase_return_code, to_char(pr.purchase_return_date, 'DD/MM/YYYY'),
           pr.purchase_id, pc.purchase_no, pc.no_faktur, pc.supplier_id, sp.supplier_name::text,
           pr.amount, pr.remarks, pr.is_apply_invoice
    FROM purchase_return pr
    JOIN purchase pc ON pc.purchase_id = pr.purchase_id
    JOIN supplier sp ON sp.supplier_id = pc.supplier_id
    WHERE CASE upper(p_kriteria)
            WHEN 'TANGGAL' THEN pr.purchase_return_date BETWEEN p_param1::date AND p_param2::date
            WHEN 'SUPPLIER' THEN pc.supplier_id::text = p_param1
            ELSE pr.purchase_return_code ILIKE '%' || COALESCE(p_param1, '') || '%'
                 OR pc.purchase_no ILIKE '%' || COALESCE(p_param1, '') || '%'
          END
    ORDER BY pr.purchase_return_date DESC, pr.purchase_return_id DESC;
END;
$$ LANGUAGE plpgsql;

-- Sets a purchase return against the invoice: total_retur up, balance down. A return already applied
-- (is_apply_invoice 'Y') is refused; the amount must be covered by the purchase's returns not yet applied.
CREATE FUNCTION proc_invoice_return_purchase(p_invoice_id bigint, p_amount numeric, p_purchase_return_id bigint)
RETURNS text AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM purchase_return WHERE purchase_return_id = p_purchase_return_id AND is_apply_invoice = 'Y') THEN
        RETURN 'Retur sudah dipotong ke invoice !';
    END IF;
    IF p_amount > (SELECT COALESCE(sum(pr.amount), 0) FROM purchase_return pr JOIN invoice i ON i.purchase_id = pr.purchase_id
                   WHERE i.invoice_id = p_invoice_id AND pr.is_apply_invoice IS NULL) THEN
        RETURN 'Retur sudah dipotong ke invoice atau nilainya melebihi retur !';
    END IF;
    UPDATE invoice SET total_retur = total_retur + p_amount,
                       invoice_balance = total_price - discount + charge_amount - (total_retur + p_amount) - total_paid
    WHERE invoice_id = p_invoice_id AND purchase_id IS NOT NULL;
    IF NOT FOUND THEN
        RETURN 'Invoice pembelian tidak ditemukan !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
