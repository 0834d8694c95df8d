/*
 * Carries terminal frames over TCP. Send2Pos opens a new connection, starts ListenForResponses on
 * a pool thread and writes the request. The listener collects bytes in receiveBuffer and reports a
 * lone ACK or NAK; ParseMessages cuts out STX…ETX+LRC frames, checks the XOR LRC, answers ACK or
 * NAK and passes the payload on. Results reach the caller only through OnMessageCallback:
 * ErrNumber "00" for frame data, "01" for ACK, "98" for no connection or a repeated bad LRC, and
 * "99" for exceptions or repeated NAKs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

namespace CardTerm
{
    public class SendTCP:IDisposable, IComm
    {
        /// <summary>
        /// Raised on the listener's pool thread for received data, ACK and NAK, and on the calling
        /// thread for connect or send failures.
        /// </summary>
        public event Action<Odgovor> OnMessageCallback;
        private TcpClient _client;
        private NetworkStream _stream;
        private CancellationTokenSource _cts;
        private Task _listenTask;

        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        /// <summary>
        /// Holds a frame still being received. ParseMessages clears it whenever no STX is present,
        /// so it stays empty between frames; that is what lets a lone 0x06 or 0x15 count as ACK or
        /// NAK.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();

        public bool Log = false;
        public string LogFile = "";
        /// <summary>
        /// Received NAKs and frames failing the LRC check share this counter. Once it passes 2,
        /// every further failure raises an error callback: NAK, NAK, then a bad LRC reaches 3 and
        /// gives "98".
        /// </summary>
        private int acktry = 0;
        public bool IsConnected => _client?.Connected ?? false;
        /// <summary>
        /// A non-empty LogFile turns logging on; an empty one leaves the earlier Log setting
        /// unchanged.
        /// </summary>
        public void Send2Pos(byte[] request, string ipadress, int port, int speed, string Options, string LogFile)
        {
            try {
                if (!string.IsNullOrEmpty(LogFile))
                {
                    this.LogFile = LogFile;
                    Log = true;
                }
                acktry = 0;
                _client = new TcpClient();
                _client.Connect(ipadress, port);
                _stream = _client.GetStream();

                _cts = new CancellationTokenSource();

                // The listener is not awaited; it runs until the peer closes the stream or
                // Disconnect cancels the token.
                _listenTask = Task.Run(() => ListenForResponses(_cts.Token));
                
                // Blocks the caller until the write completes; connect or write exceptions are
                // reported as "99" rather than thrown.
                SendAsync(request).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                OnMessageCallback?.Invoke(new Odgovor() {Message= ex.Message, ErrNumber="99"});
            }
        }
        public async Task SendAsync(byte[] message)
        {
            // Without an open connection nothing is written and "98" is reported, so calling
            // CancelTransaction before Send2Pos only yields that callback.
            if (_stream == null || _client == null || !_client.Connected)
            {
                OnMessageCallback?.Invoke(new Odgovor() { Message = "Neuspela konekcija", ErrNumber = "98" });
                return;
            }
            await _stream.WriteAsync(message, 0, message.Length);
            if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} > TX: {System.Text.Encoding.ASCII.GetString(message, 0, message.Length)}\n");
        }
        /// <summary>
        /// Writes the cancel frame on the existing connection and blocks until it is sent; any
        /// answer arrives through the running listener.
        /// </summary>
        public void CancelTransaction(byte[] request)
        {
            SendAsync(request).GetAwaiter().GetResult();
        }
        private async Task ListenForResponses(CancellationToken token)
        {
            // After an exception the outer loop retries reading while the client is connected; a
            // lost connection ends the listener.
            while (!token.IsCancellationRequested)
            {
                byte[] buffer = new byte[1024];
                try
                {
                    while (_client != null && _client.Connected && _stream != null)
                    {
                        // Reads at most 1024 bytes per call. A result of 0 means the peer closed
                        // the stream, which ends the listener with no callback.
                        int bytesRead = await _stream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            //Client disconnected
                            return;
                        }

                        for (int i = 0; i < bytesRead; i++)
                        {
                            byte currentByte = buffer[i];

                            // ACK and NAK count only between frames; inside a frame, its LRC
                            // included, they are frame bytes.
                            if (currentByte == ACK && receiveBuffer.Count == 0)
                            {
                                if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} < RX: ACK\n");
                                OnMessageCallback?.Invoke(new Odgovor() { Message = "Potvrđen prijem", ErrNumber = "01" });
                            }
                            else if (currentByte == NAK && receiveBuffer.Count == 0)
                            {
                                if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} < RX: NACK\n");
                                acktry++;
                                // acktry counts the NAKs of this transaction; Send2Pos resets it.
                                if (acktry > 2)
                                {
                                    OnMessageCallback?.Invoke(new Odgovor() { Message = "Odbijen zahtev", ErrNumber = "99" });
                                }
                            }
                            else
                            {
                                // Intermediate byte, accumulate; a frame is parsed as soon as it is complete
                                receiveBuffer.Add(currentByte);
                                // Parsing after each byte means a completed frame is handled and
                                // its bytes removed before the next byte is judged as ACK or NAK.
                                ParseMessages();
                            }
                        }

                        ParseMessages();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // A read broken by Disconnect is an ordinary shutdown, not an error.
                    if (!token.IsCancellationRequested)
                        OnMessageCallback?.Invoke(new Odgovor() { Message = ex.Message, ErrNumber = "99" });
                }

            }
        }
        /// <summary>
        /// Extracts every complete frame in the buffer, one per loop pass, and returns once the
        /// rest is incomplete. A frame ends at the first ETX after STX, so a payload is taken to
        /// hold no 0x03 byte.
        /// </summary>
        private void ParseMessages()
        {
            while (true)
            {
                int start = receiveBuffer.IndexOf(STX);
                if (start == -1)
                {
                    // No complete or partial start → clear garbage and wait
                    receiveBuffer.Clear();
                    return;
                }

                if (receiveBuffer.Count < start + 3) // STX, ETX, LRC
                    return; // Not enough data yet

                int etx = receiveBuffer.IndexOf(ETX, start + 1);
                if (etx == -1)
                    return; // ETX not yet received

                // Example: bytes 02 'A' 'B' 03 L with start 0 give etx 3 and messageLength 5. The
                // LRC is byte 4, the XOR runs over indices 1 to 3, and the text taken is the 2
                // bytes "AB".
                int messageLength = (etx - start) + 2; // STX through ETX, plus LRC

                if (receiveBuffer.Count < start + messageLength)
                    return; // Haven't got full message + LRC yet

                // Any bytes before start, such as noise ahead of STX, are removed together with
                // the frame at the end of the pass.
                byte[] fullMessage = receiveBuffer.Skip(start).Take(messageLength).ToArray();
                byte lrcReceived = receiveBuffer[start + messageLength - 1];

                // Check LRC: XOR from STX+1 to ETX
                byte lrcCalculated = 0x00;
                for (int i = start + 1; i <= etx; i++)
                    lrcCalculated ^= receiveBuffer[i];
                var messageText=Encoding.ASCII.GetString(fullMessage);

                if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} < {BitConverter.ToString(fullMessage)} LRC: {lrcReceived:X2}, Calc: {lrcCalculated:X2} --- {messageText}\n");
                if (lrcCalculated == lrcReceived)
                {
                    // The ACK is sent before the callback runs, so the terminal is answered no
                    // matter how long the handler takes.
                    SendACK();
                    string message = Encoding.ASCII.GetString(fullMessage, 1, (etx - start) - 1); // Exclude STX, ETX and LRC

                    OnMessageCallback?.Invoke(new Odgovor() { Message = message, ErrNumber = "00" });
                }
                else
                {
                    SendNAK();
                    acktry++;
                    if (acktry > 2)
                    {
                        OnMessageCallback?.Invoke(new Odgovor() { Message = $"Neispravan LRC: očekivan {lrcCalculated:X2}, primljen {lrcReceived:X2}", ErrNumber = "98" });
                    }
                }

                // Remove processed message from buffer
                receiveBuffer.RemoveRange(0, start + messageLength);
            }
        }
        private void SendACK()
        {
            _stream?.WriteByte(ACK);
            if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} > TX: ACK\n");
        }

        private void SendNAK()
        {
            _stream?.WriteByte(NAK);
            if (Log) File.AppendAllText(LogFile, $"{DateTime.Now} > TX: NAK\n");
        }
        public void Disconnect()
        {
            // The token is cancelled before the stream closes; the listener's catch depends on
            // that order.
            _cts?.Cancel();
            _stream?.Close();
            _client?.Close();
        }

        /// <summary>
        /// Disconnect closes the stream and client first; Dispose then releases them along with the
        /// token source.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            _stream?.Dispose();
            _client?.Dispose();
            _cts?.Dispose();
        }
    }
}
