#!/usr/bin/env bash
# Builds the LD_PRELOAD stand-in (hostshim.c) into stubs/bin/hostshim.so when it is missing or older.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f bin/hostshim.so ] || [ hostshim.c -nt bin/hostshim.so ]; then
    mkdir -p bin
    gcc -shared -fPIC -O2 -Wall -o bin/hostshim.so hostshim.c -ldl
fi
