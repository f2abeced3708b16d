#!/usr/bin/env python3
# Stand-in for the USB dongle's serial answer: socat runs this on the pty's other side. Every probe
# 43 59 00 FC 00 00 that the tool sends is answered with 8 bytes starting BD A7.
import os

PROBE = bytes([0x43, 0x59, 0x00, 0xFC, 0x00, 0x00])
ANSWER = bytes([0xBD, 0xA7, 0x00, 0xFC, 0x00, 0x02, 0x00, 0x00])

received = b""
while True:
    data = os.read(0, 256)
    if not data:
        break
    received += data
    while PROBE in received:
        received = received[received.index(PROBE) + len(PROBE):]
        os.write(1, ANSWER)
    received = received[-(len(PROBE) - 1):]
