#!/usr/bin/env bash
# Builds and runs all tests; on a fresh machine it first installs and starts what they need.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet test tests/EasyPayClientService.Tests
