#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono; the last line reads "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RobotStudioArc.sln -c Release -nologo -v q
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48 | head -n 1)
log=$(mktemp)
set +e
xvfb-run -a mono "$runner/xunit.console.exe" tests/bin/Release/RobotStudioArc.Tests.dll -noappdomain -parallel none 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E "^\s*=== TEST EXECUTION SUMMARY|Total: [0-9]+" "$log" | tail -n 1)
total=$(sed -nE 's/.*Total: ([0-9]+).*/\1/p' <<<"$summary")
failed=$(sed -nE 's/.*Failed: ([0-9]+).*/\1/p' <<<"$summary")
errors=$(sed -nE 's/.*Errors: ([0-9]+).*/\1/p' <<<"$summary")
skipped=$(sed -nE 's/.*Skipped: ([0-9]+).*/\1/p' <<<"$summary")
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} )); skipped=${skipped:-0}
echo "$(( total - failed - skipped )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ]
