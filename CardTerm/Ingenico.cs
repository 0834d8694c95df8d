/*
 * Drives terminals that are reached through framed byte messages. Execute picks a protocol class
 * by typeTerm, has it build the request frame and sends the frame through a SendUSB or SendTCP
 * client. Replies come back from that client into OnMessage, which lets the protocol class parse
 * them and decide when the client is released, then forwards the result to OnMessageCallback. The
 * protocol instance, its type, the client and the release test live in fields shared by Execute,
 * OnMessage and OnCancelTransaction, so Execute must run first.
 */
namespace CardTerm
{
    using System;
    using System.Reflection;

    public class Ingenico
    {
        public string Title1 { get; set; } = "";
        public string Title2 { get; set; } = "";
        public string Title3 { get; set; } = "";
        public string Title4 { get; set; } = "";

        /// <summary>
        /// CardTerm sets this before Execute; replies and errors leave this class through it.
        /// </summary>
        public Action<Odgovor>? OnMessageCallback;

        private object? client;

        /// <summary>
        /// Bound to the protocol class's WhileUslov when it has one; after a "00" reply for which
        /// it returns true, OnMessage disposes the client.
        /// </summary>
        private Func<string, bool>? conditionFunc;

        private object? instanca;

        private Type? tip;

        public void Execute(int uuid, string ipadress, int port, string options, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int speed, int print, int typeTerm, string LogFile, string title1, string title2, string title3, string title4)
        {
            // Parsed only to reject a non-numeric crid1 early. That throws, and CardTerm reports
            // the exception as error 99.
            long crid = long.Parse(crid1);

            this.Title1 = title1;
            this.Title2 = title2;
            this.Title3 = title3;
            this.Title4 = title4;

            // typeTerm 1 and any value outside 2 to 4 leave the name empty, which ends in error
            // 95.
            string nazivKlase = "";
            switch (typeTerm)
            {                
                case 2: nazivKlase = "CardTerm.PaySpot"; break;
                case 3: nazivKlase = "CardTerm.Intesa"; break;
                case 4: nazivKlase = "CardTerm.PayTen"; break;
            }
            if (!string.IsNullOrEmpty(nazivKlase))
            {
                tip = Type.GetType(nazivKlase);
                if (tip != null)
                {
                    instanca = Activator.CreateInstance(tip);
                    MethodInfo? mi = tip.GetMethod("GenZahtev");
                    if (mi != null)
                    {
                        object[] parameters = { uuid, komanda, iznos, dodiznos, valuta, crid1, print };

                        object? result = mi.Invoke(instanca, parameters);

                        // GenZahtev must return the whole frame as byte[]; if the type, the method
                        // or a byte[] result is missing, Execute ends without sending or reporting
                        // anything.
                        if (result != null && result.GetType() == typeof(byte[]))
                        {
                            // Proveri da li metoda WhileUslov postoji u instanci
                            MethodInfo? whileUslovMethod = tip.GetMethod("WhileUslov");
                            if (whileUslovMethod != null)
                            {
                                // Kreiraj Func koja prima string i vraća bool
                                conditionFunc = (Func<string, bool>)Delegate.CreateDelegate(typeof(Func<string, bool>), instanca, whileUslovMethod);
                            }

                            // A blank or whitespace-only address selects SendUSB, which still
                            // receives port, speed and options; any other address selects SendTCP.
                            // The callback is attached before Send2Pos so that replies raised
                            // while Send2Pos runs reach OnMessage.
                            if (string.IsNullOrEmpty(ipadress.Trim()))
                            {
                                this.client = new SendUSB();
                                ((IComm)this.client).OnMessageCallback += this.OnMessage;
                                ((IComm)this.client).Send2Pos((byte[])result, ipadress, port, speed, options, LogFile);
                            }
                            else
                            {
                                this.client = new SendTCP();
                                ((IComm)this.client).OnMessageCallback += this.OnMessage;
                                ((IComm)this.client).Send2Pos((byte[])result, ipadress, port, speed, options, LogFile);
                            }
                        }
                    }
                }
            }
            else
            {
                Odgovor o = new Odgovor();
                o.ErrNumber = "95"; o.Message = "Nisu podešeni parametri komunikacije";
                this.OnMessage(o);
            }
        }
        /// <summary>
        /// XOR of every byte, so an empty array gives 0. Example: 0x30, 0x31, 0x03 gives 0x30 ^
        /// 0x31 = 0x01, then 0x01 ^ 0x03 = 0x02. Intesa applies it to the body including ETX but
        /// not to the leading 0x02 bytes.
        /// </summary>
        public static byte IzracunajLRC(byte[] data)
        {
            byte lrc = 0;
            foreach (byte b in data)
            {
                lrc ^= b;
            }
            return lrc;
        }
        /// <summary>
        /// Does nothing until Execute has created a client. It builds the cancel frame from a fresh
        /// protocol instance, which also replaces the instance OnMessage passes to GenOdgovor;
        /// conditionFunc stays bound to the instance from Execute.
        /// </summary>
        public void OnCancelTransaction()
        {
            if (client != null)
            {
                if (tip != null)
                {
                    instanca = Activator.CreateInstance(tip);
                    MethodInfo? mi = tip.GetMethod("GenCancel");
                    if (mi != null)
                    {
                        object[] parameters = { };

                        object? result = mi.Invoke(instanca, parameters);

                        if (result != null && result.GetType() == typeof(byte[]))
                        {
                            ((IComm)client).CancelTransaction((byte[])result);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A message with ErrNumber "00" carries a raw terminal reply in Message. GenOdgovor turns
        /// that reply into the parsed Odgovor that is forwarded, and if GenOdgovor is missing or
        /// returns null the raw message is forwarded as is. "01" leaves the client open, and any
        /// other code disposes it, when it is IDisposable, before forwarding.
        /// </summary>
        public void OnMessage(Odgovor o)
        {
            Odgovor odg = o;

            if (o.ErrNumber == "00")
            {
                object[] parameters = { o.Message, this.Title1, this.Title2, this.Title3, this.Title4 };

                object? result = tip?.GetMethod("GenOdgovor")?.Invoke(instanca, parameters);
                if (result != null)
                {
                    odg = (Odgovor)result;
                }

                // The release test gets the raw reply, not the parsed one; for Intesa it is true
                // for reply codes 20 and 25.
                if (conditionFunc != null && conditionFunc(o.Message))
                {
                    (client as IDisposable)?.Dispose();
                }
            }
            else if (o.ErrNumber != "01")
            {
                (client as IDisposable)?.Dispose();
            }

            OnMessageCallback?.Invoke(odg);
        }
    }
}
