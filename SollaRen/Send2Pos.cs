/*
 * Drives a payment terminal through psecrlibrary and exposes the call to COM under the ProgId
 * SollaRen.Pos. Execute turns its arguments into a serial or network connection config, builds a
 * request in createRequest, encodes it to a TLV container and starts it on a PosModuleCs with a
 * TransactionResponseListner. The listener's ResponseCallbackCs overrides set flags and fill an
 * Odgovor, which Execute polls once a second until the transaction finishes or a countdown runs
 * out. The Odgovor returned carries the error code, message, receipt and the decoded amount,
 * reference and status as strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using psecrlibrary;

namespace SollaRen
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("SollaRen.Pos")]
    [ComSourceInterfaces(typeof(Send2Pos))]

    public class Send2Pos
    {
        /// <summary>
        /// The result of the current call; Execute starts each call with a new one.
        /// </summary>
        private Odgovor odgovor = new Odgovor();

        public Send2Pos()
        {
        }
        /// <summary>
        /// Runs one terminal command synchronously and always returns an Odgovor rather than
        /// throwing. An ErrNumber of "99" means an exception or a timeout; other values come from
        /// the start result code, the listener callbacks or the terminal's own response.
        /// </summary>
        public Odgovor Execute(int uuid, string ipadress, int port, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int speed)
        {
            odgovor = new Odgovor();
            PSECRConnectorCs connector = null;
            try
            {
                // Only a void (komanda 3) uses the reference; for the other commands a null or
                // empty crid1 gives 0. A non-numeric crid1 throws, which the catch below reports
                // as error "99".
                long crid = komanda != 3 && string.IsNullOrEmpty(crid1) ? 0 : Int64.Parse(crid1);
                PSECRConfigCs psconfig;
                // A null ipadress throws here, before any connector exists, and is reported as
                // "99". A blank or whitespace-only address selects the serial branch.
                if (string.IsNullOrEmpty(ipadress.Trim()))
                {
                    // The serial port name is built from port. For example, port 3 gives "COM3",
                    // opened at speed with the 8, "N", 1 framing arguments.
                    psconfig = new PSECRConfigCs(uuid, "COM" + port.ToString(), speed, 8, "N", 1);
                }
                else
                {
                    psconfig = new PSECRConfigCs(uuid, ipadress, port, 1);
                }
                connector = new PSECRConnectorCs(psconfig);
                PosModuleCs posModule = new PosModuleCs(connector);
                BaseRequestCs request = createRequest(komanda, iznos, dodiznos, valuta, crid);
                TLVContainerCs container = request.encode();
                TransactionResponseListner listner = new TransactionResponseListner();
                // Only a result of 0 starts the polling loop. Any other code is copied into
                // ErrNumber with a connection-failure message.
                int resCode = posModule.start(container, listner);
                if (resCode == 0)
                {
                    // The countdown is in seconds, because each loop pass sleeps one second.
                    // Without timer updates the wait is about 60 seconds.
                    int extendTo = 60;
                    while (true)
                    {
                        if (listner.isRequest())
                        {
                            // A timer update replaces the remaining countdown rather than adding
                            // to it. For example, an update of 30 received with 10 seconds left
                            // gives 30 more polls. Resetting the flag makes each update apply only
                            // once.
                            extendTo = listner.getExtendTo();
                            listner.resetRequestReceived();
                        }
                        if (listner.isTxnDone())
                        {
                            // The listener's Odgovor object itself becomes the result, replacing
                            // the one created at the start of the call.
                            odgovor = listner.GetOdgovor();
                            break;
                        }
                        System.Threading.Thread.Sleep(1000);
                        // If the countdown reaches zero before onComplete fires, the listener's
                        // unfinished result is returned as error "99".
                        extendTo--;
                        if (extendTo <= 0)
                        {
                            odgovor = listner.GetOdgovor();
                            odgovor.ErrNumber = "99";
                            odgovor.Message = "POS nije odgovorio na vreme";
                            break;
                        }
                    }

                }
                else
                {
                    odgovor.Message = "Nije uspela konekcija na POS";
                    odgovor.ErrNumber = resCode.ToString();    
                }
                // Not reached when anything above throws; the catch then closes the connector.
                connector.close();
            }
            catch (Exception ex)
            {
                // connector is still null if the failure happened before it was created, for
                // example on a bad crid1 or a null address.
                connector?.close();
                odgovor.Message = ex.Message;
                odgovor.ErrNumber = "99";
            }
            return odgovor;
        }



        /// <summary>
        /// Maps komanda to a library request type. DateTime.Now.Ticks is passed as the time
        /// argument to most constructors. Void and settle ignore currency, and codes with no case
        /// (such as 11, 12 or 15) fall back to a sale.
        /// </summary>
        private BaseRequestCs createRequest(int tnx, long amount, long cashback, uint currency, long crid)
        {
            BaseRequestCs request;

            long now = DateTime.Now.Ticks;

            switch (tnx)
            {
                case 1:
                    request = new SaleRequestCs(amount, now, currency);
                    break;

                case 2:
                    request = new SaleCashRequestCs(amount, cashback, now, currency);
                    break;

                case 3:
                    // An amount is passed to the void only when it is nonzero. With amount 0, the
                    // three-argument constructor is used.
                    if (amount != 0)
                    {
                        request = new VoidRequestCs(
                                crid,
                                1,
                                null,
                                amount);
                    }
                    else
                    {
                        request = new VoidRequestCs(
                                crid,
                                1,
                                null);
                    }
                    break;

                case 4:
                    request = new RefundRequestCs(amount, now, currency);
                    break;

                case 5:
                    request = new BalanceRequestCs(now);
                    break;

                case 6:
                    // Builds a nested TLV payload. The token bytes go under one tag in an inner
                    // container. That container is serialized and wrapped under a second tag, and
                    // the outer serialized bytes become the bill payment's extra data.
                    TLVContainerCs subcont = new TLVContainerCs();
                    byte[] cardToken = Encoding.UTF8.GetBytes("123");
                    subcont.add(45312, ref cardToken);
                    byte[] subcontSByteArr = TLVSerealizatorCs.toByteArray(subcont);

                    TLVContainerCs merchextracont = new TLVContainerCs();
                    merchextracont.add(45109, ref subcontSByteArr);
                    byte[] merchextracontByteArr = TLVSerealizatorCs.toByteArray(merchextracont);

                    request = new BillPaymentRequestCs(
                            amount,
                            now,
                            currency,
                            ref merchextracontByteArr);
                    break;

                case 7:
                    request = new PreauthRequestCs(amount, now, currency);
                    break;

                case 8:
                    request = new CompletionRequestCs(
                            amount,
                            now,
                            currency);
                    break;

                case 9:
                    request = new PreauthVoidRequestCs(
                            amount,
                            now,
                            currency);
                    break;

                case 10:
                    request = new SettleRequestCs(amount);
                    break;

                case 13:
                    request = new GetRecordRequestCs(now);
                    break;

                case 14:
                    request = new LogonRequestCs(now);
                    break;

                case 16:
                    request = new CardVerificationRequestCs(now);
                    break;

                case 17:
                    request = new TestRequestCs(now);
                    break;

                case 18:
                    request = new PingRequestCs(now);
                    break;

                default:
                    request = new SaleRequestCs(amount, now, currency);
                    break;

            }
            return request;
        }
    }
    
    /// <summary>
    /// Plain result record returned through COM. Its defaults ("0" for codes, amount and status, ""
    /// elsewhere) are what a caller sees for any field no step sets.
    /// </summary>
    public class Odgovor
    {
        public string ErrNumber = "0";
        public string Message = "";           
        public string Receipt = "";
        public string Amount = "0";
        public string Crn = "";
        public string Payment = "";
        public string Status = "0";
    }

    /// <summary>
    /// Bridges library callbacks to Execute's polling loop through three fields: requestReceived,
    /// extendToSec and txnDone. _rezultat accumulates the outcome and is handed out by GetOdgovor.
    /// </summary>
    class TransactionResponseListner : ResponseCallbackCs
    {
        private Odgovor _rezultat;
        private bool requestReceived = false;
        private int extendToSec = 0;
        private bool txnDone = false;
        public TransactionResponseListner()
        {
            _rezultat = new Odgovor();
        }

        /// <summary>
        /// Reads each response tag in its own try block, so one missing or malformed tag does not
        /// stop the others. A failing step stores its exception text in Message and a field label
        /// in ErrNumber. A later step that succeeds can overwrite those values.
        /// </summary>
        public override void onComplete(TLVContainerCs response)
        {
            try
            {
                _rezultat.Receipt = Encoding.UTF8.GetString(response.get(40968));
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "Receipt";
            }
            try
            {
                 _rezultat.Message = Encoding.UTF8.GetString(response.get(40967));
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "Message";
            }
            try
            {
                _rezultat.Payment = GetPayment(response);
            
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "Payment";
            }
            try
            {
                // The tag bytes are read as a hex number. For example, bytes 0x00 0x0A give "000A"
                // and then Status "10". An absent tag gives "", which the conversion rejects, so
                // the catch runs.
                _rezultat.Status = Convert.ToInt32(tagDataToStr(response, 40964), 16).ToString();
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "ErrNumber";
            }

            try
            {
                
                // A successful read here replaces whatever label an earlier failed step left in
                // ErrNumber.
                _rezultat.ErrNumber = Encoding.UTF8.GetString(response.get(40972));
                
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "ErrNumber";
            }
            try
            {
                // For example, bytes 00 00 27 10 become "00002710" and then Amount "10000". More
                // than four bytes overflow Int32 and land in the catch.
                _rezultat.Amount = Convert.ToInt32(tagDataToStr(response, 40962), 16).ToString();
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "Amount";
            }
            try
            {
                // Parsed as Int64, so up to eight bytes fit. For example, bytes 01 00 give Crn
                // "256".
                _rezultat.Crn = Convert.ToInt64(tagDataToStr(response, 40961), 16).ToString();
            }
            catch (Exception x)
            {
                _rezultat.Message = x.Message;
                _rezultat.ErrNumber = "Crn";
            }
            // Set last, so Execute only sees the transaction as done after every field has been
            // attempted.
            txnDone = true;
        }

        public override void onInternalError(int resultType, string message)
        {
            _rezultat.Message = message;
            _rezultat.ErrNumber = resultType.ToString();
            txnDone = true;
        }

        /// <summary>
        /// Only records the new timeout. Execute's loop picks it up on its next pass and then
        /// clears the flag.
        /// </summary>
        public override void onTimerUpdate(int timeout)
        {
            requestReceived = true;
            extendToSec = timeout;
        }

        public bool isRequest()
        {
            return requestReceived;
        }
        public bool isTxnDone()
        {
            return txnDone;
        }
        public void resetRequestReceived()
        {
            if (requestReceived)
                requestReceived = false;
        }

        public int getExtendTo()
        {
            return extendToSec;
        }

        /// <summary>
        /// Clears the flags but leaves _rezultat as it is.
        /// </summary>
        public void resetListner()
        {
            requestReceived = false;
            extendToSec = 0;
            txnDone = false; 
        }

        public Odgovor GetOdgovor()
        {
            return _rezultat;
        }

        private static String tagDataToStr(TLVContainerCs container, UInt16 tag)
        {
            byte[] data = container.get(tag);
            // Bytes are rendered as uppercase hex without separators. For example, { 0x1A, 0x2B }
            // gives "1A2B".
            return data == null ? "" : BitConverter.ToString(data).Replace("-", "");
        }
        /// <summary>
        /// Unlike tagDataToStr, this renders lowercase hex. For example, { 0xAB, 0x01 } gives
        /// "ab01". A missing tag gives "".
        /// </summary>
        private static String GetPayment(TLVContainerCs container)
        {
            byte[] data = container.get(40973);

            if (data == null)
                return "";
            StringBuilder returnMe = new StringBuilder(100 + data.Length * 5);
            foreach (byte b in data)
                returnMe.AppendFormat("{0:x2}", b);
            return returnMe.ToString();
        }
    }
}
