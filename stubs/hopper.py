#!/usr/bin/env python3
"""Stand-in for a ccTalk coin hopper, the device that the configuration tool talks to.

It opens a pseudo-terminal in raw mode and links its slave side to the port name given (such as
/dev/ttyUSB0, a name that Mono lists as a serial port), then answers there, as one hopper at one
address, the frames that frmMAIN sends. Every byte received is echoed first, as on the one-wire ccTalk
bus. After each frame it prints the frame ("rx ...") and, after each answer, what it holds ("state"
and tab-separated key=value pairs), so that a person or a test can follow it. It is not a model of any
real hopper: coins are paid one at each status request, from the stock given.
"""
import argparse
import os
import select
import signal
import sys
import tty

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument("port", help="the name to link, such as /dev/ttyUSB0")
parser.add_argument("--address", type=int, default=3)
parser.add_argument("--serial", type=int, default=70000)
parser.add_argument("--product", default="SCH-700/U1S", help="product code, padded to 12 characters")
parser.add_argument("--coin", default="GB100A", help="coin ID, 6 characters; empty: 171 is not answered")
parser.add_argument("--manufacturer", default="CHL")
parser.add_argument("--revision", default="V1.05")
parser.add_argument("--category", default="Payout")
parser.add_argument("--build", default="STD")
parser.add_argument("--stock", type=int, default=100, help="coins in the hopper")
hopper = parser.parse_args()
hopper.product = hopper.product.ljust(12)
hopper.enabled = False
# The last payout, as command 166 answers it: event counter, coins still to pay, paid, unpaid.
payout = [0, 0, 0, 0]

TEXTS = {244: "product", 171: "coin", 246: "manufacturer", 241: "revision", 245: "category", 192: "build"}


def answer(command, data):
    """Returns the data of the reply to a frame addressed to this hopper, or None for no reply."""
    if (command, len(data)) in ((254, 0), (251, 1)):
        return b""
    if command == 242 and not data:
        return hopper.serial.to_bytes(3, "little")
    if command in TEXTS and not data:
        return getattr(hopper, TEXTS[command]).encode("latin-1") or None
    if command == 164 and len(data) == 1:
        hopper.enabled = data[0] == 165
        return b""
    if command == 255 and data in (b"\x0f", b"\x0e"):
        return b""
    if command == 255 and data[:2] == b"\x77\x02" and len(data) == 5:
        hopper.serial = int.from_bytes(data[2:], "big")
        return b""
    if command == 255 and data[:2] == b"\x77\x0b" and len(data) == 8:
        hopper.coin = data[2:].decode("latin-1")
        return b""
    if command == 255 and data[:2] == b"\x77\x03" and len(data) == 14:
        hopper.product = data[2:].decode("latin-1")
        return b""
    if command == 167 and len(data) == 4:
        if hopper.enabled:
            payout[:] = [payout[0] % 255 + 1, data[3], 0, 0]
        return b""
    if command == 166 and not data:
        if payout[1] and hopper.stock:
            hopper.stock -= 1
            payout[1:3] = [payout[1] - 1, payout[2] + 1]
        elif payout[1]:  # out of coins: the rest stays unpaid
            payout[1:] = [0, payout[2], payout[3] + payout[1]]
        return bytes(payout)
    return None


def main():
    if os.path.exists(hopper.port) and not os.path.islink(hopper.port):
        sys.exit(hopper.port + " is a real device: name another port")
    master, slave = os.openpty()
    tty.setraw(slave)
    os.symlink(os.ttyname(slave), hopper.port + ".new")
    os.replace(hopper.port + ".new", hopper.port)

    def stop(*_):
        if os.path.realpath(hopper.port) == os.ttyname(slave):
            os.remove(hopper.port)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready", hopper.port, flush=True)
    received = b""
    while True:
        if not select.select([master], [], [], 0.2)[0]:
            received = b""  # a pause ends a partial frame
            continue
        chunk = os.read(master, 256)
        os.write(master, chunk)
        received += chunk
        while len(received) >= 2 and len(received) >= received[1] + 5:
            frame, received = received[:received[1] + 5], received[received[1] + 5:]
            print("rx", *frame, flush=True)
            if sum(frame) % 256 or frame[0] not in (0, hopper.address):
                continue
            data = answer(frame[3], frame[4:-1])
            if data is None:
                continue
            reply = bytes([1, len(data), hopper.address, 0]) + data
            os.write(master, reply + bytes([-sum(reply) % 256]))
            if frame[3] == 251:
                hopper.address = frame[4]
            print("state", *("%s=%s" % (key, getattr(hopper, key)) for key in
                             ("address", "serial", "product", "coin", "stock", "enabled")), sep="\t", flush=True)


if __name__ == "__main__":
    main()
