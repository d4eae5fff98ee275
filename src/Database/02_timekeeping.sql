-- Timekeeping: punches downloaded from the time clocks, shifts, post-calculation scripts, settings.
SET client_min_messages = warning;

-- One row per punch; EMPLOYEE_ID is the enroll number on the time clock. A punch is kept once.
CREATE TABLE IF NOT EXISTS HR_TIME_LOG (
    EMPLOYEE_ID VARCHAR(50) NOT NULL,
    TIME_LOG    TIMESTAMP NOT NULL,
    SERIESID    INTEGER,
    PRIMARY KEY (EMPLOYEE_ID, TIME_LOG)
);

CREATE TABLE IF NOT EXISTS HR_SHIFT (
    SHIFT_ID   VARCHAR(50) PRIMARY KEY,
    SHIFT_NAME VARCHAR(200),
    START_TIME TIME NOT NULL,
    END_TIME   TIME NOT NULL
);

-- SQL run after each calculation of the day sheets, with the parameters :Day_Start and :Day_End.
CREATE TABLE IF NOT EXISTS HR_TIME_WORK_SCRIPT (
    ID          SERIAL PRIMARY KEY,
    SCRIPT_NAME VARCHAR(100),
    SQL_TEXT    TEXT NOT NULL,
    IS_ACTIVE   INTEGER DEFAULT 1
);

-- The manager who gets the day sheets of his employees (SEND_MANAGER).
ALTER TABLE HR_EMPLOYEE ADD COLUMN IF NOT EXISTS MANAGER_ID VARCHAR(50);

INSERT INTO HR_SHIFT (SHIFT_ID, SHIFT_NAME, START_TIME, END_TIME) VALUES ('HC', 'Hành chính', '08:00', '17:00')
ON CONFLICT (SHIFT_ID) DO NOTHING;

INSERT INTO SYS_VARIABLES (KEY_FIELD, VALUE_FIELD) VALUES
    ('OPTION_DELETE_EVENT_TIME_DEVICE', 'False'),
    ('SEND_EMAIL_TIMEKEEPING_YESTERDAY', 'True'),
    ('SEND_EMAIL_TIMEKEEPING_TODAY', 'False'),
    ('CALCULATE_TIMEKEEPING_MONTH', 'False'),
    ('TIMEKEEPING_V4', 'False')
ON CONFLICT (KEY_FIELD) DO NOTHING;
