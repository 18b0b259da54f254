#!/bin/bash
# Starts the loader as a user runs it, with the stand-ins of what these machines lack (see README).
# Build first with ./build.sh. Without a screen, the window opens in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
BIN=002_WL800Loader/bin/Debug/net48
export WL800_WIFI_DIR="${WL800_WIFI_DIR:-/tmp/wl800-wifi}"
mkdir -p "$WL800_WIFI_DIR"
cd "$BIN"
if [ -n "${DISPLAY:-}" ]; then mono WL800_Loader.exe; else xvfb-run -a -s "-screen 0 1280x900x24" mono WL800_Loader.exe; fi
