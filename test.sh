#!/usr/bin/env bash
# Starts the stand-in services, builds everything and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/start.sh
dotnet build tests/Integration.Tests -nologo -v q
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/Integration.Tests/bin/Debug/net48/Integration.Tests.dll -noshadow -parallel none "$@" | tee /tmp/integration-tests.log
status=${PIPESTATUS[0]}
set -e
# The runner's summary as one plain closing line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/integration-tests.log \
  | awk '{ print "Tests: " $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
exit "$status"
