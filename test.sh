#!/usr/bin/env bash
# Builds and runs all tests; on a fresh machine it first installs and starts what they need.
set -euo pipefail
cd "$(dirname "$0")"
bash db/setup.sh
dotnet build stubs/EssWebApi/EssWebApi.csproj
ODBCINI="$PWD/db/odbc.ini" dotnet test tests/EasyPayClientService.Tests
