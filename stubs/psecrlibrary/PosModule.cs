// Stand-in for psecrlibrary's link to the terminal: TCP or serial configuration, the connector, the
// POS module that sends a request, and the callback that receives the terminal's answers.
namespace psecrlibrary
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Net.Sockets;
    using System.Threading;

    public class PSECRConfigCs
    {
        internal readonly int Port, Speed, DataBits, StopBits;
        internal readonly string Host, ComPort, Parity;

        /// <summary>TCP link to ipadress:port.</summary>
        public PSECRConfigCs(int uuid, string ipadress, int port, int n)
        {
            Host = ipadress; Port = port;
        }

        /// <summary>Serial link; parity is "N", "E", "O", "M" or "S".</summary>
        public PSECRConfigCs(int uuid, string comPort, int speed, int dataBits, string parity, int stopBits)
        {
            ComPort = comPort; Speed = speed; DataBits = dataBits; Parity = parity; StopBits = stopBits;
        }
    }

    public class PSECRConnectorCs
    {
        private readonly PSECRConfigCs config;
        private IDisposable link;
        internal volatile bool closed;

        public PSECRConnectorCs(PSECRConfigCs config)
        {
            this.config = config;
        }

        internal Stream open()
        {
            closed = false;
            if (config.ComPort == null)
            {
                var client = new TcpClient();
                link = client;
                client.Connect(config.Host, config.Port);
                return client.GetStream();
            }
            Parity parity = config.Parity.ToUpperInvariant() switch { "E" => Parity.Even, "O" => Parity.Odd, "M" => Parity.Mark, "S" => Parity.Space, _ => Parity.None };
            var port = new SerialPort(config.ComPort, config.Speed, parity, config.DataBits, (StopBits)config.StopBits);
            link = port;
            port.Open();
            return port.BaseStream;
        }

        public void close()
        {
            closed = true;
            link?.Dispose();
            link = null;
        }
    }

    public abstract class ResponseCallbackCs
    {
        public abstract void onComplete(TLVContainerCs response);
        public abstract void onInternalError(int resultType, string message);
        public abstract void onTimerUpdate(int timeout);
    }

    /// <summary>Wire format: each message is a 2-byte big-endian length followed by TLV bytes.</summary>
    public static class EcrFrame
    {
        /// <summary>Tag of a timer update; its value is the new timeout in seconds.</summary>
        public const ushort TagTimer = 0x9010;

        public static void write(Stream stream, TLVContainerCs container)
        {
            byte[] body = TLVSerealizatorCs.toByteArray(container);
            stream.Write(new byte[] { (byte)(body.Length >> 8), (byte)body.Length });
            stream.Write(body);
            stream.Flush();
        }

        public static TLVContainerCs read(Stream stream)
        {
            byte[] head = new byte[2];
            stream.ReadExactly(head);
            byte[] body = new byte[head[0] << 8 | head[1]];
            stream.ReadExactly(body);
            return TLVSerealizatorCs.fromByteArray(body);
        }
    }

    public class PosModuleCs
    {
        public const int ErrOpen = 1, ErrSend = 2, ErrLink = 3;

        private readonly PSECRConnectorCs connector;

        public PosModuleCs(PSECRConnectorCs connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Opens the link and sends the request: 0 once sent, ErrOpen or ErrSend otherwise. A
        /// background reader then passes timer updates and the final answer to listener; a broken
        /// link or an undecodable answer is reported through onInternalError.
        /// </summary>
        public int start(TLVContainerCs request, ResponseCallbackCs listener)
        {
            Stream stream;
            try { stream = connector.open(); }
            catch (Exception) { connector.close(); return ErrOpen; }
            try { EcrFrame.write(stream, request); }
            catch (Exception) { connector.close(); return ErrSend; }

            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TLVContainerCs answer = EcrFrame.read(stream);
                        byte[] timer = answer.get(EcrFrame.TagTimer);
                        if (timer == null) { listener.onComplete(answer); return; }
                        listener.onTimerUpdate((int)TLVSerealizatorCs.toNumber(timer));
                    }
                }
                catch (Exception ex)
                {
                    if (!connector.closed) listener.onInternalError(ErrLink, ex.Message);
                }
            }) { IsBackground = true }.Start();
            return 0;
        }
    }
}
