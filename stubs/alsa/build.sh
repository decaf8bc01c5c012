#!/bin/sh
# STAND-IN for the ALSA MIDI sequencer, NOT part of the program: builds the stand-in
# stubs/alsa/libasound.so.2 (soname libasound.so.2) from alsa_seq_stub.c against Debian's
# libasound2-dev headers. Needs gcc and libasound2-dev.
# Start the program with it (from the repository root):
#   LD_LIBRARY_PATH=stubs/alsa DMX2_MIDI_FIFO=/tmp/midi.fifo mono src/bin/Debug/net48/DMX2.exe
#   echo "cc 1 7 100" > /tmp/midi.fifo     # see alsa_seq_stub.c for the line syntax
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -Wl,-soname,libasound.so.2 -o libasound.so.2.tmp alsa_seq_stub.c -lpthread
mv libasound.so.2.tmp libasound.so.2
