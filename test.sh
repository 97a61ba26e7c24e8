#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under mono and a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build tests/StatusAlerts.Tests.csproj -nologo -v quiet
bash stubs/regional_settings.sh
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
status=0
xvfb-run -a mono "$runner" tests/bin/StatusAlerts.Tests.dll -parallel none -noshadow > "$log" 2>&1 || status=$?
grep -v '^[0-9][0-9]:[0-9][0-9]:' "$log" | grep -v '^HPLaserJetService\|^PrintQueueMonitor' || true
total=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' "$log" | tail -n 1)
rm -f "$log"
if [ -n "$total" ]; then
  set -- $total
  echo "$(( $1 - $2 - $3 )) passed, $(( $2 + $3 )) failed"
fi
exit $status
