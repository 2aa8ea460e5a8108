#!/usr/bin/env bash
# Builds the plug-ins, the stand-ins, the start and the tests, then runs the tests under Xvfb with fresh settings.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
export XDG_CONFIG_HOME=$(mktemp -d)
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll "$@"
