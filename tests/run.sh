#!/bin/bash
# Sets up the stand-ins, builds, and runs the tests under mono; ends with "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
bash stubs/start.sh
out="$(dotnet build tests -nologo -v q 2>&1)" || { echo "$out"; exit 1; }
export PGHOSTADDR=127.0.0.1 MONO_IOMAP=all
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
rm -f tests/results.xml
set +e
# The working folder is the output folder, where libgdiplus writes the uploaded images.
(cd tests/bin/Debug/net48 && mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" DockMLibrary.Tests.dll -noshadow -xml ../../../results.xml)
code=$?
set -e
passed=$(grep -o 'passed="[0-9]*"' tests/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' tests/results.xml | head -1 | tr -dc 0-9)
errors=$(grep -o 'errors="[0-9]*"' tests/results.xml | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, $((${failed:-0} + ${errors:-0})) failed"
exit $code
