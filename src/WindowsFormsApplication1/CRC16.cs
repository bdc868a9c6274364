namespace WindowsFormsApplication1
{
    /// <summary>
    /// The Modbus RTU CRC-16, returned low byte first as it travels on the wire.
    /// </summary>
    public static class CRC16
    {
        public static byte[] ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
