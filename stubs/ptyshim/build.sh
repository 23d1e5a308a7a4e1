#!/usr/bin/env bash
# Stand-in tooling (not part of the product): builds the LD_PRELOAD pty shim (see ptyshim.c)
# as libptyshim.so next to this script.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
