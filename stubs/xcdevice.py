#!/usr/bin/env python3
"""The board's stand-in, not part of XCMangler: the SPI board is a device that is not here.

It opens a pseudo-terminal, links it as COM1 (or the name given) in the current folder, prints
each command line that it receives, and answers it with one SPI loopback frame, as XCMangler
decodes it: marker 0E, length N (the bytes of the line), then the N bytes sent and the same N
bytes looped back. Each half is followed by one padding byte, except on a one-byte line. A
line is the bytes that arrive together: XCMangler pauses 160 ms after each line.

    python3 xcdevice.py [NAME]

Mono's SerialPort needs serialshim.so preloaded to open the pty (see serialshim.c).
"""
import os
import select
import sys
import tty

PADDING = 0x00


def half(line):
    if len(line) == 1:
        return line
    return line + bytes([PADDING])


def frame(line):
    return bytes([0x0E, len(line)]) + half(line) + half(line)


def main():
    name = sys.argv[1] if len(sys.argv) > 1 else "COM1"
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(name):
        os.remove(name)
    os.symlink(os.ttyname(slave), name)
    print("board on " + name, flush=True)
    try:
        while True:
            line = os.read(master, 256)
            # The bytes of one line come one write at a time; a quiet 50 ms ends the line.
            while select.select([master], [], [], 0.05)[0]:
                line += os.read(master, 256)
            print(" ".join("%02X" % b for b in line), flush=True)
            os.write(master, frame(line))
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(name)


if __name__ == "__main__":
    main()
