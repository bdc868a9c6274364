#!/usr/bin/env python3
"""Stand-in for the Modbus RTU device on the serial line: slave 1 with 65536 registers, all 0 at
start, served on the master side of a pseudo-terminal. It prints the slave side's path, the name
to type into Port, then each request and each answer in hex."""
import os
import pty
import tty


def crc(data):
    value = 0xFFFF
    for byte in data:
        value ^= byte
        for _ in range(8):
            value = (value >> 1) ^ 0xA001 if value & 1 else value >> 1
    return bytes([value & 0xFF, value >> 8])


def read(fd, count):
    data = b""
    while len(data) < count:
        data += os.read(fd, count - len(data))
    return data


def answer(frame, registers):
    function = frame[1]
    start = int.from_bytes(frame[2:4], "big")
    count = int.from_bytes(frame[4:6], "big")
    if function in (3, 4):
        body = bytes([1, function, count * 2])
        body += b"".join(value.to_bytes(2, "big") for value in registers[start:start + count])
    elif function == 6:
        registers[start] = count
        return frame
    elif function == 16:
        for i in range(count):
            registers[start + i] = int.from_bytes(frame[7 + 2 * i:9 + 2 * i], "big")
        body = frame[:6]
    else:
        return None
    return body + crc(body)


master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
registers = [0] * 65536
while True:
    frame = read(master, 7)
    frame += read(master, frame[6] + 2 if frame[1] == 16 else 1)
    print("request", frame.hex(" "), flush=True)
    if frame[0] == 1 and crc(frame[:-2]) == frame[-2:]:
        reply = answer(frame, registers)
        if reply:
            os.write(master, reply)
            print("answer ", reply.hex(" "), flush=True)
