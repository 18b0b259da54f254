#!/bin/bash
# Starts the loader as a user runs it, with the stand-ins of what these machines lack (see README):
# a pseudo-terminal pair for the USB-serial adapter (/dev/ttyUSB90, settings.ini's COM port), the
# module's stand-in on its other end and on loopback TCP (with the test rig's model), and the
# Wi-Fi adapter's folder. The module's console stays in front: b + Enter presses its button,
# q + Enter ends everything. Build first with ./build.sh. Without a screen, the window opens in a
# virtual X display. Runs as root (the /dev link).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
BIN=$ROOT/WL800_Loader/bin/Debug/net48
SIM=$ROOT/stubs/ModuleSim/bin/Debug/net48
export WL800_WIFI_DIR="${WL800_WIFI_DIR:-/tmp/wl800-wifi}"
export LD_PRELOAD=$SIM/ptyshim.so MONO_IOMAP=all
mkdir -p "$WL800_WIFI_DIR"
[ -e "$WL800_WIFI_DIR/home.ap" ] || { echo WPA2-PSK > "$WL800_WIFI_DIR/home.ap"; echo home > "$WL800_WIFI_DIR/current"; }
socat pty,raw,echo=0,link=/dev/ttyUSB90 pty,raw,echo=0,link=/tmp/wl800-module-tty & SOCAT=$!
trap 'kill $SOCAT $APP 2>/dev/null || true' EXIT
sleep 1
RUN=(mono WL800_Loader.exe)
[ -n "${DISPLAY:-}" ] || RUN=(xvfb-run -a -s "-screen 0 1280x900x24" "${RUN[@]}")
(cd "$BIN" && exec "${RUN[@]}" > "$ROOT/loader.log" 2>&1) & APP=$!
mono "$SIM/ModuleSim.exe" --tty /tmp/wl800-module-tty --port 5050 --rig-port 5051
