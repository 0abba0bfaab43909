#!/usr/bin/env bash
# Builds the whole solution, then runs the tests under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ALE.sln
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
set +e
mono "$runner" tests/bin/Debug/net48/ALE.Tests.dll | tee "$log"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$log" | tail -1)
read -r total errors failed skipped <<<"$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "tests: $((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit "$status"
