#!/usr/bin/env bash
# Starts the stand-in services, builds everything and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/start.sh
dotnet build tests/Integration.Tests -nologo -v q
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
run() {
  mono "$runner" tests/Integration.Tests/bin/Debug/net48/Integration.Tests.dll -noshadow -parallel none "$@" | tee -a "$log"
  return "${PIPESTATUS[0]}"
}
status=0
if [ $# -gt 0 ]; then
  run "$@" || status=$?
else
  # Under Mono, once System.Web is loaded (RazorPay's VerifySignature reads its query string with
  # HttpUtility), the configuration system is swapped and appSettings reads come back empty, so the
  # Shopse tests, which read their key from appSettings, run in a runner of their own.
  run -noclass Integration.Tests.ShopseTests || status=$?
  run -class Integration.Tests.ShopseTests || status=$?
fi
# The runners' summaries as one plain closing line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" \
  | awk '{ t += $1; e += $2; f += $3; s += $4 } END { print "Tests: " t - e - f - s " passed, " e + f " failed, " s " skipped" }'
rm -f "$log"
exit "$status"
