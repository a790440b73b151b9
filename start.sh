#!/bin/bash
# Starts the program as an installed copy runs: the two registry values of its installer in
# Mono's registry, the device stand-in linked as COM3 in the working folder, the modem-line shim
# preloaded, MONO_IOMAP=all and stubs/ first in PATH (for the website link), on the display in
# $DISPLAY. All of it lies in $TITRETTE_HOME (default ~/.titrette), outside the tracked tree.
# The stand-in reads this terminal while the program runs (v <ml>, z, b, m <id> <value>); the
# program's console output goes to Titrette.log there. Arguments go to the program, e.g.
# -EService or -EBRAND.
set -e
repo=$(cd "$(dirname "$0")" && pwd)
work=${TITRETTE_HOME:-$HOME/.titrette}
make -s -C "$repo/stubs"
dotnet build -v q "$repo/Titrette/Titrette.csproj" >/dev/null

export MONO_REGISTRY_PATH="$work/registry" MONO_IOMAP=all
key="$MONO_REGISTRY_PATH/LocalMachine/software/brand/titrette"
mkdir -p "$key"
cat > "$key/values.xml" <<END
<values>
<value name="Configuration" type="string">$work/Titrette.Evm</value>
<value name="Path" type="string">$work</value>
</values>
END
# A first start gets one instrument on the stand-in's port, opened at start
[ -f "$work/Titrette.Evm" ] || printf 'BRAND - Environment V1.00\n0\nBDiv;1;Titrette1;COM3;;;0.000;;33532;%s;Titrette1.Ptk;-1;-1\n' "$work" > "$work/Titrette.Evm"

cd "$work"
rm -f COM3
"$repo/stubs/bdiv-standin" COM3 12A3456789 <&0 &
standin=$!
trap "kill $standin" EXIT
while [ ! -L COM3 ]; do sleep 0.1; done
PATH="$repo/stubs:$PATH" LD_PRELOAD="$repo/stubs/modemshim.so" mono "$repo/Titrette/bin/Debug/net48/Titrette.exe" "$@" >Titrette.log 2>&1
