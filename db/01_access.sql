-- Access: users, roles, menu and role rights, store settings, logo, audit log, running counters.

CREATE TABLE roles (
    id        serial PRIMARY KEY,
    role_name text NOT NULL
);

-- The first role, so that a fresh install can create its first user through the services.
INSERT INTO roles (role_name) VALUES ('Administrator');

CREATE TABLE user_login (
    id          serial PRIMARY KEY,
    login       text NOT NULL,
    pwd         text NOT NULL,
    full_name   text,
    role_id     integer NOT NULL REFERENCES roles(id),
    is_active   varchar(1) NOT NULL DEFAULT 'Y',
    remove_date timestamp
);

CREATE TABLE menu_items (
    id          serial PRIMARY KEY,
    parent_id   integer REFERENCES menu_items(id),
    seq_no      integer NOT NULL,
    caption     text,
    dll_name    text,
    module_name text,
    icon        text
);

CREATE TABLE role_access (
    id           serial PRIMARY KEY,
    role_id      integer NOT NULL REFERENCES roles(id),
    menu_item_id integer NOT NULL REFERENCES menu_items(id),
    allow_view   boolean NOT NULL DEFAULT false,
    allow_save   boolean NOT NULL DEFAULT false,
    allow_edit   boolean NOT NULL DEFAULT false,
    allow_delete boolean NOT NULL DEFAULT false,
    allow_print  boolean NOT NULL DEFAULT false,
    UNIQUE (role_id, menu_item_id)
);

CREATE TABLE cstore (
    param_code  text PRIMARY KEY,
    param_value text
);

INSERT INTO cstore (param_code, param_value) VALUES
    ('STORE_NAME', ''), ('STORE_ADDRESS', ''), ('STORE_PHONE', ''),
    ('BANK_ACCOUNT_NO', ''), ('BANK_ACCOUNT_OWNER', ''), ('ADM_GUDANG', ''),
    ('INV_CABANG_CODE', '01');

CREATE TABLE logo (
    id     integer PRIMARY KEY,
    gambar bytea
);

INSERT INTO logo (id, gambar) VALUES (1, NULL);

CREATE TABLE audit_log (
    audit_id      bigserial PRIMARY KEY,
    create_at     timestamp NOT NULL DEFAULT now(),
    log_type_code text,
    content_log   text
);

CREATE TABLE master_counter (
    counter_key   text PRIMARY KEY,
    counter_value bigint NOT NULL
);

-- The next number of a key, taken in the caller's transaction: a rolled-back save gives it back.
CREATE FUNCTION utils_master_counter(p_key text) RETURNS bigint AS $$
    INSERT INTO master_counter AS mc (counter_key, counter_value) VALUES (p_key, 1)
    ON CONFLICT (counter_key) DO UPDATE SET counter_value = mc.counter_value + 1
    RETURNING counter_value;
$$ LANGUAGE sql;

-- '' on success, else the refusal. Runs outside a transaction: checks before it writes.
CREATE FUNCTION user_addupdate(p_id integer, p_login text, p_pwd text, p_full_name text,
                               p_role_id integer, p_is_active text) RETURNS text AS $$
DECLARE
    v_active text := CASE WHEN upper(COALESCE(p_is_active, 'N')) IN ('Y', 'TRUE') THEN 'Y' ELSE 'N' END;
BEGIN
    IF COALESCE(trim(p_login), '') = '' THEN
        RETURN 'Login harus diisi !';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM roles WHERE id = p_role_id) THEN
        RETURN 'Role tidak ditemukan !';
    END IF;
    IF EXISTS (SELECT 1 FROM user_login
               WHERE login = p_login AND remove_date IS NULL AND id <> p_id) THEN
        RETURN 'Login sudah dipakai !';
    END IF;
    IF p_id = 0 THEN
        INSERT INTO user_login (login, pwd, full_name, role_id, is_active)
        VALUES (p_login, p_pwd, p_full_name, p_role_id, v_active);
    ELSE
        UPDATE user_login SET login = p_login, pwd = p_pwd, full_name = p_full_name,
                              role_id = p_role_id, is_active = v_active
        WHERE id = p_id AND remove_date IS NULL;
        IF NOT FOUND THEN
            RETURN 'User tidak ditemukan !';
        END IF;
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION menu_role_access_update(p_role_id integer, p_menu_item_id integer,
        p_allow_view boolean, p_allow_save boolean, p_allow_edit boolean,
        p_allow_delete boolean, p_allow_print boolean) RETURNS void AS $$
    INSERT INTO role_access (role_id, menu_item_id, allow_view, allow_save, allow_edit, allow_delete, allow_print)
    VALUES (p_role_id, p_menu_item_id, p_allow_view, p_allow_save, p_allow_edit, p_allow_delete, p_allow_print)
    ON CONFLICT (role_id, menu_item_id) DO UPDATE SET
        allow_view = EXCLUDED.allow_view, allow_save = EXCLUDED.allow_save,
        allow_edit = EXCLUDED.allow_edit, allow_delete = EXCLUDED.allow_delete,
        allow_print = EXCLUDED.allow_print;
$$ LANGUAGE sql;

-- p_parent_id 0 is the top level (stored as NULL); a new item goes last among its siblings.
CREATE FUNCTION menu_item_addupdate(p_id integer, p_parent_id integer, p_caption text,
        p_dll_name text, p_module_name text, p_icon text) RETURNS void AS $$
DECLARE
    v_parent integer := NULLIF(p_parent_id, 0);
BEGIN
    IF p_id = 0 THEN
        INSERT INTO menu_items (parent_id, seq_no, caption, dll_name, module_name, icon)
        SELECT v_parent, COALESCE(max(seq_no), 0) + 1, p_caption, p_dll_name, p_module_name, p_icon
        FROM menu_items WHERE parent_id IS NOT DISTINCT FROM v_parent;
    ELSE
        UPDATE menu_items SET parent_id = v_parent, caption = p_caption, dll_name = p_dll_name,
                              module_name = p_module_name, icon = p_icon
        WHERE id = p_id;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Menu tidak ditemukan !';
        END IF;
    END IF;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION menu_remove(p_menu_id integer) RETURNS text AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM menu_items WHERE parent_id = p_menu_id) THEN
        RETURN 'Menu masih memiliki sub menu !';
    END IF;
    DELETE FROM role_access WHERE menu_item_id = p_menu_id;
    DELETE FROM menu_items WHERE id = p_menu_id;
    IF NOT FOUND THEN
        RETURN 'Menu tidak ditemukan !';
    END IF;
    RETURN '';
END;
$$ LANGUAGE plpgsql;
