# Stand-in for the weighing scale (a device): answers over a pseudo-terminal as a scale would.
# Usage: python3 stubs/scale.py PORT_PATH MODE ID STATUS WEIGHT UNIT
#   MODE 0 sends the reply over and over unasked, 1 answers ENQ (5) then DC1 (17),
#   2 answers the byte that is its ID. STATUS is ST, US or OL; UNIT is kg, g, oz or ft.
import os, pty, signal, sys, time, tty

path, mode, scale_id, status, weight, unit = sys.argv[1:7]
mode, scale_id = int(mode), int(scale_id)
# A 6-character status header, the weight led by a space or its minus, the unit at the end.
reply = ("%s,GS, %s %s\r\n" % (status, weight, unit)).encode("ascii")

master, slave = pty.openpty()
tty.setraw(slave)
if os.path.lexists(path):
    os.unlink(path)
os.symlink(os.ttyname(slave), path)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
try:
    last = b""
    while True:
        if mode == 0:
            os.write(master, reply)
            time.sleep(0.1)
            continue
        last = (last + os.read(master, 1))[-2:]
        if (mode == 1 and last == b"\x05\x11") or (mode == 2 and last[-1] == scale_id):
            os.write(master, reply)
            last = b""
finally:
    os.unlink(path)
