#!/usr/bin/env python3
"""Stand-in for the BLE module, a device that is not here: its CPU's serial bootloader and, behind the
CPU's application, its BlueNRG chip, on a pseudo-terminal.

Usage: ble_module.py PORT OUTDIR

PORT (for example /dev/ttyUSB0) becomes a link to the pty's slave side. The program's modem lines
come from pty_lines.so (preloaded into it) through the FIFO /tmp/pty_lines.<pts number>: DTR holds
the CPU in reset; when DTR is released the CPU starts in its bootloader if RTS is clear, else in its
application, which restarts the Bluetooth chip. On leaving (SIGTERM or SIGINT) it writes what each
chip holds into OUTDIR: cpu_flash.bin (the CPU flash from 0x08000000, as far as written) and
bluetooth_sectors.bin (the Bluetooth sectors 1..32). It prints the port's name once it is ready.
"""
import os
import pty
import select
import signal
import struct
import sys
import time
import tty

DTR, RTS = 0x002, 0x004                     # TIOCM_DTR, TIOCM_RTS
ACK, NACK = 0x79, 0x1F
FLASH_START = 0x08000000
BOOTLOADER_VERSION = 0x31
BOOTLOADER_COMMANDS = bytes([0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x44, 0x63, 0x73, 0x82, 0x92])
MASS_ERASE_SECONDS = 1.5                    # as on a large flash, longer than a plain command's 1 s reply
SECTOR_BASE, SECTOR_SIZE, SECTOR_COUNT = 0x10010000, 2048, 32
FIRST_SECTOR_ADDRESS = SECTOR_BASE + SECTOR_SIZE
BUFFER_SIZE = 248                           # a write frame (6 header bytes and the data) fits its one-byte length
APPLICATION_STARTED, UPDATER_BY_COMMAND, UPDATER_BY_BAD_FLAG = 0x01, 0x02, 0x03
STATUS_SUCCESS, STATUS_UNKNOWN_COMMAND, STATUS_INVALID_PARAMETERS = 0x00, 0x01, 0x12


def xor(data, start=0):
    for b in data:
        start ^= b
    return start


def updater_crc(data):
    """The word-wise CRC of checksum.updater_calc_crc."""
    crc = 0
    for (word,) in struct.iter_unpack('<I', data):
        crc ^= word
        for _ in range(32):
            crc = ((crc << 1) ^ (0x04C11DB7 if crc & 0x80000000 else 0)) & 0xFFFFFFFF
    return crc


def flash_write(memory, offset, data):
    """Flash programming only clears bits: an erased byte (0xFF) takes the data as it is."""
    for i, b in enumerate(data):
        memory[offset + i] &= b


