#!/usr/bin/env bash
# Starts the program with the user's own arguments, after bringing up the payroll database and, when it
# is not running yet, the Web API stand-in (its lines go to /tmp/esswebapi.log).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bash "$here/db/setup.sh"
. "$here/db/settings.env"
exe=$here/src/bin/Debug/net48/EasyPayClientService.exe
ess=$here/stubs/EssWebApi/bin/Debug/net48/EssWebApi.exe
[ -f "$exe" ] || dotnet build -v q "$here/src/EasyPayClientService.csproj" >&2
[ -f "$ess" ] || dotnet build -v q "$here/stubs/EssWebApi/EssWebApi.csproj" >&2
hostport=${ESS_API_URL#*://}
hostport=${hostport%%/*}
if ! (exec 3<>"/dev/tcp/${hostport%:*}/${hostport##*:}") 2>/dev/null; then
    nohup mono "$ess" "$ESS_API_URL" "$ESS_API_USER" "$ESS_API_PASS" "$ESS_API_KEY" "$here/$ESS_LEAVE_FILE" \
        >>/tmp/esswebapi.log 2>&1 &
    for _ in $(seq 50); do
        (exec 3<>"/dev/tcp/${hostport%:*}/${hostport##*:}") 2>/dev/null && break
        sleep 0.2
    done
fi
export ODBCINI=$here/db/odbc.ini
exec mono "$exe" "$@"
