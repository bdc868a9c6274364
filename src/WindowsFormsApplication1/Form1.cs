/*
 * Builds Modbus RTU requests from the text boxes, sends them through the controller on the open
 * serial port, waits until the expected number of reply bytes has arrived and prints what the
 * controller decodes. A click goes through Run, which turns any exception into a message line,
 * then through the port-open guard added by AddAction, then into an action. Each action calls
 * Frame, which assembles the bytes and records them in _commandSender. Exchange then clears old
 * input, sends the frame and polls for the reply before a controller receive method reads it.
 * _port and _controller are shared by every action, and SetController must run before any action
 * button works.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The main window: the port, the parts of one request, a button for each device action and
    /// the messages.
    /// </summary>
    public class Form1 : Form, IFormView
    {
        /// <summary>
        /// Null until SetController runs, and every device action calls through it.
        /// </summary>
        IMainInterface _controller;
        /// <summary>
        /// Stays null until the first Open click, and each later open replaces it with a new
        /// SerialPort on the chosen name.
        /// </summary>
        SerialPort _port;
        /// <summary>
        /// Holds the parts of the last frame built and the last decoded reads. Within this form
        /// only the read results are read back, by ShowValues.
        /// </summary>
        CommandSender _commandSender = new CommandSender();
        FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
        ComboBox _portName = new ComboBox { Width = 160 };
        Button _open = new Button { Text = "Open" };
        TextBox _slave = new TextBox { Text = "1", Width = 40 };
        TextBox _address = new TextBox { Text = "0", Width = 60 };
        TextBox _values = new TextBox { Width = 560 };
        TextBox _messages = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Width = 620, Height = 300 };

        public Form1()
        {
            Text = "PH_01";
            Width = 680;
            Height = 480;
            // The list is filled once, so ports attached later are missing from it, but the combo
            // box is editable and a name can still be typed.
            _portName.Items.AddRange(SerialPort.GetPortNames());
            AddLabelled("Port", _portName);
            // Open goes through Run only, without the port-open guard that AddAction wraps around
            // device actions.
            _open.Click += (sender, e) => Run(OpenClick);
            _panel.Controls.Add(_open);
            AddLabelled("Slave", _slave);
            AddLabelled("Address", _address);
            AddLabelled("Values", _values);
            AddAction("Read Input", ReadInput);
            AddAction("Read Modbus", ReadModbus);
            AddAction("Read 256", Read256);
            AddAction("Write Register", WriteRegister);
            AddAction("Write 256", Write256);
            AddAction("Write Config", WriteConfig);
            _panel.Controls.Add(_messages);
            Controls.Add(_panel);
        }

        public void SetController(IMainInterface controller)
        {
            _controller = controller;
        }

        void AddLabelled(string text, Control control)
        {
            _panel.Controls.Add(new Label { Text = text, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            _panel.Controls.Add(control);
        }

        void AddAction(string text, Action action)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) => Run(() =>
            {
                // The guard keeps actions from reaching Exchange with a null or closed port, and
                // its message appears through Run like any other error.
                if (_port == null || !_port.IsOpen)
                {
                    throw new InvalidOperationException("Open the port first");
                }
                action();
            });
            _panel.Controls.Add(button);
        }

        void Run(Action action)
        {
            try
            {
                // Parse errors from the slave, address and value boxes, timeouts and port errors
                // all end here as one line in the message box.
                action();
            }
            catch (Exception ex)
            {
                Show(ex.Message);
            }
        }

        void Show(string text)
        {
            _messages.AppendText(text + Environment.NewLine);
        }

        void OpenClick()
        {
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
                _open.Text = "Open";
                return;
            }
            // Fixed at 9600 baud 8N1. An empty or unknown name makes Open throw, and Run reports
            // it.
            _port = new SerialPort(_portName.Text, 9600, Parity.None, 8, StopBits.One);
            _port.Open();
            _open.Text = "Close";
            Show(_port.PortName + " open");
        }

        void ReadInput()
        {
            // Reading 8 registers expects 21 bytes: slave, function and byte count (3), 8
            // registers of 2 bytes (16) and a CRC (2). ReadModbus gets 3+44+2=49 for 22 registers,
            // and Read256 gets 3+32+2=37 for 16.
            _commandSender.Data_In = Read(4, Address(), 8, 21, _controller.ReivedData_Input);
            ShowValues(_commandSender.Data_In, 1);
        }

        void ReadModbus()
        {
            _commandSender.Data_Modbus = Read(3, Address(), 22, 49, _controller.ReivedData_Modbus);
            ShowValues(_commandSender.Data_Modbus, 1);
        }

        void Read256()
        {
            _commandSender.Data_ModbusAddr256 = Read(3, 256, 16, 37, _controller.ReivedData_ModbusAddr256);
            ShowValues(_commandSender.Data_ModbusAddr256, 2);
        }

        void WriteRegister()
        {
            // Function 6 carries the single value in the second field. The device echoes the
            // 8-byte request, so 8 bytes are awaited.
            byte[] frame = Frame(6, Address(), Values(1)[0], null);
            Exchange(_controller.SendData, frame, 8);
            ShowWrite(_controller.ReivedData(_port, frame));
        }

        void Write256()
        {
            // 6 header bytes, a count byte, 32 value bytes and a CRC make 41 bytes. WriteConfig
            // makes 6+1+12+2=21, and both acknowledgements are 8 bytes.
            Exchange(_controller.Write_Multi, Frame(16, 256, 16, Values(16)), 8);
            ShowWrite(_controller.ReivedData_Func16(_port));
        }

        void WriteConfig()
        {
            Exchange(_controller.Write_Config, Frame(16, Address(), 6, Values(6)), 8);
            ShowWrite(_controller.ReivedData_Func16(_port));
        }

        byte[] Read(byte function, ushort start, ushort count, int replyLength, Func<SerialPort, byte[]> receive)
        {
            Exchange(_controller.SendData, Frame(function, start, count, null), replyLength);
            return receive(_port);
        }

        ushort Address()
        {
            // Throws on text that is not a number from 0 to 65535.
            return ushort.Parse(_address.Text);
        }

        ushort[] Values(int count)
        {
            // Numbers beyond count are ignored, and a missing or unparsable number throws before
            // any frame is built.
            string[] parts = _values.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                if (i >= parts.Length || !ushort.TryParse(parts[i], out values[i]))
                {
                    throw new FormatException("Values needs " + count + " numbers from 0 to 65535");
                }
            }
            return values;
        }

        // Slave, function, two 16-bit fields high byte first, the byte count and values of a
        // block write when there are values, then the CRC as ComputeChecksum returns it.
        byte[] Frame(byte function, ushort first, ushort second, ushort[] values)
        {
            _commandSender.SlaveAddress = byte.Parse(_slave.Text);
            _commandSender.Function = function;
            // Slave 1 writing 0x1234 to address 5 gives 01 06 00 05 12 34, followed by the CRC.
            List<byte> frame = new List<byte> { _commandSender.SlaveAddress, function, (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second };
            if (values != null)
            {
                frame.Add((byte)(values.Length * 2));
                foreach (ushort value in values)
                {
                    frame.Add((byte)(value >> 8));
                    frame.Add((byte)value);
                }
            }
            // The CRC covers every byte before it, so it is computed after the values are added.
            _commandSender.CheckSum = CRC16.ComputeChecksum(frame.ToArray());
            frame.AddRange(_commandSender.CheckSum);
            _commandSender.SendData = frame.ToArray();
            return _commandSender.SendData;
        }

        void Exchange(Action<SerialPort, byte[]> send, byte[] frame, int replyLength)
        {
            // Leftover bytes would count toward BytesToRead and end the wait early.
            _port.DiscardInBuffer();
            send(_port, frame);
            // The loop only waits and reads nothing. It returns once enough bytes are present and
            // throws after 50 sleeps of 20 ms, about one second.
            for (int waited = 0; _port.BytesToRead < replyLength; waited += 20)
            {
                if (waited >= 1000)
                {
                    throw new TimeoutException("No reply");
                }
                Thread.Sleep(20);
            }
        }

        // The last byte of a read is its CRC flag; the values before it are single bytes, or
        // registers of two bytes high first.
        void ShowValues(byte[] data, int width)
        {
            // A flag other than 1 means the controller rejected the reply's CRC, and no values are
            // shown.
            if (data[data.Length - 1] != 1)
            {
                Show("CRC error");
                return;
            }
            List<int> values = new List<int>();
            for (int i = 0; i < data.Length - 1; i += width)
            {
                // With width 2, the bytes 0x80 and 0x01 give 32769.
                values.Add(width == 2 ? (data[i] << 8) + data[i + 1] : data[i]);
            }
            Show(string.Join(" ", values));
        }

        void ShowWrite(bool ok)
        {
            Show(ok ? "Write OK" : "Write failed");
        }
    }
}
