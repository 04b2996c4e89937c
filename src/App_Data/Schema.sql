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

CREATE TABLE announcements (
    id serial PRIMARY KEY,
    created_date timestamp NOT NULL DEFAULT now(),
    created_by text NOT NULL,
    message text NOT NULL,
    expiration_date timestamp NOT NULL,
    is_self_service boolean NOT NULL DEFAULT true
);

-- Requests for change: status 0 pending, 1 approved, 2 rejected; approval_workflow 0 every
-- active reviewer approves, 1 the required number of approvals.
CREATE TABLE requests_for_change (
    id serial PRIMARY KEY,
    work_order_id integer NOT NULL,
    approval_workflow integer NOT NULL DEFAULT 0,
    required_number_of_approvals integer NOT NULL DEFAULT 1,
    due_date timestamp,
    instructions text,
    status integer NOT NULL DEFAULT 0,
    is_cancelled boolean NOT NULL DEFAULT false
);

-- A reviewer's decision: status 0 pending, 1 information requested, 2 approved, 3 rejected.
CREATE TABLE decisions (
    id serial PRIMARY KEY,
    request_for_change_id integer NOT NULL REFERENCES requests_for_change,
    reviewer_id integer NOT NULL REFERENCES users,
    status integer NOT NULL DEFAULT 0,
    is_active boolean NOT NULL DEFAULT true
);

-- A note on a decision; its category is the decision status that it went with.
CREATE TABLE decision_notes (
    id serial PRIMARY KEY,
    decision_id integer NOT NULL REFERENCES decisions,
    category integer NOT NULL,
    text text,
    created_by text NOT NULL,
    created_date timestamp NOT NULL DEFAULT now()
);

-- Assets.
CREATE TABLE WORKSTAT (
    WS_NUM serial PRIMARY KEY,
    name text NOT NULL,
    manufacturer text,
    model text,
    serial_number text,
    user_id integer REFERENCES users,
    is_primary boolean NOT NULL DEFAULT false,
    is_computer boolean NOT NULL DEFAULT false,
    locked_by text
);

-- Audit requests that the audit agent stand-in records; the id is the job number.
CREATE TABLE audit_requests (
    id serial PRIMARY KEY,
    asset_ids integer[] NOT NULL,
    immediately boolean NOT NULL,
    requested_by text,
    requested_date timestamp NOT NULL DEFAULT now()
);

CREATE TABLE technicians (
    id serial PRIMARY KEY,
    name text NOT NULL,
    rate numeric(10, 2) NOT NULL DEFAULT 0
);

-- Work orders: incidents and assignments, with their user-defined fields in fixed slots.
CREATE TABLE TASKS (
    WOID serial PRIMARY KEY,
    is_assignment boolean NOT NULL DEFAULT false,
    summary text,
    requestor_id integer REFERENCES users,
    requestor_phone text,
    asset_id integer,
    priority text,
    type text,
    sub_type text,
    category text,
    status text NOT NULL DEFAULT 'Open',
    is_closed boolean NOT NULL DEFAULT false,
    assigned_technician text,
    closed_by text,
    charge numeric(10, 2) NOT NULL DEFAULT 0,
    open_date timestamp NOT NULL DEFAULT now(),
    completion_date timestamp,
    last_modified_by text,
    last_modified_date timestamp,
    locked_by text,
    udf_date1 timestamp, udf_date2 timestamp, udf_date3 timestamp, udf_date4 timestamp,
    udf_text1 text, udf_text2 text, udf_text3 text, udf_text4 text, udf_text5 text, udf_text6 text,
    udf_lookup1 text, udf_lookup2 text, udf_lookup3 text, udf_lookup4 text,
    udf_lookup5 text, udf_lookup6 text, udf_lookup7 text, udf_lookup8 text,
    udf_numeric1 double precision,
    udf_int1 integer
);

-- kind: 0 issue description, 1 technician, 2 resolution, 3 e-mail message; message_state 0
-- none, 1 failed; recipient_type 0 e-mail, 1 fax, 2 phone.
CREATE TABLE work_order_notes (
    id serial PRIMARY KEY,
    work_order_id integer NOT NULL REFERENCES TASKS,
    kind integer NOT NULL,
    text text,
    is_private boolean NOT NULL DEFAULT false,
    category text,
    created_by text NOT NULL,
    created_date timestamp NOT NULL DEFAULT now(),
    message_state integer NOT NULL DEFAULT 0,
    recipient_type integer,
    is_text_message boolean NOT NULL DEFAULT false
);

CREATE TABLE work_order_attachments (
    id serial PRIMARY KEY,
    work_order_id integer NOT NULL REFERENCES TASKS,
    name text NOT NULL,
    size integer NOT NULL,
    created_by text,
    creation_date timestamp NOT NULL DEFAULT now(),
    last_modified_by text,
    last_modified_date timestamp NOT NULL DEFAULT now(),
    UNIQUE (work_order_id, name)
);

CREATE TABLE work_order_activities (
    id serial PRIMARY KEY,
    work_order_id integer NOT NULL REFERENCES TASKS,
    activity integer NOT NULL,
    recorded_by text,
    recorded_date timestamp NOT NULL DEFAULT now()
);

-- Solutions; their attachments lie in file storage (SolutionRepository).
CREATE TABLE SOLUTION (
    SOLUTIONID serial PRIMARY KEY,
    SUMMARY text NOT NULL,
    solution_text text NOT NULL DEFAULT '',
    is_approved boolean NOT NULL DEFAULT false,
    is_private boolean NOT NULL DEFAULT false
);
