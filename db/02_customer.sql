-- Customers, suppliers, salesmen: master tables, their second names as views, and the save/delete functions.

CREATE TABLE ms_customer (
    customer_id          serial PRIMARY KEY,
    customer_code        varchar(20) NOT NULL UNIQUE,
    customer_name        text NOT NULL,
    customer_person_name text,
    address              text,
    kecamatan            text,
    kota                 text,
    no_telp              text,
    email                text,
    saldo_balance        numeric NOT NULL DEFAULT 0,
    create_date          timestamp NOT NULL DEFAULT now(),
    cancel_date          timestamp
);

CREATE VIEW customer AS
SELECT customer_id, customer_code, customer_name AS nama, address AS alamat, email
FROM ms_customer;

CREATE TABLE supplier (
    supplier_id      serial PRIMARY KEY,
    supplier_code    varchar(20) NOT NULL UNIQUE,
    supplier_name    text NOT NULL,
    supplier_address text,
    supplier_email   text,
    supplier_phone   text
);

CREATE VIEW ms_supplier AS
SELECT supplier_id, supplier_code, supplier_name, supplier_address, supplier_email, supplier_phone
FROM supplier;

CREATE TABLE ms_salesman (
    salesman_id   serial PRIMARY KEY,
    salesman_name text NOT NULL,
    no_hp         text,
    address       text,
    email         text,
    create_at     timestamp NOT NULL DEFAULT now(),
    cancel_date   timestamp
);

-- '' on success, else the refusal (the service then rolls back the save and its counter number).
-- An update keeps the customer's code.
CREATE FUNCTION sp_customer_add(p_customer_id integer, p_customer_code text, p_customer_name text,
        p_customer_person_name text, p_address text, p_no_telp text, p_email text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_customer_name), '') = '' THEN
        RETURN 'Nama customer harus diisi !';
    END IF;
    IF p_customer_id = 0 THEN
        INSERT INTO ms_customer (customer_code, customer_name, customer_person_name, address, no_telp, email)
        VALUES (p_customer_code, p_customer_name, p_customer_person_name, p_address, p_no_telp, p_email);
    ELSE
        UPDATE ms_customer SET customer_name = p_customer_name, customer_person_name = p_customer_person_name,
                               address = p_address, no_telp = p_no_telp, email = p_email
        WHERE customer_id = p_customer_id;
        IF NOT FOUND THEN
            RETURN 'Customer tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Soft delete. Runs outside a transaction: checks before it writes.
CREATE FUNCTION sp_customer_delete(p_customer_id integer) RETURNS text AS $$
BEGIN
    UPDATE ms_customer SET cancel_date = now()
    WHERE customer_id = p_customer_id AND cancel_date IS NULL;
    IF NOT FOUND THEN
        RETURN 'Customer tidak ditemukan atau sudah dihapus !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- The DAO drops the result, so a refusal raises. An update keeps the supplier's code.
CREATE FUNCTION proc_supplier_addupdate(p_supplier_id integer, p_supplier_code text, p_supplier_name text,
        p_supplier_address text, p_supplier_email text, p_supplier_phone text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_supplier_name), '') = '' THEN
        RAISE EXCEPTION 'Nama supplier harus diisi !';
    END IF;
    IF p_supplier_id = 0 THEN
        INSERT INTO supplier (supplier_code, supplier_name, supplier_address, supplier_email, supplier_phone)
        VALUES (p_supplier_code, p_supplier_name, p_supplier_address, p_supplier_email, p_supplier_phone);
    ELSE
        UPDATE supplier SET supplier_name = p_supplier_name, supplier_address = p_supplier_address,
                            supplier_email = p_supplier_email, supplier_phone = p_supplier_phone
        WHERE supplier_id = p_supplier_id;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Supplier tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- Hard delete (the list has no deleted filter); a supplier that purchases reference (by foreign key) is refused.
CREATE FUNCTION proc_supplier_del(p_supplier_id integer) RETURNS text AS $$
BEGIN
    DELETE FROM supplier WHERE supplier_id = p_supplier_id;
    IF NOT FOUND THEN
        RETURN 'Supplier tidak ditemukan !';
    END IF;
    RETURN '';
EXCEPTION WHEN foreign_key_violation THEN
    RETURN 'Supplier sudah dipakai di transaksi, tidak bisa dihapus !';
END;
$$ LANGUAGE plpgsql;

-- The DAO drops the result, so a refusal raises.
CREATE FUNCTION sp_salesman_add(p_salesman_id integer, p_salesman_name text, p_no_hp text,
        p_address text, p_email text) RETURNS text AS $$
BEGIN
    IF COALESCE(trim(p_salesman_name), '') = '' THEN
        RAISE EXCEPTION 'Nama salesman harus diisi !';
    END IF;
    IF p_salesman_id = 0 THEN
        INSERT INTO ms_salesman (salesman_name, no_hp, address, email)
        VALUES (p_salesman_name, p_no_hp, p_address, p_email);
    ELSE
        UPDATE ms_salesman SET salesman_name = p_salesman_name, no_hp = p_no_hp,
                               address = p_address, email = p_email
        WHERE salesman_id = p_salesman_id;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Salesman tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
