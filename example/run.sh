#!/bin/bash
# Runs the example on this machine's stand-ins: sets them up, builds, makes the sample rows of
# example/rows.sql on the first call, then runs DockExample.exe JOB [ARGUMENT ...] here.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
bash "$root/stubs/start.sh"
out="$(dotnet build "$root/example" -nologo -v q 2>&1)" || { echo "$out" >&2; exit 1; }
if [ -z "$(cd / && runuser -u postgres -- psql -X -d brims -tAc "SELECT 1 FROM dbo.Asset WHERE Asset_ID = '101'")" ]; then
    (cd / && runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1) < "$root/example/rows.sql"
fi
export PGHOSTADDR=127.0.0.1 MONO_IOMAP=all
exec mono "$root/example/bin/Debug/net48/DockExample.exe" "$@"
