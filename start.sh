#!/usr/bin/env bash
# Starts ProductConfig with the meter stand-in at the far end of a pseudo-terminal pair.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/build.sh
dotnet build -v q -nologo ProductConfig.sln
export LD_PRELOAD="$PWD/stubs/bin/ptyshim.so"
dir=/tmp/productconfig
mkdir -p "$dir"
rm -f "$dir/port" "$dir/meter"
socat pty,raw,echo=0,link="$dir/port" pty,raw,echo=0,link="$dir/meter" &
pids=$!
trap 'kill $pids 2>/dev/null || true' EXIT
while [ ! -e "$dir/port" ] || [ ! -e "$dir/meter" ]; do sleep 0.1; done
mono stubs/Meter/bin/Debug/net48/Meter.exe "$dir/meter" &
pids="$pids $!"
echo "Type this port into the Port box: $dir/port"
mono src/ProductConfig/bin/Debug/net48/ProductConfig.exe
