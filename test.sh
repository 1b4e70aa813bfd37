#!/usr/bin/env bash
# Builds and starts StudentCenter (start.sh) on a fresh copy of the sample database, runs the tests
# against it over HTTP, then stops what it started. Exits non-zero when a test fails.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run
rm -f run/*.pid run/StudentCenter.db*
trap 'kill $(cat run/*.pid) 2>/dev/null || true' EXIT
./start.sh
dotnet build tests -c Release
STUDENTCENTER_LOG="$PWD/run/c:\\log\\ASPXCGILog.txt" \
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Release/net48/StudentCenter.Tests.dll
