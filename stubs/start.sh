#!/bin/bash
# Sets up this machine's stand-ins for the servers that DockMLibrary talks to; safe to run again.
# - installs the Debian packages the build, the run and the stand-ins need;
# - builds stubs/odbc (the small ODBC driver over psqlodbc) and registers it with unixODBC
#   under "SQL Server" and "iSeries Access ODBC Driver";
# - starts PostgreSQL, makes the role sa and the databases brims, minoviomobile and as400
#   from sql/.
# Connections reach this machine through PGHOSTADDR=127.0.0.1, which every run sets.
set -e
stubs="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$stubs")"

packages="mono-complete libgdiplus unixodbc unixodbc-dev odbc-postgresql postgresql gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

# The ODBC driver, linked to psqlodbcw.so.
odbcdir="/usr/lib/$(gcc -print-multiarch)/odbc"
gcc -shared -fPIC -O2 -o "$stubs/odbc/dockodbc.so" -DPSQLODBC="\"$odbcdir/psqlodbcw.so\"" \
    "$stubs/odbc/driver.c" -Wl,--no-as-needed "$odbcdir/psqlodbcw.so" -Wl,-rpath,"$odbcdir" -ldl
ini="$(odbcinst -j | awk -F': ' '/^DRIVERS/ {print $2}')"
touch "$ini"
awk '/^\[/ {skip = ($0 == "[SQL Server]" || $0 == "[iSeries Access ODBC Driver]")} !skip' "$ini" > "$ini.new"
for name in "SQL Server" "iSeries Access ODBC Driver"; do
    printf '[%s]\nDescription=DockMLibrary stand-in over psqlodbc\nDriver=%s\n\n' "$name" "$stubs/odbc/dockodbc.so" >> "$ini.new"
done
mv "$ini.new" "$ini"

# PostgreSQL and the three databases.
version="$(pg_lsclusters -h | awk 'NR == 1 {print $1}')"
if [ -z "$version" ]; then
    version="$(ls /usr/lib/postgresql | sort -n | tail -1)"
    pg_createcluster "$version" main >/dev/null
fi
cluster="$(pg_lsclusters -h | awk -v v="$version" '$1 == v {print $2; exit}')"
pg_ctlcluster "$version" "$cluster" status >/dev/null 2>&1 || pg_ctlcluster "$version" "$cluster" start
for i in $(seq 30); do
    (cd / && runuser -u postgres -- pg_isready -q) && break
    sleep 1
done
psql() { (cd / && PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"); }
psql -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'sa') THEN CREATE ROLE sa LOGIN SUPERUSER PASSWORD '<password>'; END IF; END \$\$;"
for db in brims minoviomobile as400; do
    if [ -z "$(psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
        psql -c "CREATE DATABASE $db OWNER sa"
    fi
    psql -d "$db" < "$root/sql/$db.sql"
done
