-- Mails queued by the HR system; the service sends the unsent ones (STATUS 0) on each tick when enableSendMail = 1.
-- STATUS 1 = sent at SEND_DATE; ERROR_MESSAGE = the failure text of the last try.
CREATE TABLE IF NOT EXISTS HRM_SEND_EMAIL_LOG (
    ID            SERIAL PRIMARY KEY,
    EMAIL_TO      VARCHAR(1000) NOT NULL,
    SUBJECT       VARCHAR(500),
    CONTENT       TEXT,
    CREATED_DATE  TIMESTAMP DEFAULT LOCALTIMESTAMP,
    STATUS        INTEGER DEFAULT 0,
    SEND_DATE     TIMESTAMP,
    ERROR_MESSAGE TEXT
);
