#!/usr/bin/env bash
# Builds the program and starts it with the sample printers under a virtual display. The
# printers, print queues and saved data are in bin/ (bin/printers, bin/queues, bin/data); an
# extra argument names another settings file. The stand-ins for Windows' regional settings and
# the verification service start with it.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build StatusAlerts.csproj -nologo -v quiet
[ -f stubs/regional_settings.sh ] && bash stubs/regional_settings.sh
service=""
if [ -f stubs/verification_service.py ]; then
  python3 stubs/verification_service.py &
  service=$!
fi
trap '[ -n "$service" ] && kill "$service" 2> /dev/null || true' EXIT
xvfb-run -a mono bin/StatusAlerts.exe "$@"
