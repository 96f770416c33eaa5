-- PostgreSQL schema that CheckVersionAppXml reads and writes.
-- driver.device_types is only read: fill it with the device types the drivers use.
-- staff.pass_set and staff.pass are only read: profiles are linked to their passes from them.

CREATE SCHEMA driver;
CREATE SCHEMA staff;

CREATE TABLE driver.driver_types (
    driver_type_id integer PRIMARY KEY,
    name text NOT NULL,
    version text NOT NULL
);

CREATE TABLE driver.group_types (
    group_type_id integer NOT NULL,
    driver_type_id integer NOT NULL,
    name text NOT NULL,
    PRIMARY KEY (driver_type_id, group_type_id)
);

CREATE TABLE driver.device_types (
    device_type_id integer PRIMARY KEY,
    name text NOT NULL,
    plural_name text NOT NULL
);

CREATE TABLE driver.message_types (
    driver_type_id integer NOT NULL,
    device_type_id integer NOT NULL,
    code integer NOT NULL,
    text varchar NOT NULL,
    new_state integer,
    is_passage boolean NOT NULL,
    message_profile_id integer NOT NULL,
    pass_direction boolean,
    credential_check_result integer NOT NULL,
    credential_check_result_group varchar,
    need_check_credential boolean NOT NULL,
    PRIMARY KEY (driver_type_id, device_type_id, code)
);

CREATE TABLE driver.action_types (
    action_type_id serial PRIMARY KEY,
    driver_type_id integer NOT NULL,
    device_type_id integer NOT NULL,
    code integer NOT NULL,
    name text NOT NULL,
    parameter_name text,
    parameter_type integer,
    parameter_min_value integer,
    parameter_max_value integer,
    is_script_action boolean NOT NULL,
    execute_in_main_thread boolean NOT NULL,
    image_index integer,
    driver_host_execute boolean NOT NULL
);

CREATE TABLE driver.device_menu (
    device_menu_id serial PRIMARY KEY,
    driver_type_id integer NOT NULL,
    device_type_id integer NOT NULL,
    action_code integer NOT NULL,
    menu_order integer NOT NULL,
    has_line_before boolean NOT NULL,
    caption varchar,
    verify_type integer NOT NULL,
    allowed_states varchar,
    default_action boolean NOT NULL
);

CREATE TABLE staff.profile_types (
    staff_profile_type_id serial PRIMARY KEY,
    internal_id integer NOT NULL,
    name text NOT NULL,
    is_not_null boolean NOT NULL,
    pass_link_type integer NOT NULL,
    driver_type_id integer NOT NULL
);

CREATE TABLE staff.profiles (
    staff_profile_id serial PRIMARY KEY,
    name text NOT NULL,
    description text,
    predifined boolean NOT NULL,
    staff_profile_type_id integer NOT NULL
);

CREATE TABLE staff.pass_set (
    setid integer PRIMARY KEY,
    visible integer NOT NULL,
    passtype integer NOT NULL,
    passkindid integer NOT NULL
);

CREATE TABLE staff.pass (
    passid integer PRIMARY KEY,
    passtype integer NOT NULL,
    passkindid integer NOT NULL,
    cardstatus integer NOT NULL
);

CREATE TABLE staff.profile_pass_sets (
    staff_profile_id integer NOT NULL,
    setid integer NOT NULL,
    PRIMARY KEY (staff_profile_id, setid)
);

CREATE TABLE staff.profile_passes (
    staff_profile_id integer NOT NULL,
    pass_id integer NOT NULL,
    UNIQUE (staff_profile_id, pass_id)
);
