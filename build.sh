#!/bin/bash
# Builds every project and runs the tests under Mono, in a virtual X display, with the pty shim
# of the module's stand-in loaded (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build WL800.slnx
LD_PRELOAD=$PWD/stubs/ModuleSim/bin/Debug/net48/ptyshim.so MONO_IOMAP=all \
    xvfb-run -a mono tests/WL800.Tests/bin/Debug/net48/xunit.console.exe tests/WL800.Tests/bin/Debug/net48/WL800.Tests.dll "$@"
