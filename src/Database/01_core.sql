-- HrmTimeService schema (PostgreSQL standing in for the Oracle server): core tables.
-- Load all parts in order: cat src/Database/*.sql | psql -h 127.0.0.1 -U hrm hrm
SET client_min_messages = warning;

CREATE OR REPLACE VIEW DUAL AS SELECT CURRENT_DATE AS SYSDATE;

CREATE TABLE IF NOT EXISTS SYS_VARIABLES (
    KEY_FIELD   VARCHAR(100) PRIMARY KEY,
    VALUE_FIELD TEXT
);

CREATE TABLE IF NOT EXISTS SYS_RESOURCES (
    RESOURCE_KEY  VARCHAR(100) PRIMARY KEY,
    RESOURCE_TEXT TEXT
);

-- The service's schedule: MENU_REPORT_ID is the task, REPORT_TIME its hour:minute, REPORT_DAY the week days ("Monday;Friday", empty = every day).
CREATE TABLE IF NOT EXISTS HR_CALCULATE_TIMER (
    ID             SERIAL PRIMARY KEY,
    MENU_REPORT_ID VARCHAR(100) NOT NULL,
    REPORT_TIME    TIMESTAMP,
    REPORT_DAY     VARCHAR(200) DEFAULT '',
    EMAIL          VARCHAR(500) DEFAULT '',
    EMAIL_TO       VARCHAR(1000) DEFAULT '',
    REPORT         VARCHAR(2000) DEFAULT '',
    SEND_EMPLOYEE  BOOLEAN DEFAULT FALSE,
    SEND_MANAGER   BOOLEAN DEFAULT FALSE,
    SEND_HR_ADMIN  BOOLEAN DEFAULT FALSE,
    IS_ACTIVE      INTEGER DEFAULT 1
);

-- The service run log.
CREATE TABLE IF NOT EXISTS HR_CALCULATE_TIMER_LOG (
    ID           SERIAL PRIMARY KEY,
    TIME_WORK    TIMESTAMP,
    TIME_RUN     TIMESTAMP,
    MACHINE_NAME VARCHAR(200),
    IP_ADDRESS   VARCHAR(100),
    RESULT1      TEXT,
    RESULT2      TEXT,
    RESULT3      TEXT,
    RESULT4      TEXT
);

-- Time clocks: MODEL 'PL' = access-control device, other values = attendance device; STATUS 1 = active.
CREATE TABLE IF NOT EXISTS DM_TIME_DEVICE (
    SERIESID      INTEGER PRIMARY KEY,
    SERIAL_NUMBER VARCHAR(100),
    MODEL         VARCHAR(50) DEFAULT '',
    IPADDRESS     VARCHAR(100),
    COM_PORT      INTEGER DEFAULT 4370,
    KEYNUMBER     INTEGER DEFAULT 0,
    STATUS        INTEGER DEFAULT 1,
    SYC_TYPE      VARCHAR(50) DEFAULT ''
);

CREATE TABLE IF NOT EXISTS HR_EMPLOYEE (
    EMPLOYEE_ID     VARCHAR(50) PRIMARY KEY,
    EMPLOYEE_CODE   VARCHAR(50),
    FULLNAME        VARCHAR(200),
    EMAIL           VARCHAR(200),
    PHONE           VARCHAR(50),
    GENDER_CODE     VARCHAR(1),
    BIRTHDAY        DATE,
    JOIN_DATE       DATE,
    EMPLOYEE_STATUS VARCHAR(20) DEFAULT 'ACTIVE',
    DATE_OFF        DATE,
    SHIFT_ID        VARCHAR(50),
    PR_ORG_ID       VARCHAR(50)
);

-- Day sheets: one row per employee and day.
CREATE TABLE IF NOT EXISTS HR_TIME_WORK (
    EMPLOYEE_ID   VARCHAR(50) NOT NULL,
    WORK_DATE     DATE NOT NULL,
    SHIFT_ID      VARCHAR(50),
    TIME_IN       TIMESTAMP,
    TIME_OUT      TIMESTAMP,
    LATE_MINUTES  INTEGER DEFAULT 0,
    EARLY_MINUTES INTEGER DEFAULT 0,
    WORK_HOURS    NUMERIC(6,2) DEFAULT 0,
    IS_ABSENT     INTEGER DEFAULT 0,
    PRIMARY KEY (EMPLOYEE_ID, WORK_DATE)
);

-- Stored files (report layouts, images).
CREATE TABLE IF NOT EXISTS TBL_COMMON_FILE (
    ID        NUMERIC PRIMARY KEY,
    DOC_ID    NUMERIC,
    FILE_NAME VARCHAR(500),
    FILE_DATA BYTEA
);

-- Mail settings: MailServerPassword is stored Base64-encoded.
INSERT INTO SYS_VARIABLES (KEY_FIELD, VALUE_FIELD) VALUES
    ('MailServerIP', '127.0.0.1'),
    ('MailServerPort', '2525'),
    ('MailServerPassword', ''),
    ('EnableSsl', '0'),
    ('Timeout', '10000'),
    ('StartTimeTLS', 'False'),
    ('ReplyAddress', 'hrm-service@localhost'),
    ('Email_Notice_Service', 'hr-admin@localhost'),
    ('Email_Alert_Device', 'hr-admin@localhost')
ON CONFLICT (KEY_FIELD) DO NOTHING;
