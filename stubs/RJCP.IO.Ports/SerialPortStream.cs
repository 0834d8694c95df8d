// Stand-in for RJCP.IO.Ports (SerialPortStream): only what CardTerm's SendUSB calls, handed on to
// System.IO.Ports.SerialPort.
using System;

namespace RJCP.IO.Ports
{
    public enum Parity { None, Even, Odd, Mark, Space }

    public enum StopBits { One, Two, One5 }

    public class SerialDataReceivedEventArgs : EventArgs { }

    public class SerialPortStream : IDisposable
    {
        private readonly System.IO.Ports.SerialPort port;
        private readonly object eventLock = new object();

        /// <summary>
        /// Raised one handler call at a time, and again while unread bytes remain, so a handler
        /// that reads only part of what arrived still gets the rest.
        /// </summary>
        public event EventHandler<SerialDataReceivedEventArgs>? DataReceived;

        public SerialPortStream(string port, int baud, int dataBits, Parity parity, StopBits stopBits)
        {
            this.port = new System.IO.Ports.SerialPort(port, baud, Enum.Parse<System.IO.Ports.Parity>(parity.ToString()), dataBits,
                stopBits switch
                {
                    StopBits.Two => System.IO.Ports.StopBits.Two,
                    StopBits.One5 => System.IO.Ports.StopBits.OnePointFive,
                    _ => System.IO.Ports.StopBits.One
                });
            // ReadByte waits this long for a byte before giving -1.
            this.port.ReadTimeout = 500;
            this.port.DataReceived += (s, e) =>
            {
                lock (eventLock)
                {
                    while (this.port.IsOpen && this.port.BytesToRead > 0)
                        DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
                }
            };
        }

        public void Open() => port.Open();

        public int BytesToRead => port.BytesToRead;

        public void DiscardInBuffer() => port.DiscardInBuffer();

        public void DiscardOutBuffer() => port.DiscardOutBuffer();

        public void Write(byte[] buffer, int offset, int count) => port.Write(buffer, offset, count);

        /// <summary>
        /// The next byte, or -1 when none comes within the read timeout.
        /// </summary>
        public int ReadByte()
        {
            try
            {
                return port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }

        public void Close() => port.Close();

        public void Dispose() => port.Dispose();
    }
}
