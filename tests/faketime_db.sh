#!/bin/sh
# Starts the second PostgreSQL server the tests use (cluster "faketime", 127.0.0.1:5433) under libfaketime,
# whose clock offset the tests write into /tmp/hrm_faketime, and loads the database hrm there. Run as root.
set -e
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
lib=$(dpkg -L libfaketime | grep '/libfaketime.so.1$')
[ -d /etc/postgresql/$ver/faketime ] || pg_createcluster $ver faketime -p 5433 >/dev/null
echo "+0d" > /tmp/hrm_faketime
chmod 666 /tmp/hrm_faketime
if ! pg_ctlcluster $ver faketime status >/dev/null 2>&1; then
    su postgres -c "env LD_PRELOAD=$lib FAKETIME_TIMESTAMP_FILE=/tmp/hrm_faketime FAKETIME_NO_CACHE=1 \
        /usr/lib/postgresql/$ver/bin/pg_ctl -D /var/lib/postgresql/$ver/faketime \
        -o '-c config_file=/etc/postgresql/$ver/faketime/postgresql.conf' -l /tmp/hrm_faketime_pg.log -w start"
fi
sh "$(dirname "$0")/../src/Database/create_db.sh" 5433
