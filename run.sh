#!/usr/bin/env bash
# Starts the program with the user's own arguments, after bringing up the payroll database.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bash "$here/db/setup.sh"
exe=$here/src/bin/Debug/net48/EasyPayClientService.exe
[ -f "$exe" ] || dotnet build -v q "$here/src/EasyPayClientService.csproj" >&2
export ODBCINI=$here/db/odbc.ini
exec mono "$exe" "$@"
