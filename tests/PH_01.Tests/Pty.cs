using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsFormsApplication1;

namespace PH_01.Tests
{
    /// <summary>
    /// A pseudo-terminal pair: the slave opened as the SerialPort, the master played as the device,
    /// and the view that MainController is handed, as the window is.
    /// </summary>
    sealed class Pty : IDisposable, IFormView
    {
        [DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr winsize);
        [DllImport("libc")] static extern IntPtr ttyname(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int poll(int[] fds, uint count, int timeout);
        [DllImport("libc")] static extern int close(int fd);

        int _master;
        int _slave;

        public SerialPort Port { get; }
        public IMainInterface Controller { get; private set; }

        public Pty()
        {
            openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            Port = new SerialPort(Marshal.PtrToStringAnsi(ttyname(_slave)), 9600, Parity.None, 8, StopBits.One);
            Port.Open();
            new MainController(this);
        }

        public void SetController(IMainInterface controller)
        {
            Controller = controller;
        }

        // The device answers; the call returns once the port holds the whole reply.
        public void Reply(byte[] reply)
        {
            write(_master, reply, (IntPtr)reply.Length);
            for (int waited = 0; Port.BytesToRead < reply.Length && waited < 1000; waited += 10)
            {
                Thread.Sleep(10);
            }
        }

        // What the port sent, up to a pause of 300 ms.
        public byte[] Sent()
        {
            List<byte> sent = new List<byte>();
            byte[] buffer = new byte[256];
            // A struct pollfd: the fd, then events POLLIN (1) in the low half of the second int.
            while (poll(new[] { _master, 1 }, 1, 300) > 0)
            {
                int count = (int)read(_master, buffer, (IntPtr)buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    sent.Add(buffer[i]);
                }
            }
            return sent.ToArray();
        }

        public static byte[] WithCrc(params byte[] body)
        {
            List<byte> frame = new List<byte>(body);
            frame.AddRange(CRC16.ComputeChecksum(body));
            return frame.ToArray();
        }

        // A read reply from slave 1: register i holds high byte 0x80 + i and low byte i + 1.
        public static byte[] Registers(byte function, int count)
        {
            List<byte> body = new List<byte> { 1, function, (byte)(count * 2) };
            for (int i = 0; i < count; i++)
            {
                body.Add((byte)(0x80 + i));
                body.Add((byte)(i + 1));
            }
            return WithCrc(body.ToArray());
        }

        public void Dispose()
        {
            Port.Close();
            close(_slave);
            close(_master);
        }
    }
}
