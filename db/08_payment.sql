-- Payments: invoice payments and refunds, purchase payments, the customer deposit ledger,
-- other finance entries and petty cash out.

CREATE TABLE payment_method_type (
    pay_method_code varchar(20) PRIMARY KEY,
    pay_method_desc varchar(100) NOT NULL
);

INSERT INTO payment_method_type VALUES
    ('CASH', 'Tunai'), ('TRF', 'Transfer Bank'), ('DEBIT', 'Kartu Debit'),
    ('KREDIT', 'Kartu Kredit'), ('GIRO', 'Giro / Cek'), ('DPST', 'Deposit Customer');

-- pay_ref_no, effective_date and amount are the names the purchase side reads.
CREATE TABLE payment (
    payment_id          bigserial PRIMARY KEY,
    payment_no          varchar(30) NOT NULL UNIQUE,
    payment_date        date NOT NULL,
    payment_type_code   varchar(20) NOT NULL CHECK (payment_type_code IN ('MX', 'RF_DEPOSIT', 'RF_CUSTOMER')),
    payment_method_code varchar(20) REFERENCES payment_method_type,
    pay_amount          numeric NOT NULL CHECK (pay_amount > 0),
    nama_pembayar       text,
    remarks             text,
    create_by           integer,
    create_at           timestamp NOT NULL DEFAULT now(),
    cancel_date         timestamp,
    cancel_by           integer,
    cancel_remarks      text,
    pay_ref_no          varchar(30) GENERATED ALWAYS AS (payment_no) STORED,
    effective_date      date GENERATED ALWAYS AS (payment_date) STORED,
    amount              numeric GENERATED ALWAYS AS (pay_amount) STORED
);

-- A sale invoice's payments (+) and refunds (-).
CREATE TABLE payment_invoice (
    payment_invoice_id bigserial PRIMARY KEY,
    payment_id         bigint NOT NULL REFERENCES payment,
    invoice_id         bigint NOT NULL REFERENCES invoice,
    amount             numeric NOT NULL
);

-- A purchase invoice's payments.
CREATE TABLE payment_application (
    payment_application_id bigserial PRIMARY KEY,
    invoice_id             bigint NOT NULL REFERENCES invoice,
    payment_id             bigint NOT NULL REFERENCES payment,
    amount                 numeric NOT NULL
);

CREATE TABLE payment_details (
    payment_detail_id        bigserial PRIMARY KEY,
    payment_id               bigint NOT NULL REFERENCES payment,
    payment_method_type_code varchar(20) REFERENCES payment_method_type,
    amount                   numeric NOT NULL
);

-- The customer deposit ledger; ms_customer.saldo_balance is its running total.
CREATE TABLE customer_saldo_mutasi (
    mutasi_id   bigserial PRIMARY KEY,
    customer_id integer NOT NULL REFERENCES ms_customer,
    mutasi_date date NOT NULL,
    io_flag     varchar(1) NOT NULL CHECK (io_flag IN ('I', 'O')),
    payment_id  bigint REFERENCES payment,
    pay_group   varchar(20),
    amount      numeric NOT NULL CHECK (amount > 0),
    saldo_after numeric NOT NULL,
    create_at   timestamp NOT NULL DEFAULT now()
);

CREATE TABLE transaction_types (
    trans_type_code varchar(20) PRIMARY KEY,
    trans_type_desc varchar(100) NOT NULL
);

INSERT INTO transaction_types VALUES
    ('PEND_LAIN', 'Pendapatan Lain-lain'), ('BUNGA', 'Pendapatan Bunga Bank'),
    ('MODAL', 'Setoran Modal'), ('BIAYA_LAIN', 'Biaya Lain-lain'),
    ('GAJI', 'Biaya Gaji'), ('SEWA', 'Biaya Sewa'), ('PRIVE', 'Pengambilan Pribadi');

CREATE TABLE financial_transaction (
    trans_id        bigserial PRIMARY KEY,
    trans_date      date NOT NULL,
    trans_type_code varchar(20) NOT NULL REFERENCES transaction_types,
    io_flag         varchar(1) NOT NULL CHECK (io_flag IN ('I', 'O')),
    amount          numeric NOT NULL CHECK (amount > 0),
    remarks         text,
    create_by       integer,
    create_at       timestamp NOT NULL DEFAULT now(),
    cancel_date     timestamp,
    cancel_by       integer
);

