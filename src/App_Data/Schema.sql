-- The Self Service site's database (PostgreSQL).

CREATE TABLE users (
    id serial PRIMARY KEY,
    full_name text NOT NULL,
    title text,
    employee_id text,
    phone text,
    fax text,
    email text,
    location text,
    department text,
    department_number text,
    user_string1 text,
    user_string2 text,
    language_preference integer NOT NULL DEFAULT 0,
    authorization_type integer NOT NULL DEFAULT 0,
    login_id text UNIQUE,
    password text,
    domain_user text UNIQUE,
    must_change_password boolean NOT NULL DEFAULT false,
    cannot_change_password boolean NOT NULL DEFAULT false,
    is_licensed boolean NOT NULL DEFAULT true,
    locked_by text
);