class module:
    def __init__(self, master):
        self.master = master
        self.lines = 0
        self.rx = bytearray()
        self.chip = None                    # the protocol now on the line: a generator asking for byte counts
        self.wanted = 0
        self.cpu_flash = bytearray()        # erased flash reads 0xFF
        self.ble_flag = True                # set: the Bluetooth application is valid
        self.ble_updater_mode = False
        self.ble_sectors = bytearray(b'\xff' * SECTOR_SIZE * SECTOR_COUNT)

    def send(self, *data):
        os.write(self.master, bytes(data))

    # The modem lines.
    def set_lines(self, lines):
        if (self.lines & DTR) and not (lines & DTR):
            if lines & RTS:
                self.start(self.bluetooth())
                self.restart_bluetooth()
            else:
                self.start(self.bootloader())
        elif lines & DTR:
            self.chip = None                # held in reset
        self.lines = lines

    def start(self, chip):
        self.rx.clear()
        self.chip = chip
        self.wanted = next(chip)

    def feed(self, data):
        if self.chip is None:
            return
        self.rx += data
        while len(self.rx) >= self.wanted:
            part, self.rx = bytes(self.rx[:self.wanted]), self.rx[self.wanted:]
            self.wanted = self.chip.send(part)

    # The CPU's serial bootloader.
    def bootloader(self):
        while (yield 1) != b'\x7f':
            pass
        self.send(ACK)
        while True:
            command, complement = yield 2
            if command ^ complement != 0xFF:
                self.send(NACK)
            elif command == 0x00:           # Get
                self.send(ACK, len(BOOTLOADER_COMMANDS), BOOTLOADER_VERSION, *BOOTLOADER_COMMANDS, ACK)
            elif command == 0x44:           # Extended Erase: only the global mass erase is served
                self.send(ACK)
                if (yield 3) == b'\xff\xff\x00':
                    time.sleep(MASS_ERASE_SECONDS)
                    self.cpu_flash = bytearray()
                    self.send(ACK)
                else:
                    self.send(NACK)
            elif command == 0x31:           # Write Memory
                self.send(ACK)
                offset = yield from self.address()
                if offset is None:
                    continue
                count = yield 1
                data = yield count[0] + 2
                if xor(count + data) != 0:
                    self.send(NACK)
                    continue
                data = data[:-1]
                self.cpu_flash.extend(b'\xff' * (offset + len(data) - len(self.cpu_flash)))
                flash_write(self.cpu_flash, offset, data)
                self.send(ACK)
            elif command == 0x11:           # Read Memory
                self.send(ACK)
                offset = yield from self.address()
                if offset is None:
                    continue
                count, complement = yield 2
                if count ^ complement != 0xFF:
                    self.send(NACK)
                    continue
                data = self.cpu_flash[offset:offset + count + 1]
                self.send(ACK, *(data + b'\xff' * (count + 1 - len(data))))
            else:
                self.send(NACK)

    def address(self):
        data = yield 5
        if xor(data) != 0 or int.from_bytes(data[:4], 'big') < FLASH_START:
            self.send(NACK)
            return None
        self.send(ACK)
        return int.from_bytes(data[:4], 'big') - FLASH_START

    # The Bluetooth chip, reached while the CPU runs its application.
    def restart_bluetooth(self):
        self.ble_updater_mode = not self.ble_flag
        self.initialized(APPLICATION_STARTED if self.ble_flag else UPDATER_BY_BAD_FLAG)

    def initialized(self, reason):
        self.send(0x04, 0xFF, 0x03, 0x01, 0x00, reason)

    def complete(self, opcode, status, values=b''):
        self.send(0x04, 0x0E, 4 + len(values), 0x01, *struct.pack('<HB', opcode, status), *values)

    def bluetooth(self):
        while True:
            if (yield 1) != b'\x01':
                continue
            opcode, length = struct.unpack('<HB', (yield 3))
            parameters = yield length
            if opcode == 0xFC20:            # updater start
                self.ble_updater_mode = True
                self.initialized(UPDATER_BY_COMMAND)
            elif not self.ble_updater_mode:
                self.complete(opcode, STATUS_UNKNOWN_COMMAND)
            elif opcode == 0xFC21:          # reboot
                self.restart_bluetooth()
            elif opcode == 0xFC23:          # buffer size
                self.complete(opcode, STATUS_SUCCESS, struct.pack('<H', BUFFER_SIZE))
            elif opcode in (0xFC24, 0xFC25):  # erase flag, reset flag
                self.ble_flag = opcode == 0xFC25
                self.complete(opcode, STATUS_SUCCESS)
            elif opcode == 0xFC26:          # erase sector
                offset = self.sector_offset(parameters[:4])
                if offset is None or len(parameters) != 4:
                    self.complete(opcode, STATUS_INVALID_PARAMETERS)
                    continue
                self.ble_sectors[offset:offset + SECTOR_SIZE] = b'\xff' * SECTOR_SIZE
                self.complete(opcode, STATUS_SUCCESS)
            elif opcode == 0xFC27:          # write data block
                address, size = struct.unpack('<IH', parameters[:6])
                offset, data = address - FIRST_SECTOR_ADDRESS, parameters[6:]
                if size != len(data) or offset < 0 or offset + size > len(self.ble_sectors):
                    self.complete(opcode, STATUS_INVALID_PARAMETERS)
                    continue
                flash_write(self.ble_sectors, offset, data)
                self.complete(opcode, STATUS_SUCCESS)
            elif opcode == 0xFC29:          # calculate CRC
                offset = self.sector_offset(parameters[:4])
                count = parameters[4] if len(parameters) == 5 else 0
                if offset is None or count < 1 or offset + count * SECTOR_SIZE > len(self.ble_sectors):
                    self.complete(opcode, STATUS_INVALID_PARAMETERS)
                    continue
                crc = updater_crc(self.ble_sectors[offset:offset + count * SECTOR_SIZE])
                self.complete(opcode, STATUS_SUCCESS, struct.pack('<I', crc))
            else:
                self.complete(opcode, STATUS_UNKNOWN_COMMAND)

    @staticmethod
    def sector_offset(address_bytes):
        """Offset into sectors 1..32 of a sector's start address, or None."""
        if len(address_bytes) != 4:
            return None
        offset = struct.unpack('<I', address_bytes)[0] - FIRST_SECTOR_ADDRESS
        if offset < 0 or offset % SECTOR_SIZE or offset >= SECTOR_SIZE * SECTOR_COUNT:
            return None
        return offset

    def save(self, outdir):
        os.makedirs(outdir, exist_ok=True)
        with open(os.path.join(outdir, 'cpu_flash.bin'), 'wb') as f:
            f.write(self.cpu_flash)
        with open(os.path.join(outdir, 'bluetooth_sectors.bin'), 'wb') as f:
            f.write(self.ble_sectors)


def main():
    if len(sys.argv) != 3:
        sys.exit(__doc__)
    port, outdir = sys.argv[1:]
    if os.path.lexists(port) and not os.path.islink(port):
        sys.exit(port + ' exists and is not a link: not replaced')

    master, slave = pty.openpty()
    tty.setraw(slave)
    slave_name = os.ttyname(slave)
    lines_name = '/tmp/pty_lines.' + slave_name.rsplit('/', 1)[1]
    if os.path.lexists(lines_name):
        os.remove(lines_name)
    os.mkfifo(lines_name)
    lines = os.open(lines_name, os.O_RDONLY | os.O_NONBLOCK)
    lines_writer = os.open(lines_name, os.O_WRONLY)   # keeps the FIFO open between the program's writes
    if os.path.lexists(port):
        os.remove(port)
    os.symlink(slave_name, port)

    device = module(master)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(port, flush=True)
    try:
        while True:
            ready = select.select([master, lines], [], [])[0]
            if lines in ready:
                for state in os.read(lines, 64):
                    device.set_lines(state)
            if master in ready:
                device.feed(os.read(master, 4096))
    except KeyboardInterrupt:
        pass
    finally:
        device.save(outdir)
        os.remove(port)
        os.remove(lines_name)
        for fd in (lines_writer, lines, slave, master):
            os.close(fd)


if __name__ == '__main__':
    main()
