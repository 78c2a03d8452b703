#!/usr/bin/env bash
# Builds every project and runs every test. The serial tests need socat, and the LD_PRELOAD
# stand-in stubs/ptyshim.c for a pseudo-terminal's modem lines.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/build.sh
LD_PRELOAD="$PWD/stubs/bin/ptyshim.so" dotnet test
