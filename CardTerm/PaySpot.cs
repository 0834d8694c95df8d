/*
 * Builds request and cancel frames for a card terminal and turns its text replies into Odgovor
 * results. GenZahtev and GenCancel lay out an ASCII payload ending in ETX, then wrap it as two
 * 0x02 bytes, the payload, and an LRC from Ingenico.IzracunajLRC. GenOdgovor branches on the
 * reply's first two characters. A "10" reply is split on FS (char 28) into status, amount,
 * reference and a JsonSlip receipt; other codes give only ErrNumber and Message.
 */
using System.Text;
using System.Linq;

namespace CardTerm
{
    public class PaySpot
    {
        /// <summary>
        /// The header is "00", uuid padded to two digits (7 gives "07"), "00", "0000", a command
        /// code, print and "00". komanda 1, 3, 4 and 5 give "01", "10", "05" and "11", and any
        /// other value writes no code. After the header come FS-separated fields in fixed
        /// positions, most of them empty.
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
			if (komanda == 3) {
				sb.Append(crid1); 
			}
			sb.Append((char)28);
			// The amount is written unscaled, so 12345 goes out as "12345"; GenOdgovor divides the
			// returned amount by 100 for the slip.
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
			// The LRC covers only the payload through ETX; the two leading bytes are added
			// afterwards.
			byte lrc = Ingenico.IzracunajLRC(buff);
			using (var ms = new System.IO.MemoryStream())
			{
				ms.WriteByte(2);// STX
				ms.WriteByte(2);// DLE
				ms.Write(buff, 0, buff.Length);
				ms.WriteByte(lrc);
				buff = ms.ToArray();
			}
			return buff;
        }
        /// <summary>
        /// A reply shorter than two characters throws here. In the "10" branch, too few fields
        /// throw before the try, e.g. fewer than 21 fields fails at fl[20].
        /// </summary>
        public Odgovor GenOdgovor(string response, string title1,string title2, string title3, string title4)
        {
			Odgovor o=new Odgovor();
			switch (response.Substring(0, 2))
			{
				case "10":
					string[] fl = response.Split((char)28);
					o.ErrNumber = fl[0].Substring(12, 2);
					// Only "01" and "02" set Status to 1 and keep the code; any other code gets a
					// leading "9", so "05" becomes "905".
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
					o.Amount =int.Parse(fl[1]) ;
					o.Crn = fl[0].Substring(14, 6);
					foreach (string fl1 in fl)
					{
						o.Payment += fl1 + '\r';
					}
                    // Building the slip is best effort: an exception here, such as fl[6] being
                    // shorter than four characters, is dropped. Receipt then keeps the value new
                    // Odgovor gave it, while Status, Amount and the other fields stay filled.
                    try
                    {
						var map = JsonSlip.ParseTlv(fl[23]);

						// Tags missing from the TLV map become empty strings. CID "40" with
						// cryptogram C gives "TC(40)C", and an unlisted CID gives "(xx)C" with no
						// type name.
						string cryptogramHex = map.TryGetValue("9F26", out var cryptogram) ? cryptogram : "";
						var cid = map.TryGetValue("9F27", out var cidTagValue) ? cidTagValue : "";
						string cidType = "";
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
                        switch(fl[0].Substring(10, 2))
                        {
							case "01":ttype = "PRODAJA";break;
							case "05": ttype = "POVRAĆAJ"; break;
							case "10": ttype = "STORNO"; break;
							case "11": ttype = "STORNO"; break;
						}

                        o.Receipt = JsonSlip.GenerateSlip(title1,title2,title3,title4,
							fl[11],fl[12],o.Amount/100m,
							ttype,
							map.TryGetValue("84", out var aid) ? aid : "",
							fl[13], "************" + fl[6].Substring(fl[6].Length - 4), fl[0].Substring(20, 4),
							o.Crn,
							fl[34],fl[28],fl[10],fl[29],
							map.TryGetValue("9F12", out var appName) ? JsonSlip.HexToAscii(appName) : "",
                            cidType+"("+cid+")"+cryptogramHex,
							map.TryGetValue("95", out var tvr) ? tvr : "",
							map.TryGetValue("9F34", out var cvm) ? cvm : "",
							fl[7],
							fl[24] == "1" ? "Potpis nije neophodan" : "",
							fl[20]
						);
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
				// For "20" and "25" the code itself becomes ErrNumber, and everything from index 8
				// on is the message, FS separators included.
				case "20":
				case "25"://incomm
					o.ErrNumber = response.Substring(0, 2);
					o.Message = response.Substring(8, response.Length - 8);
					break;
				case "22":
				case "23":
				case "24":
				case "26":
					o.ErrNumber = "99";
					o.Message = response.Substring(8, response.Length - 8);
					break;
				default:
					o.ErrNumber = "99";
					o.Message = response;
					break;
			}
			return o;
        }
        /// <summary>
        /// The cancel payload is "23000000" plus ETX, framed like GenZahtev's request.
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
			using (var ms = new System.IO.MemoryStream())
			{
				ms.WriteByte(2);// STX
				ms.WriteByte(2);// DLE
				ms.Write(buff, 0, buff.Length);
				ms.WriteByte(lrc);
				buff = ms.ToArray();
			}
			return buff;
        }        
        /// <summary>
        /// Returns false only for replies starting with "20" or "25"; a reply shorter than two
        /// characters throws.
        /// </summary>
        public bool WhileUslov(string response)
        {
			return response.Substring(0, 2) != "20"&& response.Substring(0, 2) != "25";
        }
    }
}
