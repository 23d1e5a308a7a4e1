#!/bin/sh
# Stand-in (not part of the product): starts the software Phoenix printer by hand on Linux.
# Usage: stubs/PhoenixPrinter/start.sh [REVISION] [MODEL] [bootloader] (defaults: a SEN2 1.22
# revision text, model byte 6; "bootloader" starts it waiting in its bootloader).
# socat makes the pty pair $PHX_PORT (default /dev/ttyUSB_PHX0, root needed for /dev) <-> $PHX_FAR
# (default /tmp/phx_far); the stand-in serves the far end until Ctrl+C. Programs that open the near
# end with Mono need LD_PRELOAD=.../libptyshim.so (stubs/ptyshim).
set -e
here=$(cd "$(dirname "$0")" && pwd)
near=${PHX_PORT:-/dev/ttyUSB_PHX0}
far=${PHX_FAR:-/tmp/phx_far}
dotnet build "$here/PhoenixPrinter.csproj" -nologo -v q >/dev/null
socat pty,raw,echo=0,link="$near" pty,raw,echo=0,link="$far" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT INT TERM
while [ ! -e "$far" ]; do sleep 0.1; done
mono "$here/bin/Debug/net48/PhoenixPrinter.exe" "$far" "${1:-1.22PHXFW1258-SEN2-001.22}" "${2:-6}" ${3:-}
