/*
 * Sends terminal frames over a serial port and reads the replies. Send2Pos sets up logging and
 * builds a SerialPortStream from port, speed and the framing in Options. It then hooks
 * SerialPort_DataReceived, opens the port, clears its buffers and writes the request. The handler
 * skips ahead to STX while reporting ACK and NAK bytes, reads through ETX and the LRC byte, checks
 * the XOR, and answers ACK or NAK. The payload goes out through OnMessageCallback with ErrNumber
 * "00"; failures give "98" or "99".
 */
using psecrlibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RJCP.IO.Ports;

namespace CardTerm
{
    /// <summary>
    /// Serial link to the terminal; each DataReceived event handles at most one frame, with any ACK
    /// or NAK that comes before it.
    /// </summary>
    public class SendUSB : IDisposable, IComm
    {
        public event Action<Odgovor> OnMessageCallback;
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        public bool Log = false;
        public string LogFile = "";
        public SerialPortStream serialPort;
        /// <summary>
        /// Received NAKs and bad-LRC frames share this counter. Send2Pos resets it, and from the
        /// third failure on, each one raises an error callback.
        /// </summary>
        private int acktry = 0;
        public void Send2Pos(byte[] request, string ipadress, int port, int speed, string Options, string LogFile)
        {
            try
            {

                if (!String.IsNullOrEmpty(LogFile))
                {
                    this.LogFile = LogFile;
                    Log = true;
                }
                acktry = 0;

                Parity parity = Parity.None;
                StopBits stop = StopBits.One;
                int databits = 8;
                // Options reads as data bits, parity letter, stop bits: "8,E,1" gives 8, Even, One
                // and "7,o,2" gives 7, Odd, Two, while "5" selects one and a half stop bits.
                // Unknown letters keep None and One; fewer than three parts throws and is reported
                // as "99".
                if (!String.IsNullOrEmpty(Options))
                {
                    string[] parts = Options.ToLower().Split(',');
                    databits = int.Parse(parts[0]);
                    switch (parts[1])
                    {
                        case "n":
                            parity = Parity.None; break;
                        case "e":
                            parity = Parity.Even; break;
                        case "o":
                            parity = Parity.Odd; break;
                        case "m":
                            parity = Parity.Mark; break;
                        case "s":
                            parity = Parity.Space; break;
                    }
                    switch (parts[2])
                    {
                        case "1":
                            stop = StopBits.One; break;
                        case "2":
                            stop = StopBits.Two; break;
                        case "5":
                            stop = StopBits.One5; break;
                    }
                }

                // The port name is "COM" plus the number, so port 3 opens COM3.
                serialPort = new SerialPortStream("COM" + port.ToString().Trim(),
                    speed, databits, parity, stop);
                serialPort.DataReceived += SerialPort_DataReceived;
                serialPort.Open();
                // Stale input and output are discarded before the request is written, so earlier
                // bytes are not read as part of the reply.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();

                serialPort.Write(request, 0, request.Length);
                if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} > TX: {System.Text.Encoding.ASCII.GetString(request, 0, request.Length)}\n");
            }
            catch (Exception ex)
            {
                OnMessageCallback?.Invoke(new Odgovor() { Message = ex.Message, ErrNumber = "99" });
            }
        }

        /// <summary>
        /// Events from anything other than a SerialPortStream are ignored. The frame is built in a
        /// local list, so if ReadByte returns -1 partway through, the bytes read so far are
        /// dropped.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPortStream _port = sender as SerialPortStream;
            if (_port == null) return;
            try { 
                List<byte> message = new List<byte>();
                int rb;
                // Bytes before STX are skipped; an ACK or NAK ends this event only when no more
                // bytes are waiting.
                do
                {
                    rb = _port.ReadByte();
                    if (rb == ACK)
                    {
                        if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} < RX: ACK\n");
                        OnMessageCallback?.Invoke(new Odgovor() { Message = "Potvrđen prijem", ErrNumber = "01" });
                        if (_port.BytesToRead == 0) return;
                    }
                    else if (rb == NAK)
                    {
                        if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} < RX: NAK\n");
                        acktry++;
                        if (acktry > 2)
                        {
                            OnMessageCallback?.Invoke(new Odgovor() { Message = "Odbijen zahtev", ErrNumber = "99" });
                        }
                        if (_port.BytesToRead == 0) return;
                    }
                    else if (rb == -1)
                        return;
                }
                while (rb != STX);
                // The STX stays at index 0 of message; both the LRC loop and the data extraction
                // skip it.
                message.Add((byte)rb);
                while (true)
                {
                    rb = _port.ReadByte();
                    if (rb == -1)
                        return;
                    message.Add((byte)rb);
                    if (rb == ETX)
                    {
                        break;
                    }
                }
                // The LRC byte is read after ETX and is kept out of message.
                int lrcByte = _port.ReadByte();
                if (lrcByte == -1)
                    return;
                byte lrcReceived = (byte)lrcByte;
                byte lrc = 0;
                // Calculate LRC, from the byte after STX to ETX inclusive
                for (int i = 1; i < message.Count; i++)
                {
                    // Example: 02 'A' 'B' 03 gives an LRC of 'A' ^ 'B' ^ 0x03, which is then
                    // compared with the received byte.
                    lrc ^= message[i];
                }

                if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} < RX: {BitConverter.ToString(message.ToArray())} | LRC: {lrcReceived:X2}, Computed: {lrc:X2} --- {System.Text.Encoding.ASCII.GetString(message.ToArray(), 0, message.Count)}\n");
                // Validate LRC
                if (lrc != lrcReceived)
                {
                    // Send NAK to request retransmission
                    serialPort?.Write(new byte[] { NAK }, 0, 1);
                    if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} > TX: NACK\n");
                    acktry++;
                    // Only the third and later failures, received NAKs included, produce a "98"
                    // callback; earlier ones are silent.
                    if (acktry > 2)
                    {
                        OnMessageCallback?.Invoke(new Odgovor() { Message = $"Neispravan LRC (primljen: {lrcReceived:X2}, očekivan: {lrc:X2})", ErrNumber = "98" });
                    }
                    return;
                }

                // Send ACK
                serialPort?.Write(new byte[] { ACK }, 0, 1);
                if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} > TX: ACK\n");

                // Exclude STX and ETX from data
                int dataLength = message.Count - 2;
                // dataLength leaves out STX and ETX, so the 4 bytes 02 'A' 'B' 03 give "AB".
                string data = System.Text.Encoding.ASCII.GetString(message.ToArray(), 1, dataLength);
                
                // Raise callback
                OnMessageCallback?.Invoke(new Odgovor() { Message = data, ErrNumber = "00" });
            }
            catch (Exception ex)
            {
                OnMessageCallback?.Invoke(new Odgovor() { Message = ex.Message, ErrNumber = "99" });

            }
        }
        /// <summary>
        /// Writes the cancel frame on the port Send2Pos created, without waiting for a reply.
        /// Before any Send2Pos it does nothing and reports nothing.
        /// </summary>
        public void CancelTransaction(byte[] request)
        {
            if (serialPort != null)
            {
                serialPort.Write(request, 0, request.Length);
                if (Log) System.IO.File.AppendAllText(LogFile, $"{DateTime.Now} > TX: {System.Text.Encoding.ASCII.GetString(request, 0, request.Length)}\n");
            }
        }
        public void Disconnect()
        {
            serialPort?.Close();
        }

        /// <summary>
        /// Closes, then disposes the port; a later Send2Pos builds a new one.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            serialPort?.Dispose();
        }
    }
}
