#!/usr/bin/env bash
# Builds the LD_PRELOAD stand-in (ptyshim.c) into stubs/bin/ptyshim.so when it is missing or older.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f bin/ptyshim.so ] || [ ptyshim.c -nt bin/ptyshim.so ]; then
    mkdir -p bin
    gcc -shared -fPIC -O2 -Wall -o bin/ptyshim.so ptyshim.c -ldl
fi
