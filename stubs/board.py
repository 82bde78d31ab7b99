#!/usr/bin/env python3
"""Stand-in for the board (a device that can't be had here): the R1290I chip's boot monitor and
its AT45DB641E and MT25QL01G flash chips, served on a pseudo-terminal. It speaks the monitor
protocol as Form2.Monitor does and does the work of the flash applets that the program loads
(their files in this folder are placeholders), keeping each chip's contents in a file.

Usage: board.py LINK FLASH_DIR
  LINK       path linked to the pseudo-terminal, to type into the COM Port box (e.g. /tmp/ttyBOARD)
  FLASH_DIR  folder of the chips' files, AT45DB641E.bin and MT25QL01G.bin (new ones start erased)
"""
import os
import pty
import signal
import sys
import termios
import tty

HERE = os.path.dirname(os.path.abspath(__file__))
ACK, NAK = b"\x06", b"\x15"
MAILBOX = 0x24  # bytes at an applet's start that the program writes as its mailbox
CHIP_ID = (0xFFFFF240, 0x819A05A1)
# flash applet: chip, flash size, RAM buffer address, RAM buffer size, erase block
CHIPS = {
    "at45db641e-init-applet.bin": ("AT45DB641E", 0x00840000, 0x20007DF4, 0x18C0, 2112),
    "mt25ql01g-init-applet.bin": ("MT25QL01G", 0x02000000, 0x20008A74, 0x40000, 0x10000),
}
APPLETS = {name: open(os.path.join(HERE, name), "rb").read()
           for name in ["init-applet.bin", "extram-init-applet.bin", *CHIPS]}
SPEEDS = {termios.B115200: 115200, termios.B460800: 460800}


class Board:
    def __init__(self, master, flash_dir):
        self.master, self.flash_dir = master, flash_dir
        self.baud = 115200
        self.pending = bytearray()
        self.pages = {}
        self.chip = None
        self.set_word(*CHIP_ID)

    # The link: bytes pass only while the program's speed on the port equals the device's.
    def linked(self):
        return SPEEDS.get(termios.tcgetattr(self.master)[5]) == self.baud

    def take(self, count):
        while len(self.pending) < count:
            data = os.read(self.master, 4096)
            if self.linked():
                self.pending += data
        data = bytes(self.pending[:count])
        del self.pending[:count]
        return data

    def send(self, data):
        if self.linked():
            os.write(self.master, data)

    # RAM, in pages of 4 KiB
    def store(self, address, data):
        data = memoryview(data)
        while data:
            page, at = divmod(address, 4096)
            n = min(len(data), 4096 - at)
            self.pages.setdefault(page, bytearray(4096))[at:at + n] = data[:n]
            address, data = address + n, data[n:]

    def load(self, address, count):
        out = bytearray()
        while len(out) < count:
            page, at = divmod(address + len(out), 4096)
            n = min(count - len(out), 4096 - at)
            out += self.pages.get(page, bytes(4096))[at:at + n]
        return bytes(out)

    def word(self, address):
        return int.from_bytes(self.load(address, 4), "little")

    def set_word(self, address, value):
        self.store(address, (value & 0xFFFFFFFF).to_bytes(4, "little"))

    def serve(self):
        while True:
            command = self.take(1)
            if command not in (b"N", b"W", b"w", b"S", b"G"):
                continue
            args = bytearray()
            while not args.endswith(b"#"):
                args += self.take(1)
            args = args[:-1].decode().split(",")
            if command == b"N":
                self.send(b"\n\r")
            elif command == b"W":
                self.set_word(int(args[0], 16), int(args[1], 16))
            elif command == b"w":
                self.send(self.load(int(args[0], 16), int(args[1])))
            elif command == b"S":
                self.receive(int(args[0], 16), int(args[1], 16))
            else:
                self.run(int(args[0], 16))
                self.send(ACK)

    def receive(self, address, length):
        """XMODEM-CRC: 133-byte blocks; ACKs a good one, NAKs a bad number or CRC."""
        self.send(b"C")
        data, number = bytearray(), 1
        while True:
            head = self.take(1)
            if head == b"\x04":
                self.send(ACK)
                break
            if head != b"\x01":
                continue
            block = self.take(132)
            if (block[0] == number & 0xFF and block[1] == 0xFF - block[0]
                    and crc16(block[2:130]) == int.from_bytes(block[130:132], "big")):
                data += block[2:130]
                number += 1
                self.send(ACK)
            else:
                self.send(NAK)
        self.store(address, data[:length])

    def run(self, base):
        """Does the job of the applet that memory holds at base, on its mailbox."""
        for name, code in APPLETS.items():
            if self.load(base + MAILBOX, len(code) - MAILBOX) == code[MAILBOX:]:
                break
        else:
            return
        command = self.word(base + 4)
        if name in CHIPS:
            chip, size, buffer, buffer_size, block = CHIPS[name]
            if command == 0:
                self.chip = name
                self.set_word(base + 0xC, size)
                self.set_word(base + 0x10, buffer)
                self.set_word(base + 0x14, buffer_size)
            elif command == 1:
                self.flash(0, b"\xff" * size)
            elif command == 2:
                count = self.word(base + 0x10)
                self.flash(self.word(base + 0x14), self.load(self.word(base + 0xC), count))
                self.set_word(base + 0xC, count)
            elif command == 8:
                start = self.word(base + 0xC) // block * block
                self.flash(start, b"\xff" * min(block, size - start))
                self.set_word(base + 0xC, block)
        elif name == "init-applet.bin":
            self.baud = 460800
        self.set_word(base + 4, ~command)
        self.set_word(base + 8, 0)

    def flash(self, offset, data):
        """Writes data into the selected chip's file at offset."""
        chip, size = CHIPS[self.chip][:2]
        path = os.path.join(self.flash_dir, chip + ".bin")
        if not os.path.exists(path):
            with open(path, "wb") as f:
                f.write(b"\xff" * size)
        with open(path, "r+b") as f:
            f.seek(offset)
            f.write(data)


def crc16(data):
    """XMODEM's CRC-16: polynomial 0x1021, initial value 0."""
    crc = 0
    for byte in data:
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return crc


def main(link, flash_dir):
    os.makedirs(flash_dir, exist_ok=True)
    master, slave = pty.openpty()
    tty.setraw(slave)  # the slave stays open here, so the program can close and reopen it
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        Board(master, flash_dir).serve()
    finally:
        os.remove(link)


if __name__ == "__main__":
    main(*sys.argv[1:3])
