#!/usr/bin/env bash
# Builds and runs all the tests against a fresh PostgreSQL test database on 127.0.0.1.
# Run as root: installs and starts Debian's PostgreSQL when needed, and stops what it started.
set -u
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql || exit 1
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main || exit 1
fi
read -r version cluster port status _ <<< "$(pg_lsclusters -h | head -1)"
started=
case "$status" in
    online*) ;;
    *) pg_ctlcluster "$version" "$cluster" start || exit 1; started=1 ;;
esac

password=botcitas
runuser -u postgres -- psql -q -p "$port" -v ON_ERROR_STOP=1 \
    -c "ALTER ROLE postgres PASSWORD '$password'" \
    -c "DROP DATABASE IF EXISTS botcitas_test" \
    -c "CREATE DATABASE botcitas_test" || exit 1
runuser -u postgres -- psql -q -p "$port" -v ON_ERROR_STOP=1 -d botcitas_test < db/schema.sql || exit 1
export BOTCITAS_DB="Server=127.0.0.1;Port=$port;Database=botcitas_test;User ID=postgres;Password=$password;Include Error Detail=true"

dotnet test tests/BotCitasService.Tests
result=$?

[ -n "$started" ] && pg_ctlcluster "$version" "$cluster" stop
exit $result
