#!/bin/sh
# Creates the role hrm (password hrm) and a fresh database hrm on the PostgreSQL server at 127.0.0.1:${1:-5432},
# then loads the schema files of this folder in name order. Run as root.
set -e
port=${1:-5432}
cd "$(dirname "$0")"
su postgres -c "psql -p $port -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'hrm'\"" | grep -q 1 ||
    su postgres -c "psql -p $port -qc \"CREATE ROLE hrm LOGIN PASSWORD 'hrm'\""
su postgres -c "dropdb -p $port --if-exists --force hrm && createdb -p $port -O hrm hrm"
cat *.sql | PGPASSWORD=hrm psql -h 127.0.0.1 -p $port -U hrm -d hrm -q -v ON_ERROR_STOP=1
echo "database hrm loaded on port $port"
