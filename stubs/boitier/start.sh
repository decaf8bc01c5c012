#!/bin/sh
# Stand-in for a DMX box on a serial port, not part of the program.
# Builds the modem-line shim (once) and starts the box emulator.
# Usage: stubs/boitier/start.sh V1|V2|V3 [name]   (name defaults to boitier-<model>)
# Then start the program with LD_PRELOAD pointing at the shim (printed below).
ici=$(cd "$(dirname "$0")" && pwd)
if [ ! -f "$ici/libmodemshim.so" ]; then
	gcc -shared -fPIC -o "$ici/libmodemshim.so.tmp$$" "$ici/modemshim.c" -ldl || exit 1
	mv "$ici/libmodemshim.so.tmp$$" "$ici/libmodemshim.so"
fi
echo "start the program with: LD_PRELOAD=$ici/libmodemshim.so mono src/bin/Debug/net48/DMX2.exe"
exec python3 -u "$ici/boitier.py" "${1:-V3}" "${2:-boitier-${1:-V3}}"
