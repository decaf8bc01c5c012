#!/usr/bin/env python3
"""Stand-in for a DMX box on a serial port, not part of the program.

Makes a pseudo-terminal, links its slave side as /dev/serial/by-id/<name> and speaks the
wire format of the box model given on the command line, as the drivers document it:

  V1  ESC 'A' -> 'A' (handshake); ESC 'D' + 256 levels -> 'D'.
  V2  ESC 'A' -> 'A' (handshake); ESC 'D' + 1024 levels (universe 1 then universe 2) -> 'D'.
  V3  ESC 'A' -> 'A' (handshake); ESC 'B' + 5 parameter bytes -> 'B';
      ESC 'C' (re-init) -> 'C'; ESC 'D' + 512 levels -> 517-byte input frame:
      byte 0 start code 0, bytes 1..511 input channels 1..511, byte 512 status flag (0), then 0s.

It prints "out <channel> <level>" for each output level that changes (channels from 1; for V2,
513..1024 are universe 2), "param ..." for V3 parameters, "reinit" for V3 re-init, and reads
"<channel> <level>" lines on its standard input as the V3 DMX input levels.

Usage: boitier.py V1|V2|V3 <name>   (the program is started with LD_PRELOAD=libmodemshim.so)
"""
import os
import pty
import select
import signal
import sys
import time
import tty

NB_SORTIES = {"V1": 256, "V2": 1024, "V3": 512}


def main():
	if len(sys.argv) != 3 or sys.argv[1] not in NB_SORTIES:
		sys.exit("usage: boitier.py V1|V2|V3 <name>")
	modele, nom = sys.argv[1], sys.argv[2]
	nbsorties = NB_SORTIES[modele]
	# Stopped by a signal, the box still removes its link (see the finally below).
	signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
	maitre, esclave = pty.openpty()
	tty.setraw(esclave)
	# The slave stays open here, so the master keeps working while the program closes and
	# reopens the port.
	dossier = "/dev/serial/by-id"
	os.makedirs(dossier, exist_ok=True)
	lien = os.path.join(dossier, nom)
	if os.path.lexists(lien):
		os.remove(lien)
	os.symlink(os.ttyname(esclave), lien)
	print("box %s on %s (%s)" % (modele, lien, os.ttyname(esclave)), flush=True)

	sorties = [0] * nbsorties
	entrees = [0] * 512
	buf = bytearray()
	lectures = [maitre, 0]
	dernier = time.monotonic()
	try:
		while True:
			prets, _, _ = select.select(lectures, [], [])
			if 0 in prets:
				lu = os.read(0, 4096)
				if not lu:
					# Standard input closed: the box goes on without input levels.
					lectures = [maitre]
					continue
				for ligne in lu.decode().splitlines():
					mots = ligne.split()
					if len(mots) == 2 and 1 <= int(mots[0]) <= 511:
						entrees[int(mots[0])] = int(mots[1]) & 0xFF
				continue
			donnees = os.read(maitre, 4096)
			# A command left half-read for a while is dropped, so a program that gave up
			# mid-frame finds the box in step again.
			if buf and time.monotonic() - dernier > 0.3:
				buf.clear()
			dernier = time.monotonic()
			buf += donnees
			while len(buf) >= 2:
				if buf[0] != 27:
					del buf[0]
					continue
				cmd = chr(buf[1])
				if cmd == "A":
					del buf[:2]
					os.write(maitre, b"A")
				elif cmd == "B" and modele == "V3":
					if len(buf) < 7:
						break
					p = buf[2:7]
					del buf[:7]
					print("param circuits %d break %d mab %d merge %d sync %d interval %d" % (
						(p[0] + 1) * 2, p[1], p[2], p[3] & 1, (p[3] >> 1) & 1, p[4]), flush=True)
					os.write(maitre, b"B")
				elif cmd == "C" and modele == "V3":
					del buf[:2]
					print("reinit", flush=True)
					os.write(maitre, b"C")
				elif cmd == "D":
					if len(buf) < 2 + nbsorties:
						break
					niveaux = buf[2:2 + nbsorties]
					del buf[:2 + nbsorties]
					for i, v in enumerate(niveaux):
						if v != sorties[i]:
							sorties[i] = v
							print("out %d %d" % (i + 1, v), flush=True)
					if modele == "V3":
						trame = bytearray(517)
						trame[1:512] = bytes(entrees[1:512])
						os.write(maitre, bytes(trame))
					else:
						os.write(maitre, b"D")
				else:
					del buf[0]
	finally:
		if os.path.islink(lien) and os.readlink(lien) == os.ttyname(esclave):
			os.remove(lien)


if __name__ == "__main__":
	main()
