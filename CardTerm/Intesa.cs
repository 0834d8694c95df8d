/*
 * Builds and reads the framed ASCII messages of one terminal protocol for Ingenico, which finds
 * these methods by name. GenZahtev and GenCancel lay out a body of fixed fields separated by 0x1C
 * and end it with ETX. They then wrap it as two 0x02 bytes, the body and an XOR check byte from
 * Ingenico.IzracunajLRC. GenOdgovor converts a raw reply into an Odgovor, and WhileUslov tells
 * Ingenico after which replies it disposes the client. The class keeps no state, so a fresh
 * instance gives the same results.
 */
using System.Text;

namespace CardTerm
{
    public class Intesa
    {
        /// <summary>
        /// Field widths stay fixed only for uuid 0 to 99 and print 0 to 9: PadLeft pads but never
        /// truncates, so uuid 123 writes three characters and shifts every later position. Example:
        /// uuid 5, print 1 and komanda 1 give the leading fields "000500000001100", and the
        /// separator follows at once because komanda 1 writes no reference number.
        /// </summary>
        public byte[] GenZahtev(int uuid, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int print)
        {
            // Formiranje tela poruke
            StringBuilder telo = new StringBuilder();
            telo.Append("00");                      // Kod poruke
            telo.Append(uuid.ToString().PadLeft(2, '0'));   // ID tipa (aparata) 
            telo.Append("00");                      // padding 00
            telo.Append("0000");                    // Rezervisano
            telo.Append("01");                      // APT
            telo.Append(print.ToString().PadLeft(1, '0'));                     // Printer
            telo.Append("00");                      // Odojednom
            // crid1 is copied as given, without padding; Encoding.ASCII below turns any non-ASCII
            // character in it into '?'.
            if (komanda != 1) telo.Append(crid1);                 // Referentni broj
            telo.Append((char)0x1C);                // Separator
            // The amount is written as plain digits with no decimal point, e.g. 12345, exactly as
            // passed in.
            telo.Append(iznos.ToString());          // Transakcioni iznos
            telo.Append((char)0x1C);                // Separator
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append("+0");                      // Characters
            telo.Append((char)0x1C);                // Separator
            telo.Append(valuta.ToString());
            telo.Append((char)0x1C);                // Separator
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append((char)0x1C);                // Rezervisano
            telo.Append("02");                      // Kod ciphera DES 
            telo.Append((char)0x1C);                // Separator
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x1C);                // Prazan slot
            telo.Append((char)0x03);                // ETX

            // Konvertovanje u byte[]
            byte[] bytes = Encoding.ASCII.GetBytes(telo.ToString());

            // Računanje LRC
            byte lrc = Ingenico.IzracunajLRC(bytes);

            // Kreiranje finalne poruke
            byte[] finalMessage;
            // The check byte covers the body and ETX only; the two 0x02 bytes are written in front
            // of it here, so the frame is 2 + body length + 1 bytes.
            using (var ms = new System.IO.MemoryStream())
            {
                ms.WriteByte(0x02);
                ms.WriteByte(0x02);
                ms.Write(bytes, 0, bytes.Length);
                ms.WriteByte(lrc);
                finalMessage = ms.ToArray();
            }

            return finalMessage;
        }
        /// <summary>
        /// Takes the raw reply from the transport. With no surrounding whitespace, it drops the
        /// first character and the last two, so a 30-character reply keeps characters 1 to 27. The
        /// next two characters select the message code. Short or malformed replies throw from
        /// Substring, the field indexing or int.Parse.
        /// </summary>
        public Odgovor GenOdgovor(string response, string title1, string title2, string title3, string title4)
        {
            Odgovor odgovor = new Odgovor();

            response = response.Trim().Substring(1, response.Length - 3);
            switch (response.Substring(0, 2))
            {
                case "10":
                    //10 Poruka iz aparata za POS. Potvrda da je zahtev doŠao do aparata.
                    string[] splitovano = response.Split((char)0x1C);
                    // In a code-10 reply, the first field holds the result code at positions 12-13
                    // and the six characters for Crn at 14-19; the Message read from field 20
                    // needs at least 21 fields.
                    odgovor.ErrNumber = splitovano[0].Substring(12, 2);
                    switch (odgovor.ErrNumber)
                    {
                        case "01":
                        case "02":
                            odgovor.Status = 1;
                            break;
                        default:
                            // Codes other than 01 and 02 get a 9 prefix, so 05 becomes 905, and
                            // Status stays 0.
                            odgovor.ErrNumber = "9" + odgovor.ErrNumber;
                            break;
                    }
                    odgovor.Message = splitovano[20];
                    odgovor.Receipt = "";
                    // Amount is the second field parsed as an int; a value beyond int range throws
                    // OverflowException.
                    odgovor.Amount = int.Parse(splitovano[1]);
                    odgovor.Crn = splitovano[0].Substring(14, 6);
                    odgovor.Payment = response;
                    break;
                case "22":
                    // 22  Poruka iz aparata za POS. Poruka nije bila moguća za prihvat, aparat je zauzet.
                    odgovor.ErrNumber = response.Substring(0, 2);
                    odgovor.Message = response.Substring(8, response.Length - 8);
                    break;
                case "26":
                    // 26  Poruka iz aparata za POS. Greška u transakciji.
                    odgovor.ErrNumber = response.Substring(0, 2);
                    odgovor.Message = response.Substring(8, response.Length - 8);
                    break;
                default:
                    // Any other code is reported as 99, with the stripped reply as the text.
                    odgovor.ErrNumber = "99";
                    odgovor.Message = response;
                    break;
            }

            return odgovor;
        }

        /// <summary>
        /// The body is "23000000" plus ETX. Traced: 0x32 ^ 0x33 = 0x01, the six 0x30 bytes cancel
        /// in pairs, then 0x01 ^ 0x03 = 0x02, so the frame is 12 bytes ending in check byte 0x02.
        /// </summary>
        public byte[] GenCancel()
        {
            // Formiranje tela poruke
            StringBuilder telo = new StringBuilder();
            telo.Append("23");                      // Kod poruke
            telo.Append("00");                      // Rezervisano Format Field
            telo.Append("00");                      // Rezervisano New Password
            telo.Append("00");                      // Rezervisano Rezervisano
            telo.Append((char)0x03);                // ETX

            // Konvertovanje u byte[]
            byte[] bytes = Encoding.ASCII.GetBytes(telo.ToString());

            // Računanje LRC
            byte lrc = Ingenico.IzracunajLRC(bytes);

            // Kreiranje finalne poruke
            byte[] finalMessage;
            using (var ms = new System.IO.MemoryStream())
            {
                ms.WriteByte(0x02);                 // STX
                ms.WriteByte(0x02);                 // STX
                ms.Write(bytes, 0, bytes.Length);   // Telo poruke
                ms.WriteByte(lrc);                  // LRC
                finalMessage = ms.ToArray();
            }

            return finalMessage;
        }

        /// <summary>
        /// Reads the two characters after the first one of the raw, unstripped reply, which is the
        /// same code GenOdgovor switches on. Ingenico disposes the client when this returns true,
        /// that is for 20 or 25. A reply shorter than three characters throws.
        /// </summary>
        public bool WhileUslov(string response)
        {
            return response.Substring(1, 2) == "20" || response.Substring(1, 2) == "25";
        }
    }
}
