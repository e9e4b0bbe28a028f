#!/usr/bin/env bash
# Brings up the payroll database: installs Mono, PostgreSQL and its ODBC driver where missing, starts the
# cluster, creates the role and the database, loads the schema and writes the registry row of the Web
# API connection. A second run changes nothing.
set -euo pipefail
cd "$(dirname "$0")"
. ./settings.env
if ! dpkg -s mono-complete postgresql unixodbc odbc-postgresql >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete postgresql unixodbc odbc-postgresql
fi
version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
as_postgres() { runuser -u postgres -- psql -qAt -v ON_ERROR_STOP=1 "$@"; }
[ -n "$(as_postgres -c "select 1 from pg_roles where rolname = '$EPE_DB_USER'")" ] ||
    as_postgres -c "create role $EPE_DB_USER login password '$EPE_DB_PASS'"
[ -n "$(as_postgres -c "select 1 from pg_database where datname = '$EPE_DB'")" ] ||
    as_postgres -c "create database $EPE_DB owner $EPE_DB_USER"
export PGPASSWORD=$EPE_DB_PASS PGOPTIONS="-c client_min_messages=warning"
psql -q -v ON_ERROR_STOP=1 -h localhost -U "$EPE_DB_USER" -d "$EPE_DB" -f schema.sql -f - \
    -v user="$ESS_API_USER" -v pass="$ESS_API_PASS" -v key="$ESS_API_KEY" -v url="$ESS_API_URL" <<'SQL'
insert into subregistry values ('ESS', 'WebApiConnection', :'user', :'pass', :'key', :'url')
    on conflict (regid, subregid) do update set regproperty1 = excluded.regproperty1,
    regproperty2 = excluded.regproperty2, regproperty3 = excluded.regproperty3,
    regproperty4 = excluded.regproperty4;
SQL