CREATE TABLE kas_keluar_type (
    kas_keluar_type_id serial PRIMARY KEY,
    description        varchar(100) NOT NULL
);

INSERT INTO kas_keluar_type (description) VALUES
    ('Biaya Transport'), ('Biaya Makan dan Minum'), ('Alat Tulis Kantor'),
    ('Listrik, Air dan Telepon'), ('Biaya Kebersihan'), ('Lain-lain');

CREATE TABLE transaction_kas_keluar (
    id                 bigserial PRIMARY KEY,
    trans_date         date NOT NULL,
    entry_date         timestamp NOT NULL DEFAULT now(),
    amount             numeric NOT NULL CHECK (amount > 0),
    remarks            text,
    kas_keluar_type_id integer NOT NULL REFERENCES kas_keluar_type,
    no_bukti           varchar(50),
    cancel_date        timestamp
);

-- Header of a sale payment or refund; returns the new id.
CREATE FUNCTION sp_payment_add(p_pay_ref_no text, p_pay_date text, p_pay_group text, p_method text,
                               p_amount numeric, p_create_by integer, p_remarks text,
                               p_nama_pembayar text) RETURNS bigint AS $$
    INSERT INTO payment (payment_no, payment_date, payment_type_code, payment_method_code, pay_amount,
                         create_by, remarks, nama_pembayar)
    VALUES (p_pay_ref_no, p_pay_date::date, p_pay_group, p_method, p_amount,
            p_create_by, p_remarks, p_nama_pembayar)
    RETURNING payment_id;
$$ LANGUAGE sql;

-- Header of a purchase payment; returns the new id.
CREATE FUNCTION proc_payment_add(p_pay_ref_no text, p_pay_date text, p_amount numeric, p_pay_group text,
                                 p_nama_pembayar text, p_remarks text) RETURNS bigint AS $$
    INSERT INTO payment (payment_no, payment_date, payment_type_code, pay_amount, nama_pembayar, remarks)
    VALUES (p_pay_ref_no, p_pay_date::date, p_pay_group, p_amount, p_nama_pembayar, p_remarks)
    RETURNING payment_id;
$$ LANGUAGE sql;

-- Adds a signed amount (payment +, refund -) to an invoice's total_paid and balance.
CREATE FUNCTION payment_invoice_post(p_payment_id bigint, p_invoice_id bigint, p_amount numeric)
RETURNS void AS $$
BEGIN
    UPDATE invoice SET total_paid = COALESCE(total_paid, 0) + p_amount,
                       invoice_balance = invoice_balance - p_amount
    WHERE invoice_id = p_invoice_id;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Invoice tidak ditemukan !';
    END IF;
    INSERT INTO payment_invoice (payment_id, invoice_id, amount) VALUES (p_payment_id, p_invoice_id, p_amount);
END;
$$ LANGUAGE plpgsql;

-- Pays an invoice; overpaying leaves a negative balance to refund. A missing invoice raises.
CREATE FUNCTION sp_payment_invoice_add(p_payment_id bigint, p_invoice_id bigint, p_pay_date text,
                                       p_pay_group text, p_amount numeric) RETURNS text AS $$
BEGIN
    PERFORM payment_invoice_post(p_payment_id, p_invoice_id, p_amount);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Refunds part of an overpaid (negative) balance.
CREATE FUNCTION sp_payment_refund_invoice_add(p_payment_id bigint, p_invoice_id bigint, p_pay_group text,
                                              p_amount numeric) RETURNS text AS $$
DECLARE
    v_balance numeric;
BEGIN
    SELECT invoice_balance INTO v_balance FROM invoice WHERE invoice_id = p_invoice_id FOR UPDATE;
    IF NOT FOUND THEN
        RETURN 'Invoice tidak ditemukan !';
    END IF;
    IF p_amount > -v_balance THEN
        RETURN 'Jumlah refund melebihi kelebihan bayar !';
    END IF;
    PERFORM payment_invoice_post(p_payment_id, p_invoice_id, -p_amount);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Moves a customer's deposit: 'I' in, 'O' out (refused when the deposit is too small).
CREATE FUNCTION sp_customer_saldo_mutasi_add(p_customer_id bigint, p_date text, p_io_flag text,
                                             p_payment_id bigint, p_pay_group text, p_amount numeric)
RETURNS text AS $$
DECLARE
    v_saldo numeric;
