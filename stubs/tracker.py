#!/usr/bin/env python3
# Stands in for the GPS tracker on its USB-serial cable: a pseudo-terminal linked under
# /dev/serial/by-id/ (needs root) that answers each #STATUS with the next line of the replies
# file named by its argument, in 64-byte packets at the pace of a 19200 baud line. An empty line
# gives no answer; once the lines run out, the next #STATUS removes the link and closes, as a
# pulled cable would.
import os
import sys
import time
import tty

LINK = '/dev/serial/by-id/usb_Prolific_Technology_Inc._USB-Serial_Controller-if00-port0'

with open(sys.argv[1]) as replies_file:
    replies = replies_file.read().splitlines()

master, slave = os.openpty()
tty.setraw(slave)
os.makedirs(os.path.dirname(LINK), exist_ok=True)
if os.path.islink(LINK):
    os.remove(LINK)
os.symlink(os.ttyname(slave), LINK)
print(LINK, flush=True)

pending = b''
while True:
    pending += os.read(master, 1024)
    while b'\n' in pending:
        line, pending = pending.split(b'\n', 1)
        if line.strip() != b'#STATUS':
            continue
        if not replies:
            os.remove(LINK)
            os.close(master)
            os.close(slave)
            sys.exit()
        reply = replies.pop(0)
        if reply:
            data = reply.encode('ascii') + b'\r\n'
            for at in range(0, len(data), 64):
                os.write(master, data[at:at + 64])
                time.sleep(64 / 1920)
