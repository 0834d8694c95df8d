/*
 * Exposes a COM component that routes one card-terminal request to a handler class chosen by
 * typeTerm, and relays that handler's replies to COM clients through the ReceiveMessage event.
 * Send2Pos stores its arguments, finds the handler type by name, creates it with reflection, wires
 * its OnMessageCallback field to OnMessage and calls its Execute method with the same values. The
 * handler instance and its type stay in fields, so a later Otkazi call can ask that same instance
 * to cancel. Errors found here are reported through OnMessage too, as an Odgovor with codes 96 to
 * 99.
 */
namespace CardTerm
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM clients create this class by the ProgID CardTerm; with ClassInterfaceType.None no class
    /// interface is generated, so clients reach it through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CardTerm")]
    [ComSourceInterfaces(typeof(IComInterface))]
    public class CardTerm : IComInterface
    {
        /// <summary>
        /// Stays empty when typeTerm matches no handler, which sends Send2Pos to the error 96
        /// branch.
        /// </summary>
        private string nazivKlase;
        /// <summary>
        /// Handler instance and type from the latest Send2Pos that created one; Otkazi calls into
        /// them, so they must outlive the Send2Pos call.
        /// </summary>
        private object? instanca;
        private Type? tip;

        #region Properties
        /// <summary>
        /// Copies of the last Send2Pos arguments that COM clients can read afterward; the handler
        /// receives the parameters themselves, not these properties.
        /// </summary>
        public int typeTerm { get; set; } = 0;
        public int uuid { get; set; } = 0;
        public string ipadress { get; set; } = string.Empty;
        public int port { get; set; } = 0;
        public int komanda { get; set; } = 0;
        public long iznos { get; set; } = 0;
        public long dodiznos { get; set; } = 0;
        public uint valuta { get; set; } = 0;

        public string crid1 { get; set; } = string.Empty;
        public int speed { get; set; } = 0;
        public int print { get; set; } = 0;
        public string Options { get; set; } = "";

        public string LogFile { get; set; } = "";
        public string Title1 { get; set; } = "";
        public string Title2 { get; set; } = "";
        public string Title3 { get; set; } = "";
        public string Title4 { get; set; } = "";
        #endregion

        /// <summary>
        /// Nothing is returned; results and errors arrive as ReceiveMessage events. For SollaRen
        /// the call blocks until the terminal answers or the wait runs out, because Execute is
        /// invoked synchronously.
        /// </summary>
        public void Send2Pos(int typeTerm, int uuid, string ipadress, int port, string options, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int speed, int print, string logfile, string title1, string title2, string title3, string title4)
        {
            this.typeTerm = typeTerm;
            this.uuid = uuid;
            this.ipadress = ipadress;
            this.port = port;
            this.komanda = komanda;
            this.iznos = iznos;
            this.dodiznos = dodiznos;
            this.valuta = valuta;

            this.crid1 = crid1;
            this.speed = speed;
            this.print = print;
            this.Options = options;
            this.LogFile = logfile;

            // Types 2, 3 and 4 all go to Ingenico, which picks the concrete protocol from the same
            // typeTerm. Any other value clears nazivKlase and ends in error 96.
            switch (this.typeTerm)
            {
                case 1: nazivKlase = "CardTerm.SollaRen"; break;
                case 2:
                case 3:
                case 4: nazivKlase = "CardTerm.Ingenico"; break;
                default: nazivKlase = ""; break;
            }

            if (!string.IsNullOrEmpty(nazivKlase))
            {
                // Type.GetType with a name that carries no assembly returns null instead of
                // throwing when the type is missing, and searches only this assembly and the core
                // library, so each handler class must be in this assembly.
                tip = Type.GetType(nazivKlase);
                if (tip != null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor; each call
                    // creates a new handler, which replaces the one Otkazi would cancel.
                    instanca = Activator.CreateInstance(tip);
                    // The callback is wired before Execute so that messages raised during Execute
                    // reach ReceiveMessage. A handler without the OnMessageCallback field still
                    // runs, but its result reaches no one.
                    FieldInfo? onMessageField = tip.GetField("OnMessageCallback");
                    if (onMessageField != null)
                    {
                        onMessageField.SetValue(instanca, new Action<Odgovor>(this.OnMessage));
                    }
                    else
                    {
                        Odgovor o = new Odgovor();
                        o.ErrNumber = "97"; o.Message = "Ne postoji OnMessageCallback";
                        this.OnMessage(o);
                    }

                    MethodInfo? mi = tip.GetMethod("Execute");
                    if (mi != null)
                    {
                        // Invoke binds by position, so this array must follow Execute's parameter
                        // order and types: typeTerm is twelfth here though it is first in
                        // Send2Pos, and LogFile comes from the property set above, which holds the
                        // same value as logfile.
                        object[] parameters = new object[]
                        {
                            uuid, ipadress, port, options,
                            komanda, iznos, dodiznos, valuta, crid1,
                            speed, print, typeTerm, this.LogFile,title1, title2, title3, title4
                        };
                        try
                        {
                            // The return value is discarded; SollaRen.Execute also returns its
                            // Odgovor, but the client gets it only through the callback wired
                            // above.
                            mi.Invoke(instanca, parameters);
                        }
                        catch (TargetInvocationException ex)
                        {
                            Odgovor o = new Odgovor();
                            // Exceptions thrown inside Execute arrive wrapped in
                            // TargetInvocationException, so the inner message is reported; for
                            // example, a FormatException from parsing a non-numeric crid1 in
                            // Ingenico becomes error 99 with that exception's text.
                            o.ErrNumber = "99"; o.Message = ex.InnerException?.Message ?? ex.Message;
                            this.OnMessage(o);
                        }
                        return;
                    }
                    else
                    {
                        Odgovor o = new Odgovor();
                        o.ErrNumber = "97"; o.Message = "Ne postoji metoda Execute " + nazivKlase;
                        this.OnMessage(o);
                        return;
                    }
                }
                else
                {
                    Odgovor o = new Odgovor();
                    o.ErrNumber = "97"; o.Message = "Ne postoji " + nazivKlase;
                    this.OnMessage(o);
                    return;
                }
            }
            else
            {
                Odgovor o = new Odgovor();
                o.ErrNumber = "96"; o.Message = "Nisu podešeni parametri komunikacije";
                this.OnMessage(o);
                return;
            }
        }
        public event OdgovorHandler? ReceiveMessage;

        /// <summary>
        /// Cancels through the handler kept by the last Send2Pos. While no handler has been created
        /// it reports 99, and with SollaRen as handler it reports 98, because that class has no
        /// OnCancelTransaction.
        /// </summary>
        public void Otkazi()
        {
            if (instanca != null && tip != null)
            {
                MethodInfo? method = tip.GetMethod("OnCancelTransaction");
                if (method != null)
                {
                    // A null argument list means OnCancelTransaction must take no parameters; the
                    // handler reports any result of the cancel itself, not this method.
                    method.Invoke(instanca, null);
                }
                else
                {
                    Odgovor odgovor = new Odgovor { ErrNumber = "98", Message = "Metoda OnCancelTransaction nije pronađena u instanci" };
                    this.OnMessage(odgovor);
                }
            }
            else
            {
                Odgovor odgovor = new Odgovor { ErrNumber = "99", Message = "Instanca nije inicijalizovana" };
                this.OnMessage(odgovor);
            }
        }
        /// <summary>
        /// Every Odgovor in this class passes through here, and it is also the delegate wired into
        /// each handler's OnMessageCallback; with no ReceiveMessage subscriber the message is
        /// dropped.
        /// </summary>
        public void OnMessage(Odgovor message)
        {
            ReceiveMessage?.Invoke(message);
        }
    }

    /// <summary>
    /// COM-visible result handed to ReceiveMessage subscribers; a new instance starts with
    /// ErrNumber "0", empty text and zero numbers until a handler fills it.
    /// </summary>
    [ComVisible(true)]
    public class Odgovor
    {
        public string ErrNumber { get; set; } = "0";
        public string Message { get; set; } = "";
        public string Receipt { get; set; } = "";
        public int Amount { get; set; } = 0;
        public string Crn { get; set; } = "";
        public string Payment { get; set; } = "";
        /// <summary>
        /// Intesa.GenOdgovor sets this to 1 when the acknowledgement code is 01 or 02.
        /// </summary>
        public int Status { get; set; } = 0;
    }
}