BEGIN
    SELECT saldo_balance INTO v_saldo FROM ms_customer WHERE customer_id = p_customer_id FOR UPDATE;
    IF NOT FOUND THEN
        RETURN 'Customer tidak ditemukan !';
    END IF;
    IF p_io_flag = 'O' AND v_saldo < p_amount THEN
        RETURN 'Saldo deposit tidak cukup ! Saldo: ' || v_saldo;
    END IF;
    v_saldo := v_saldo + CASE WHEN p_io_flag = 'O' THEN -p_amount ELSE p_amount END;
    UPDATE ms_customer SET saldo_balance = v_saldo WHERE customer_id = p_customer_id;
    INSERT INTO customer_saldo_mutasi (customer_id, mutasi_date, io_flag, payment_id, pay_group, amount, saldo_after)
    VALUES (p_customer_id, p_date::date, p_io_flag, p_payment_id, p_pay_group, p_amount, v_saldo);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Cancels a payment or refund of an invoice: restores the balance and reverses its deposit movements.
CREATE FUNCTION sp_payment_invoice_delete(p_payment_id bigint, p_invoice_id bigint, p_remarks text,
                                          p_cancel_by integer) RETURNS text AS $$
DECLARE
    v_amount numeric;
    v_msg    text;
    m        record;
BEGIN
    PERFORM 1 FROM payment WHERE payment_id = p_payment_id AND cancel_date IS NULL FOR UPDATE;
    IF FOUND THEN
        SELECT sum(amount) INTO v_amount FROM payment_invoice
        WHERE payment_id = p_payment_id AND invoice_id = p_invoice_id;
    END IF;
    IF v_amount IS NULL THEN
        RETURN 'Pembayaran tidak ditemukan atau sudah dibatalkan !';
    END IF;
    UPDATE payment SET cancel_date = now(), cancel_by = p_cancel_by, cancel_remarks = p_remarks
    WHERE payment_id = p_payment_id;
    UPDATE invoice SET total_paid = COALESCE(total_paid, 0) - v_amount,
                       invoice_balance = invoice_balance + v_amount
    WHERE invoice_id = p_invoice_id;
    FOR m IN SELECT * FROM customer_saldo_mutasi WHERE payment_id = p_payment_id ORDER BY mutasi_id LOOP
        v_msg := sp_customer_saldo_mutasi_add(m.customer_id, current_date::text,
                     CASE m.io_flag WHEN 'O' THEN 'I' ELSE 'O' END, p_payment_id, m.pay_group, m.amount);
        IF v_msg <> '' THEN
            RETURN v_msg;
        END IF;
    END LOOP;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Applies a purchase payment to the purchase invoice. The DAO drops the result, so refusals raise.
CREATE FUNCTION proc_payment_apply_add(p_invoice_id bigint, p_payment_id bigint, p_amount numeric)
RETURNS void AS $$
DECLARE
    v_balance numeric;
BEGIN
    SELECT invoice_balance INTO v_balance FROM invoice WHERE invoice_id = p_invoice_id FOR UPDATE;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Invoice tidak ditemukan !';
    END IF;
    IF COALESCE(v_balance, 0) <= 0 THEN
        RAISE EXCEPTION 'Invoice sudah lunas !';
    END IF;
    IF p_amount > v_balance THEN
        RAISE EXCEPTION 'Jumlah bayar melebihi sisa tagihan ! Sisa: %', v_balance;
    END IF;
    UPDATE invoice SET total_paid = COALESCE(total_paid, 0) + p_amount, invoice_balance = v_balance - p_amount
    WHERE invoice_id = p_invoice_id;
    INSERT INTO payment_application (invoice_id, payment_id, amount) VALUES (p_invoice_id, p_payment_id, p_amount);
END;
$$ LANGUAGE plpgsql;

-- Other income ('I') or expense ('O'). The DAO drops the result, so refusals raise.
CREATE FUNCTION sp_fin_trans_add(p_trans_date text, p_trans_type_code text, p_io_flag text, p_amount numeric,
                                 p_remarks text, p_create_by integer) RETURNS text AS $$
BEGIN
    INSERT INTO financial_transaction (trans_date, trans_type_code, io_flag, amount, remarks, create_by)
    VALUES (p_trans_date::date, p_trans_type_code, p_io_flag, p_amount, p_remarks, p_create_by);
    RETURN '';
END;
$$ LANGUAGE plpgsql;
