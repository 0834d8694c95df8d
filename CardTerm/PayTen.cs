/*
 * Encodes requests and cancels for a card terminal and decodes its replies into Odgovor. GenZahtev
 * and GenCancel build an ASCII payload ending in ETX, then frame it as two 0x02 bytes, the
 * payload, and the LRC that Ingenico.IzracunajLRC computes over the payload. GenOdgovor splits the
 * reply on FS (char 28) once and branches on its first two characters. A "10" reply fills status,
 * amount, reference, a field dump and a JsonSlip receipt; the other codes set only ErrNumber and
 * Message, taken from the first field.
 */
using System.Text;
using System.Linq;
using System;
using System.IO;

namespace CardTerm
{
    public class PayTen
    {
        /// <summary>
        /// The header is "00", uuid padded to two digits (5 gives "05"), "00", "0000", a
        /// two-character command code, print and "00". komanda 1, 3, 4 and 5 give "01", "10", "05"
        /// and "11"; other values give no code. FS-separated fields in fixed positions follow,
        /// mostly empty.
        /// </summary>
        public byte[] GenZahtev(int uuid,int komanda,long iznos,long dodiznos,uint valuta,string crid1,int print)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("00");
            sb.Append(uuid.ToString().PadLeft(2,'0'));
            sb.Append("00");
            sb.Append("0000");
            switch (komanda)
            {
                case 1:sb.Append("01");break;
                case 3:sb.Append("10");break;
                case 4:sb.Append("05");break;
                case 5:sb.Append("11");break;
            }
            sb.Append(print.ToString().PadLeft(1,'0'));
            sb.Append("00");
            // crid1 comes right after the header, ahead of the first FS, and only for komanda 3.
            if (komanda == 3) {
                sb.Append(crid1); 
            }
            sb.Append((char)28);
            // The amount is written unscaled, e.g. 12345 as "12345"; the currency follows two
            // fields later as a plain number.
            sb.Append(iznos.ToString());
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append("+0");
            sb.Append((char)28);
            sb.Append(valuta.ToString());
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append("02");
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)28);
            sb.Append((char)3);
            byte[] buff = Encoding.ASCII.GetBytes(sb.ToString());
            byte lrc = Ingenico.IzracunajLRC(buff);
            using (var ms = new MemoryStream())
            {
                ms.WriteByte(2);// STX
                ms.WriteByte(2);// DLE
                ms.Write(buff, 0, buff.Length);
                ms.WriteByte(lrc);
                buff = ms.ToArray();
            }
            return buff;
        }
        public Odgovor GenOdgovor(string response, string title1,string title2, string title3, string title4)
        {
            Odgovor o=new Odgovor();
            // The appended FS adds one empty field at the end. A reply with k separators therefore
            // gives k + 2 entries, and the last index reads "" instead of throwing.
            string[] fl = (response + (char)28).Split((char)28);
            switch (response.Substring(0, 2))
            {
                case "10":
                    // Characters 12-13 of the first field hold the result code. "01" and "02" set
                    // Status to 1; any other code gets a "9" prefix, so "05" becomes "905".
                    o.ErrNumber = fl[0].Substring(12, 2);
                    switch (o.ErrNumber)
                    {
                        case "01":
                        case "02":
                            o.Status = 1;
                            break;
                        default:
                            o.ErrNumber="9"+o.ErrNumber;
                            break;
                    }
                    o.Message = fl[20];
                    // int.Parse throws on an empty or non-numeric fl[1]. That exception is raised
                    // before the try below, so it leaves GenOdgovor.
                    o.Amount =int.Parse(fl[1]) ;
                    o.Crn = fl[0].Substring(14, 6);
                    // Payment joins every field, the trailing empty one included, each followed by
                    // a carriage return.
                    foreach (string fl1 in fl)
                    {
                        o.Payment += fl1 + '\r';
                    }
                    // The receipt is best effort: any exception while building the slip is
                    // dropped, e.g. fl[6] under four characters or fewer than 35 fields. The
                    // values set above remain.
                    try
                    {
                        var map = JsonSlip.ParseTlv(fl[23]);
                        //         AppLabel
                        // 9F26    EMV Application Cryptogram (Cryptogram ARQC, TC ili AAC)
                        // 95      Terminal Verification Result(TVR)
                        // 9F34    Cardholder Verification Method(CVM) Results

                        string cryptogramHex = map.TryGetValue("9F26", out var cryptogram) ? cryptogram : "";
                        var cid = map.TryGetValue("9F27", out var cidTagValue) ? cidTagValue : "";
                        string cidType = "";
                        // CID "00", "40" and "80" are named AAC, TC and ARQC. The slip then shows
                        // e.g. "TC(40)" followed by the cryptogram hex; an unknown CID shows only
                        // "(xx)".
                        switch (cid)
                        {
                            case "00":
                                cidType = "AAC";
                                break;
                            case "40":
                                cidType = "TC";
                                break;
                            case "80":
                                cidType = "ARQC";
                                break;
                        }
                        
                        string ttype = "";
                        // Characters 10-11 of the first field pick the slip's transaction type.
                        // "10" and "11" both print as STORNO, and unlisted codes leave the type
                        // empty.
                        switch(fl[0].Substring(10, 2))
                        {
                            case "01":ttype = "PRODAJA";break;
                            case "05": ttype = "POVRAĆAJ"; break;
                            case "10": ttype = "STORNO"; break;
                            case "11": ttype = "STORNO"; break;
                        }

                        // The card number becomes twelve asterisks plus the last four characters
                        // of fl[6]. Amount is divided by 100m, so 12345 prints as 123.45.
                        o.Receipt = JsonSlip.GenerateSlip(title1, title2, title3, title4,
                        fl[11], fl[12], o.Amount / 100m,
                        ttype,
                        map.TryGetValue("84", out var aid) ? aid : "",
                        fl[13],
                        "************" + fl[6].Substring(fl[6].Length - 4),
                        fl[0].Substring(20, 4),
                        o.Crn,
                        fl[34],
                        fl[28],
                        fl[10],
                        fl[29],
                        map.TryGetValue("9F12", out var appName) ? JsonSlip.HexToAscii(appName) : "",
                        cidType + "(" + cid + ")" + cryptogramHex,
                        map.TryGetValue("95", out var tvr) ? tvr : "",
                        map.TryGetValue("9F34", out var cvm) ? cvm : "",
                        fl[7],
                        fl[24] == "1" ? "Potpis nije neophodan" : "",
                        fl[20], null);
                    }
                    catch(Exception)
                    {
                    }
                    break;
                case "20":
                case "25"://incomm
                    // For "20" and "25" the code becomes ErrNumber, and the message is the first
                    // field from index 8 on; a first field shorter than 8 characters throws.
                    o.ErrNumber = fl[0].Substring(0, 2);
                    o.Message = fl[0].Substring(8, fl[0].Length - 8);
                    break;
                case "22":
                case "23":
                case "24":
                case "26":
                    o.ErrNumber = "99";
                    o.Message = fl[0].Substring(8, fl[0].Length - 8);
                    break;
                default:
                    o.ErrNumber = "99";
                    o.Message = response;
                    break;
            }
            return o;
        }
        /// <summary>
        /// The cancel payload is "23000000" plus ETX, framed the same way as GenZahtev's request.
        /// </summary>
        public byte[] GenCancel()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("23");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append((char)3);
            byte[] buff = Encoding.ASCII.GetBytes(sb.ToString());
            byte lrc = Ingenico.IzracunajLRC(buff);
            using (var ms = new MemoryStream())
            {
                ms.WriteByte(2);// STX
                ms.WriteByte(2);// DLE
                ms.Write(buff, 0, buff.Length);
                ms.WriteByte(lrc);
                buff = ms.ToArray();
            }
            return buff;
        }
        public bool WhileUslov(string response)
        {
            return response.Substring(0, 2) != "20" && response.Substring(0, 2) != "25";
        }
    }
}
