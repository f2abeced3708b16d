#!/usr/bin/env bash
# Builds the solution and runs the tests under a virtual display; ends with the plain line "N passed, N failed".
cd "$(dirname "$0")/.." || exit 1
dotnet build CT868BLEManagementTool.sln -nologo -v q || exit 1
out=$(xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests/CT868BLEManagementTool.Tests.csproj --no-build -nologo 2>&1)
rc=$?
echo "$out"
summary=$(echo "$out" | grep -E "Failed: *[0-9]+, Passed: *[0-9]+" | tail -1)
failed=$(echo "$summary" | sed -E 's/.*Failed: *([0-9]+).*/\1/')
passed=$(echo "$summary" | sed -E 's/.*Passed: *([0-9]+).*/\1/')
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$summary" ] && exit $rc || exit 1
