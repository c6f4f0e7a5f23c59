#!/usr/bin/env bash
# Builds and runs all the tests against a fresh PostgreSQL test database on 127.0.0.1.
# Run as root: installs and starts Debian's PostgreSQL when needed, starts the messaging API
# stand-in (stubs/MessagingApi), and stops what it started.
set -u
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql || exit 1
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main || exit 1
fi
read -r version cluster port status _ <<< "$(pg_lsclusters -h | head -1)"
started= stub=
stop() {
    [ -n "$stub" ] && kill "$stub"
    [ -n "$started" ] && pg_ctlcluster "$version" "$cluster" stop
}
trap stop EXIT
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

dotnet build -v q stubs/MessagingApi || exit 1
dotnet stubs/MessagingApi/bin/Debug/net10.0/MessagingApi.dll 8099 &
stub=$!
for _ in $(seq 100); do (: </dev/tcp/127.0.0.1/8099) 2>/dev/null && break; sleep 0.2; done
export BOTCITAS_API_URL=http://127.0.0.1:8099/api/whatsapp/sendMessage

dotnet test tests/BotCitasService.Tests
