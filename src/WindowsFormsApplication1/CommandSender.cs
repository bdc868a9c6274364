/*
 * Plain holder for a serial frame's slave address, function byte and byte arrays for payload,
 * checksum and received data.
 */
namespace WindowsFormsApplication1
{
    public class CommandSender
    {
        public byte SlaveAddress { get; set; }
        public byte Function { get; set; }
        public byte[] SendData { get; set; }
        public byte[] CheckSum { get; set; }
        public byte[] Data_In { get; set; }
        public byte[] Data_Modbus { get; set; }
        public byte[] Data_ModbusAddr256 { get; set; }
    }
}
