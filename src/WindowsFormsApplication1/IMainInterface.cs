/*
 * Declares the exchanges the window calls: send methods take the port and a finished frame, and
 * receive methods read the port and return decoded bytes ending in a CRC flag or a pass/fail
 * result.
 */
using System.IO.Ports;

namespace WindowsFormsApplication1
{
    public interface IMainInterface
    {
        bool ReivedData(SerialPort port, byte[] dataCompare);
        byte[] ReivedData_Input(SerialPort port);
        byte[] ReivedData_Modbus(SerialPort port);
        byte[] ReivedData_ModbusAddr256(SerialPort port);
        bool ReivedData_Func16(SerialPort port);
        void SendData(SerialPort port, byte[] data);
        void Write_Multi(SerialPort port, byte[] data);
        void Write_Config(SerialPort port, byte[] data);
    }
}
