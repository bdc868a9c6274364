/*
 * Sends fixed-length byte frames over a SerialPort and checks the replies. One method compares an
 * 8-byte reply with an expected copy; the others compute CRC16.ComputeChecksum over a fixed prefix
 * of the reply and compare it with the two bytes that follow. The controller is built around a
 * view and registers itself on it, so the view holds the controller and drives these calls. The
 * frame parsers read only what is already buffered into a fresh zeroed array, so a reply that has
 * not fully arrived is parsed with zeros in place of the missing bytes. Parsed results end in a
 * flag byte, 1 when the checksum matched and 0 otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;

namespace WindowsFormsApplication1
{
    public class MainController : IMainInterface
    {
        IFormView _formView;

        /// <summary>
        /// Eight bytes long, so ReivedData can only match an expected reply that is also exactly 8
        /// bytes.
        /// </summary>
        byte[] result = new byte[8];

        public MainController(IFormView formView)
        {
            _formView = formView;
            // Gives the view a reference back to this controller as soon as the controller exists.
            _formView.SetController(this);
        }

        //Metode Recived Data Verivikasi Checksum
        public bool ReivedData(SerialPort port, byte[] dataCompare)
        {

            // Up to 8 bytes are read into a shared field and compared against the expected reply;
            // a shorter read never matches, as the rest of the field still holds the previous reply.
            int count = port.Read(result, 0, 8);
            // StructuralEqualityComparer compares element by element, so a 7-byte dataCompare
            // never equals this 8-byte buffer.
            if (count == 8 && ByteArrayCompare(result, dataCompare))
            {             
                return true;
            }
            else 
            {
               
                return false ;            
            }           
        }

        //Metode Recived Data Input
        public byte[] ReivedData_Input(SerialPort port)
        {
            List<byte> data = new List<byte>();


            // Only bytes already buffered are read, at most 50. Read may also return fewer than
            // asked, and any position it does not fill stays zero.
            int bytelenght  = port.BytesToRead;
            byte[] result3 = new byte[50];
            byte cekchecksum = 0; 

            CommandSender commandSender = new CommandSender();
            port.Read(result3, 0, Math.Min(bytelenght, result3.Length));
             
            // Bytes 0 to 18 of a 21-byte reply are checksummed. Bytes 19 and 20 hold the expected
            // checksum.
            data.Add(result3[0]);
            data.Add(result3[1]);
            data.Add(result3[2]);
            data.Add(result3[3]);
            data.Add(result3[4]);
            data.Add(result3[5]);
            data.Add(result3[6]);
            data.Add(result3[7]);
            data.Add(result3[8]);
            data.Add(result3[9]);
            data.Add(result3[10]);
            data.Add(result3[11]);
            data.Add(result3[12]);
            data.Add(result3[13]);
            data.Add(result3[14]);
            data.Add(result3[15]);
            data.Add(result3[16]);
            data.Add(result3[17]);
            data.Add(result3[18]);

            commandSender.CheckSum = CRC16.ComputeChecksum(data.ToArray());

            // Both checksum bytes must match in order: CheckSum[0] against byte 19 and CheckSum[1]
            // against byte 20.
            if ((commandSender.CheckSum[0] == result3[19]) && (commandSender.CheckSum[1] == result3[20]))
            {
                cekchecksum = 1; 
                // Takes every second byte from 4 to 18, eight values, then the flag 1. For
                // example, a reply whose bytes 4, 6, ..., 18 are 1 to 8 yields
                // {1,2,3,4,5,6,7,8,1}.
                byte[] myData = new byte[9] { result3[4], result3[6], result3[8], result3[10], result3[12], result3[14], result3[16], result3[18], cekchecksum };
                return myData;
               

            }
            else
            {
                // On mismatch all nine bytes are zero, so callers must read the last byte, not the
                // values, to tell failure.
                byte[] myData = new byte[9]; 
                return myData;
            }

           

        }

        //Metode Recived Data Modbus
        public byte[] ReivedData_Modbus(SerialPort port)
        {
            List<byte> data = new List<byte>();
          

            
            int bytelenght  = port.BytesToRead;
            byte[] result3 = new byte[80];
            byte cekchecksum = 0;

            CommandSender commandSender = new CommandSender();
            // Same buffered read as ReivedData_Input, but into 80 bytes for a 49-byte reply.
            port.Read(result3, 0, Math.Min(bytelenght, result3.Length));

            // Bytes 0 to 46 are checksummed, and the checksum sits at 47 and 48.
            data.Add(result3[0]);
            data.Add(result3[1]);
            data.Add(result3[2]);
            data.Add(result3[3]);
            data.Add(result3[4]);
            data.Add(result3[5]);
            data.Add(result3[6]);
            data.Add(result3[7]);
            data.Add(result3[8]);
            data.Add(result3[9]);
            data.Add(result3[10]);
            data.Add(result3[11]);
            data.Add(result3[12]);
            data.Add(result3[13]);
            data.Add(result3[14]);
            data.Add(result3[15]);
            data.Add(result3[16]);
            data.Add(result3[17]);
            data.Add(result3[18]);
            data.Add(result3[19]);
            data.Add(result3[20]);
            data.Add(result3[21]);
            data.Add(result3[22]);
            data.Add(result3[23]);
            data.Add(result3[24]);
            data.Add(result3[25]);
            data.Add(result3[26]);
            data.Add(result3[27]);
            data.Add(result3[28]);
            data.Add(result3[29]);
            data.Add(result3[30]);
            data.Add(result3[31]);
            data.Add(result3[32]);
            data.Add(result3[33]);
            data.Add(result3[34]);
            data.Add(result3[35]);
            data.Add(result3[36]);
            data.Add(result3[37]);
            data.Add(result3[38]);
            data.Add(result3[39]);
            data.Add(result3[40]);
            data.Add(result3[41]);
            data.Add(result3[42]);
            data.Add(result3[43]);
            data.Add(result3[44]);
            data.Add(result3[45]);
            data.Add(result3[46]);

            commandSender.CheckSum = CRC16.ComputeChecksum(data.ToArray());

            if ((commandSender.CheckSum[0] == result3[47]) && (commandSender.CheckSum[1] == result3[48]))
            {
                cekchecksum = 1;
                // Bytes 4, 6, ..., 46 give 22 values, and the flag becomes the 23rd element.
                byte[] myData = new byte[23] {result3[4],result3[6], result3[8], result3[10], result3[12], result3[14], result3[16], result3[18], result3[20], result3[22], result3[24], result3[26], result3[28], result3[30], result3[32], result3[34], result3[36],result3[38],result3[40],result3[42],result3[44],result3[46],cekchecksum};
                return myData;

            }
            else
            {
                cekchecksum = 0;
                // Unlike ReivedData_Input, a mismatch still returns the unchecked values. Only the
                // trailing flag of 0 marks them.
                byte[] myData = new byte[23] {result3[4],result3[6], result3[8], result3[10], result3[12], result3[14], result3[16], result3[18], result3[20], result3[22], result3[24], result3[26], result3[28], result3[30], result3[32], result3[34], result3[36],result3[38],result3[40],result3[42],result3[44],result3[46],cekchecksum};
                return myData;
            }
          

          

        }

        public byte[] ReivedData_ModbusAddr256(SerialPort port)
        {
            List<byte> data = new List<byte>();



            int bytelenght = port.BytesToRead;
            byte[] result3 = new byte[50];
            byte cekchecksum = 0;

            CommandSender commandSender = new CommandSender();
            port.Read(result3, 0, Math.Min(bytelenght, result3.Length));

            // Bytes 0 to 34 of a 37-byte reply are checksummed, with the checksum at 35 and 36.
            data.Add(result3[0]);
            data.Add(result3[1]);
            data.Add(result3[2]);
            data.Add(result3[3]);
            data.Add(result3[4]);
            data.Add(result3[5]);
            data.Add(result3[6]);
            data.Add(result3[7]);
            data.Add(result3[8]);
            data.Add(result3[9]);
            data.Add(result3[10]);
            data.Add(result3[11]);
            data.Add(result3[12]);
            data.Add(result3[13]);
            data.Add(result3[14]);
            data.Add(result3[15]);
            data.Add(result3[16]);
            data.Add(result3[17]);
            data.Add(result3[18]);
            data.Add(result3[19]);
            data.Add(result3[20]);
            data.Add(result3[21]);
            data.Add(result3[22]);
            data.Add(result3[23]);
            data.Add(result3[24]);
            data.Add(result3[25]);
            data.Add(result3[26]);
            data.Add(result3[27]);
            data.Add(result3[28]);
            data.Add(result3[29]);
            data.Add(result3[30]);
            data.Add(result3[31]);
            data.Add(result3[32]);
            data.Add(result3[33]);
            data.Add(result3[34]);

        

            commandSender.CheckSum = CRC16.ComputeChecksum(data.ToArray());

            if ((commandSender.CheckSum[0] == result3[35]) && (commandSender.CheckSum[1] == result3[36]))
            {
                cekchecksum = 1;
                // Copies bytes 3 through 34 in a row, 32 values, then the flag. Bytes 0 to 2 are
                // left out of the result.
                byte[] myData = new byte[33] { result3[3], result3[4], result3[5],
                result3[6], result3[7], result3[8],
                result3[9], result3[10], result3[11],
                result3[12], result3[13], result3[14],
                result3[15], result3[16], result3[17],
                result3[18], result3[19], result3[20],
                result3[21], result3[22], result3[23],
                result3[24], result3[25], result3[26],
                result3[27], result3[28], result3[29],
                result3[30], result3[31], result3[32],
                result3[33],result3[34], cekchecksum};

                return myData;

            }
            else 
            {
                cekchecksum = 0;
                // The same 32 values are returned on mismatch, distinguished only by the flag 0.
                byte[] myData = new byte[33] { result3[3], result3[4], result3[5],
                result3[6], result3[7], result3[8],
                result3[9], result3[10], result3[11],
                result3[12], result3[13], result3[14],
                result3[15], result3[16], result3[17],
                result3[18], result3[19], result3[20],
                result3[21], result3[22], result3[23],
                result3[24], result3[25], result3[26],
                result3[27], result3[28], result3[29],
                result3[30], result3[31], result3[32],
                result3[33],result3[34], cekchecksum};

                return myData;
            }
              
           
        }
        //Metode Recived Data Fungsi 16
        public bool ReivedData_Func16(SerialPort port)
        {
            List<byte> data = new List<byte>();
                      
            byte[] result3 = new byte[50];
            
            CommandSender commandSender = new CommandSender();
            // Asks for 8 bytes, whatever is buffered. A shorter read leaves zeros at the end of
            // the 50-byte array.
            port.Read(result3, 0, 8);
            // Bytes 0 to 5 are checksummed against bytes 6 and 7.
            data.Add(result3[0]);
            data.Add(result3[1]);
            data.Add(result3[2]);
            data.Add(result3[3]);
            data.Add(result3[4]);
            data.Add(result3[5]);

            commandSender.CheckSum = CRC16.ComputeChecksum(data.ToArray());

            // Besides the checksum, the second byte must equal 16, so a reply with a correct
            // checksum but another second byte still returns false.
            if ((commandSender.CheckSum[0] == result3[6]) && (commandSender.CheckSum[1] == result3[7])&& (result3[1] == 16))
            {             
                return true;
            }
            else
            {
                return false;
            }

        }

        //Metode Send Data 
        public void SendData(SerialPort port, byte[] data)
        {

            // Always sends exactly the first 8 bytes. Any further bytes in data are not sent, and
            // SerialPort.Write throws ArgumentException if data is shorter than 8.
            port.Write(data, 0, 8);

        }

        //Metode Send Write Input 
        public void Write_Multi (SerialPort port, byte[] data)
        {

            // Sends the first 41 bytes, so data must hold at least that many.
            port.Write(data, 0, 41);

        }

        //Metode Send Write Input 
        public void Write_Config(SerialPort port, byte[] data)
        {

            // Sends the first 21 bytes, so data must hold at least that many.
            port.Write(data, 0, 21);

        }
   

        //Metode Pengecekan Checksum Array
        private bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            // True only when both arrays have the same length and equal bytes at every position.
            return StructuralComparisons.StructuralEqualityComparer.Equals(a1, a2);
        }


    }
}
