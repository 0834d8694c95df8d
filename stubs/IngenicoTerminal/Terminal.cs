// Stand-in for the PaySpot, Intesa and PayTen card terminals (CardTerm typeTerm 2, 3, 4): plays the
// terminal's side of the frames that Ingenico, SendTCP and SendUSB exchange, over TCP or a serial
// device (e.g. the far end of a socat pty pair). No card, bank or printer behind it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IngenicoTerminal
{
    public static class Terminal
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const char FS = (char)0x1C;

        private static int stan = 0;

        /// <summary>
        /// IngenicoTerminal paySpot|intesa|payTen 127.0.0.1:PORT|DEVICE [WAIT_SECONDS]
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args.Length > 2 ? double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 2);
            Console.WriteLine($"{args[0]} terminal na {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the listener (host:port) or the serial device, then serves on background threads:
        /// each request is answered after waitSeconds, or with error 26 if cancelled meanwhile.
        /// </summary>
        public static void Start(string protocol, string where, double waitSeconds)
        {
            protocol = protocol.ToLowerInvariant();
            int waitMs = (int)(waitSeconds * 1000);
            int colon = where.LastIndexOf(':');
            if (colon < 0)
            {
                SerialPort port = new SerialPort(where, 9600);
                port.Open();
                Background(() => { using (port) Serve(port.BaseStream, protocol, waitMs); });
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Parse(where[..colon]), int.Parse(where[(colon + 1)..]));
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => { using (client) Serve(client.GetStream(), protocol, waitMs); });
                }
            });
        }

        private static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        private static void Serve(Stream s, string protocol, int waitMs)
        {
            BlockingCollection<string> frames = new BlockingCollection<string>();
            Background(() => Read(s, frames));
            try
            {
                foreach (string body in frames.GetConsumingEnumerable())
                {
                    if (body.StartsWith("00"))
                        Answer(s, frames, protocol, body, waitMs);
                }
            }
            // The host went away before the answer; the link is done.
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }

        /// <summary>
        /// Reads STX STX body ETX LRC frames, answers ACK or NAK by the LRC over body and ETX, and
        /// queues the good bodies. Bytes outside a frame (the host's ACK) are passed over.
        /// </summary>
        private static void Read(Stream s, BlockingCollection<string> frames)
        {
            try
            {
                int b;
                while ((b = s.ReadByte()) != -1)
                {
                    if (b != STX) continue;
                    while ((b = s.ReadByte()) == STX) { }
                    List<byte> body = new List<byte>();
                    while (b != ETX && b != -1)
                    {
                        body.Add((byte)b);
                        b = s.ReadByte();
                    }
                    int lrc = s.ReadByte();
                    if (b == -1 || lrc == -1) break;
                    body.Add(ETX);
                    bool ok = Lrc(body.ToArray()) == lrc;
                    s.WriteByte(ok ? ACK : NAK);
                    if (ok) frames.Add(Encoding.ASCII.GetString(body.ToArray(), 0, body.Count - 1));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            finally { frames.CompleteAdding(); }
        }

        private static void Answer(Stream s, BlockingCollection<string> frames, string protocol, string request, int waitMs)
        {
            // Request header: 10-11 command (Intesa: APT "01"), reference after position 15.
            string[] f = request.Split(FS);
            string reference = f[0].Length > 15 ? f[0][15..].PadLeft(6, '0')[^6..] : "";
            int n = Interlocked.Increment(ref stan);
            if (reference == "") reference = n.ToString("D6");

            if (protocol != "intesa") Send(s, protocol, "20000000UBACITE ILI PRISLONITE KARTICU");
            DateTime until = DateTime.Now.AddMilliseconds(waitMs);
            while (frames.TryTake(out string? frame, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (frame.StartsWith("23"))
                {
                    Send(s, protocol, "26000000TRANSAKCIJA PREKINUTA");
                    return;
                }
            }

            string[] r = new string[35];
            Array.Fill(r, "");
            r[0] = "10" + f[0].Substring(2, 8) + f[0].Substring(10, 2) + "01" + reference + "0001";
            r[1] = f[1];
            r[6] = "411111******1111";
            r[7] = "12/29";
            r[10] = "A" + n.ToString("D5");
            r[11] = "12345678";
            r[12] = "000000012345678";
            r[13] = "VISA";
            r[20] = "ODOBRENO";
            r[23] = Tlv("84", "A0000000031010") + Tlv("95", "0000008000")
                + Tlv("9F12", Convert.ToHexString(Encoding.ASCII.GetBytes("VISA CREDIT")))
                + Tlv("9F26", Random.Shared.NextInt64().ToString("X16"))
                + Tlv("9F27", "40") + Tlv("9F34", "1E0300");
            r[24] = "1";
            r[28] = "00";
            r[29] = n.ToString("D6");
            r[34] = DateTime.Now.ToString("yyMMdd") + n.ToString("D6");
            Send(s, protocol, string.Join(FS, r));
        }

        private static string Tlv(string tag, string hex) => tag + (hex.Length / 2).ToString("X2") + hex;

        /// <summary>
        /// STX, text, ETX, LRC over text and ETX. Intesa's text carries a leading STX and two
        /// trailing characters, which Intesa.GenOdgovor cuts off.
        /// </summary>
        private static void Send(Stream s, string protocol, string text)
        {
            if (protocol == "intesa") text = (char)STX + text + "00";
            byte[] body = Encoding.ASCII.GetBytes(text + (char)ETX);
            s.Write([STX, .. body, Lrc(body)]);
        }

        private static byte Lrc(byte[] data)
        {
            byte lrc = 0;
            foreach (byte b in data) lrc ^= b;
            return lrc;
        }
    }
}
