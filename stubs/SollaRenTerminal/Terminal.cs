// Stand-in for the SollaRen card terminal: serves psecrlibrary requests on 127.0.0.1:PORT or on a
// serial device path, answering each with one timer update and then, after waitSeconds, the
// transaction's result.
namespace SollaRenTerminal
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using psecrlibrary;

    public static class Terminal
    {
        private const ushort Crn = 40961, Amount = 40962, Status = 40964, Message = 40967, Receipt = 40968, ErrNumber = 40972, Payment = 40973;

        private static long lastCrn;

        public static void Main(string[] args)
        {
            Console.WriteLine("SollaRen terminal: " + args[0]);
            Start(args[0]).Join();
        }

        /// <summary>
        /// Opens the listener (host:port) or the serial device (any other argument) at once, then
        /// serves on a background thread, which is returned. Each timer update asks for extendTo
        /// seconds.
        /// </summary>
        public static Thread Start(string where, int extendTo = 30, int waitSeconds = 0)
        {
            Action serve;
            if (!where.StartsWith("/") && where.Contains(':'))
            {
                string[] hp = where.Split(':');
                var listener = new TcpListener(IPAddress.Parse(hp[0]), int.Parse(hp[1]));
                listener.Start();
                serve = () =>
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                            Serve(client.GetStream(), extendTo, waitSeconds);
                };
            }
            else
            {
                var port = new SerialPort(where);
                port.Open();
                serve = () => Serve(port.BaseStream, extendTo, waitSeconds);
            }
            var thread = new Thread(() => serve()) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>Answers requests on the stream until the peer closes it.</summary>
        private static void Serve(Stream stream, int extendTo, int waitSeconds)
        {
            try
            {
                while (true)
                {
                    TLVContainerCs answer;
                    try
                    {
                        TLVContainerCs request = EcrFrame.read(stream);
                        answer = Answer(request);
                    }
                    catch (InvalidDataException ex)
                    {
                        answer = new TLVContainerCs();
                        Put(answer, Status, 1);
                        Put(answer, ErrNumber, "30");
                        Put(answer, Message, "Neispravan zahtev: " + ex.Message);
                    }
                    var timer = new TLVContainerCs();
                    Put(timer, EcrFrame.TagTimer, extendTo);
                    EcrFrame.write(stream, timer);
                    Thread.Sleep(waitSeconds * 1000);
                    EcrFrame.write(stream, answer);
                }
            }
            catch (Exception) { } // peer closed the link
        }

        private static TLVContainerCs Answer(TLVContainerCs request)
        {
            byte[] type = request.get(BaseRequestCs.TagType) ?? throw new InvalidDataException("nema vrste transakcije");
            long amount = Number(request, BaseRequestCs.TagAmount);
            long currency = Number(request, BaseRequestCs.TagCurrency);
            long crn = request.get(BaseRequestCs.TagCrn) != null ? Number(request, BaseRequestCs.TagCrn) : Interlocked.Increment(ref lastCrn);
            string code = Random.Shared.Next(1000000).ToString("D6");
            string message = "ODOBRENO " + code;

            var answer = new TLVContainerCs();
            Put(answer, Crn, crn);
            Put(answer, Amount, amount);
            Put(answer, Status, 0);
            Put(answer, ErrNumber, "00");
            Put(answer, Message, message);
            Put(answer, Payment, type[0]);
            Put(answer, Receipt, $"TRANSAKCIJA {type[0]}\nIZNOS: {amount / 100}.{amount % 100:D2} {currency}\nREF: {crn}\nKOD: {code}\n{message}");
            return answer;
        }

        private static long Number(TLVContainerCs c, ushort tag)
        {
            byte[] value = c.get(tag);
            return value == null ? 0 : TLVSerealizatorCs.toNumber(value);
        }

        private static void Put(TLVContainerCs c, ushort tag, long value)
        {
            byte[] bytes = TLVSerealizatorCs.fromNumber(value);
            c.add(tag, ref bytes);
        }

        private static void Put(TLVContainerCs c, ushort tag, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            c.add(tag, ref bytes);
        }
    }
}
