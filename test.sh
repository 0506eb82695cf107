#!/usr/bin/env bash
# Builds everything and runs every test (needs an X display: DISPLAY must be set).
set -e
cd "$(dirname "$0")"
dotnet build MoonGate.sln -nologo -v q
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/MoonGate.Tests.dll -parallel none
