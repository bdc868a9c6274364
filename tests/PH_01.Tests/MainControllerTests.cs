/*
 * Drives MainController over a pseudo-terminal, where Pty plays the device by writing replies and
 * capturing what the port sent. Each read method is checked with a valid reply and one whose CRC
 * is corrupted, and each write method is checked for passing its frame through unchanged and for
 * judging the acknowledgement. Every test opens its own Pty in a using block, so the port and
 * descriptors close even when an assertion fails.
 */
using System.Linq;
using WindowsFormsApplication1;
using Xunit;

namespace PH_01.Tests
{
    public class MainControllerTests
    {
        static byte[] BadCrc(byte[] frame)
        {
            // Inverting the last byte, the CRC high byte, guarantees a mismatch. It changes the
            // array in place.
            frame[frame.Length - 1] ^= 0xFF;
            return frame;
        }

        // The low byte of each register, 1 to count, then the CRC flag 1.
        static byte[] LowBytes(int count)
        {
            // These match Pty.Registers, where register i has low byte i + 1. LowBytes(3) gives 1
            // 2 3 1.
            return Enumerable.Range(1, count).Select(i => (byte)i).Concat(new byte[] { 1 }).ToArray();
        }

        [Fact]
        public void Crc_is_the_modbus_check_value_low_byte_first()
        {
            // Slave 1 reads 10 registers from address 0. The CRC 0xCDC5 is expected low byte
            // first.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC16.ComputeChecksum(new byte[] { 1, 3, 0, 0, 0, 10 }));
        }

        [Fact]
        public void Input_read_gives_the_low_bytes_or_nine_zeros_on_a_bad_crc()
        {
            using (Pty pty = new Pty())
            {
                pty.Reply(Pty.Registers(4, 8));
                Assert.Equal(LowBytes(8), pty.Controller.ReivedData_Input(pty.Port));
                pty.Reply(BadCrc(Pty.Registers(4, 8)));
                // On a bad CRC the result keeps its length of 9: eight zeros and a zero flag.
                Assert.Equal(new byte[9], pty.Controller.ReivedData_Input(pty.Port));
            }
        }

        [Fact]
        public void Modbus_read_gives_22_low_bytes_flagged_by_the_crc()
        {
            using (Pty pty = new Pty())
            {
                pty.Reply(Pty.Registers(3, 22));
                Assert.Equal(LowBytes(22), pty.Controller.ReivedData_Modbus(pty.Port));
                pty.Reply(BadCrc(Pty.Registers(3, 22)));
                Assert.Equal(0, pty.Controller.ReivedData_Modbus(pty.Port).Last());
            }
        }

        [Fact]
        public void Read_256_gives_both_bytes_of_16_registers_flagged_by_the_crc()
        {
            using (Pty pty = new Pty())
            {
                byte[] reply = Pty.Registers(3, 16);
                pty.Reply(reply);
                // Skip(3) drops the slave, function and byte count, and Take(32) keeps the 16
                // registers high byte first.
                Assert.Equal(reply.Skip(3).Take(32).Concat(new byte[] { 1 }), pty.Controller.ReivedData_ModbusAddr256(pty.Port));
                pty.Reply(BadCrc(Pty.Registers(3, 16)));
                byte[] bad = pty.Controller.ReivedData_ModbusAddr256(pty.Port);
                Assert.Equal(33, bad.Length);
                Assert.Equal(0, bad[32]);
            }
        }

        [Fact]
        public void Write_register_sends_the_frame_and_checks_its_echo()
        {
            using (Pty pty = new Pty())
            {
                // Slave 1 writes 0x1234 to register 5.
                byte[] frame = Pty.WithCrc(1, 6, 0, 5, 0x12, 0x34);
                pty.Controller.SendData(pty.Port, frame);
                Assert.Equal(frame, pty.Sent());
                pty.Reply(frame);
                Assert.True(pty.Controller.ReivedData(pty.Port, frame));
                // A short reply does not match on the bytes left from the one before.
                pty.Reply(frame.Take(5).ToArray());
                Assert.False(pty.Controller.ReivedData(pty.Port, frame));
                // The reply carries a valid CRC of its own, yet it differs from the sent frame, so
                // it must not pass.
                pty.Reply(Pty.WithCrc(1, 6, 0, 5, 0x12, 0x35));
                Assert.False(pty.Controller.ReivedData(pty.Port, frame));
            }
        }

        [Fact]
        public void Write_multi_sends_41_bytes_and_counts_only_a_function_16_acknowledgement()
        {
            using (Pty pty = new Pty())
            {
                // The bytes are arbitrary, and only the pass-through and the 41-byte length of a
                // 16-register block write matter.
                byte[] frame = Enumerable.Range(0, 41).Select(i => (byte)i).ToArray();
                pty.Controller.Write_Multi(pty.Port, frame);
                Assert.Equal(frame, pty.Sent());
                // The acknowledgement echoes start 0x0100 (256) and quantity 16.
                pty.Reply(Pty.WithCrc(1, 16, 1, 0, 0, 16));
                Assert.True(pty.Controller.ReivedData_Func16(pty.Port));
                // The same fields under function 6 are rejected.
                pty.Reply(Pty.WithCrc(1, 6, 1, 0, 0, 16));
                Assert.False(pty.Controller.ReivedData_Func16(pty.Port));
            }
        }

        [Fact]
        public void Write_config_sends_21_bytes()
        {
            using (Pty pty = new Pty())
            {
                // 21 bytes is the length of the six-register config write.
                byte[] frame = Enumerable.Range(0, 21).Select(i => (byte)i).ToArray();
                pty.Controller.Write_Config(pty.Port, frame);
                Assert.Equal(frame, pty.Sent());
            }
        }
    }
}
