/*
 * Execute opens a serial or network connection and turns komanda into a request through
 * createRequest. It starts the request with a response listener and polls that listener once a
 * second until it reports completion or a countdown runs out, then closes the connection. The
 * odgovor field holds the outcome on success, timeout, failed start and exception alike, and the
 * single callback at the end delivers it.
 */
using psecrlibrary;

namespace CardTerm
{
    /// <summary>
    /// Handler for typeTerm 1. It runs the transaction synchronously through the ps-ecr library and
    /// reports the result through OnMessageCallback, also returning it.
    /// </summary>
    public class SollaRen
    {
        public Action<Odgovor>? OnMessageCallback;

        public Odgovor Execute(int uuid, string ipadress, int port, string options, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int speed, int print, int typeTerm, string LogFile, string title1, string title2, string title3, string title4)
        {
            odgovor = new Odgovor();
            PSECRConnectorCs? connector = null;
            try
            {
                // Only a void (komanda 3) uses crid; for the other commands an empty crid1 gives 0.
                // A non-numeric crid1 throws here and is reported as error 99.
                long crid = komanda != 3 && string.IsNullOrEmpty(crid1) ? 0 : long.Parse(crid1);

                PSECRConfigCs config;

                // A blank address selects a serial port named from port at the given speed, e.g.
                // port 3 gives "COM3"; otherwise ipadress and port are used for a network
                // connection. A null ipadress throws here and becomes error 99.
                if (string.IsNullOrEmpty(ipadress.Trim()))
                    config = new PSECRConfigCs(uuid, "COM" + port.ToString(), speed, 8, "N", 1);
                else
                    config = new PSECRConfigCs(uuid, ipadress, port, 1);


                connector = new PSECRConnectorCs(config);
                PosModuleCs posModule = new PosModuleCs(connector);

                BaseRequestCs request = this.createRequest(komanda, iznos, dodiznos, valuta, crid);

                TLVContainerCs buffer = request.encode();


                TransactionResponseListner transactionResponseListner = new TransactionResponseListner();
                // A start result of 0 leads to the polling loop; any other value skips it and is
                // reported below.
                int rezultat = posModule.start(buffer, transactionResponseListner);

                // The countdown starts at 60 and drops by one after each one-second sleep, so
                // without extensions the wait is about 60 seconds. When the listener reports a
                // request, the countdown restarts from getExtendTo() instead of adding to it. For
                // example, a report with 10 left and an extension of 30 allows about 30 more
                // seconds.
                if (rezultat == 0)
                {
                    int timeOut = 60;
                    while (true)
                    {
                        if (transactionResponseListner.isRequest())
                        {
                            timeOut = transactionResponseListner.getExtendTo();
                            transactionResponseListner.resetRequestReceived();
                        }

                        // Completion is checked before the sleep, so a result already present ends
                        // the loop without a further delay.
                        if (transactionResponseListner.isTxnDone())
                        {
                            odgovor = transactionResponseListner.GetOdgovor();
                            break;
                        }

                        System.Threading.Thread.Sleep(1000);
                        timeOut--;

                        // On timeout the listener's unfinished result is returned as error 99.
                        if (timeOut <= 0)
                        {
                            odgovor = transactionResponseListner.GetOdgovor();
                            odgovor.ErrNumber = "99"; odgovor.Message = "POS nije odgovorio na vreme";
                            break;
                        }
                    }
                }
                else
                {
                    // The start result itself becomes ErrNumber, e.g. a start result of 5 gives
                    // "5".
                    odgovor.Message = "Nije uspela konekcija na POS";
                    odgovor.ErrNumber = rezultat.ToString();
                }
                // When an exception is thrown above, the catch closes the connection.
                connector.close();
            }
            catch (Exception ex)
            {
                connector?.close();
                odgovor.Message = ex.Message;
                odgovor.ErrNumber = "99";
            }

            // Reached on every path, because the catch does not rethrow; CardTerm discards the
            // return value and relies on this callback.
            OnMessageCallback?.Invoke(odgovor);
            return odgovor;
        }

        /// <summary>
        /// Maps komanda to a request type, with DateTime.Now.Ticks as the timestamp. Values not
        /// listed, such as 11, 12, 15 or any negative one, fall to the default and build a
        /// SaleRequestCs, like 1. Only case 3 uses crid, and it passes the amount only when that is
        /// non-zero.
        /// </summary>
        private BaseRequestCs createRequest(int tnx, long amount, long cashback, uint currency, long crid)
        {
            BaseRequestCs zahtev;
            long timestamp = DateTime.Now.Ticks;

            switch (tnx)
            {
                case 1: zahtev = new SaleRequestCs(amount, timestamp, currency); break;
                case 2: zahtev = new SaleCashRequestCs(amount, cashback, timestamp, currency); break;
                case 3: if (amount != 0) zahtev = new VoidRequestCs(crid, 1, null, amount); else zahtev = new VoidRequestCs(crid, 1, null); break;
                case 4: zahtev = new RefundRequestCs(amount, timestamp, currency); break;
                case 5: zahtev = new BalanceRequestCs(timestamp); break;
                case 6:
                    // Builds extra data as one TLV container nested in another: the UTF-8 bytes of
                    // "123" go under tag 0xB100, that container is serialized and placed under
                    // 0xB045, and the result is serialized again for the bill payment request.
                    TLVContainerCs cont = new TLVContainerCs();
                    byte[] data = System.Text.Encoding.UTF8.GetBytes("123");
                    cont.add(0xB100, ref data);

                    byte[] data2 = TLVSerealizatorCs.toByteArray(cont);
                    TLVContainerCs extraData = new TLVContainerCs();
                    extraData.add(0xB045, ref data2);

                    byte[] extContData = TLVSerealizatorCs.toByteArray(extraData);

                    zahtev = new BillPaymentRequestCs(amount, timestamp, currency, ref extContData);
                    break;
                case 7: zahtev = new PreauthRequestCs(amount, timestamp, currency); break;
                case 8: zahtev = new CompletionRequestCs(amount, timestamp, currency); break;
                case 9: zahtev = new PreauthVoidRequestCs(amount, timestamp, currency); break;
                // SettleRequestCs takes only the amount, with no timestamp or currency.
                case 10: zahtev = new SettleRequestCs(amount); break;
                case 13: zahtev = new GetRecordRequestCs(timestamp); break;
                case 14: zahtev = new LogonRequestCs(timestamp); break;
                case 16: zahtev = new CardVerificationRequestCs(timestamp); break;
                case 17: zahtev = new TestRequestCs(timestamp); break;
                case 18: zahtev = new PingRequestCs(timestamp); break;
                default: zahtev = new SaleRequestCs(amount, timestamp, currency); break;
            }

            return zahtev;
        }

        /// <summary>
        /// The result of the current call; Execute starts each call with a new one.
        /// </summary>
        private Odgovor odgovor = new Odgovor();
    }
}
