#!/bin/bash
# Builds every project and runs the tests under Mono, in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build WL800.slnx
xvfb-run -a mono tests/WL800.Tests/bin/Debug/net48/xunit.console.exe \
    tests/WL800.Tests/bin/Debug/net48/WL800.Tests.dll
