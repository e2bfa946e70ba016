#!/bin/bash
# Builds everything and runs the tests under Mono, in a fresh scratch folder (tests/scratch) with the
# stand-ins laid out and running (stubs/run-with-stubs.sh), on a virtual display.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build SupportLogTool.slnx
runner=$(dotnet msbuild tests/SupportLogTool.Tests.csproj -getProperty:NuGetPackageRoot)xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
timeout 300 xvfb-run -a bash stubs/run-with-stubs.sh tests/scratch \
    mono "$runner" "$root/tests/bin/Debug/net48/SupportLogTool.Tests.dll" -parallel none
