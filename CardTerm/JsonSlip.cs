/*
 * Static helpers for card payment slips. GenerateSlip fills a print-layout JSON template twice, as
 * merchant and customer copies, and returns both in one JSON array. ParseTlv splits a hex string
 * of tag-length-value records into a tag-to-value map, and HexToAscii turns a hex string into
 * text. The three methods share no state and do not call each other; only GenerateSlip uses the
 * template constant.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace CardTerm;

public static class JsonSlip
{
    /// <summary>
    /// Each {NAME} placeholder is replaced with plain text; a quote or backslash in a value is
    /// escaped for JSON.
    /// </summary>
    private const string SingleCopyTemplate = @"
{
  ""printables"": [
    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""medium""}},
    {""newline"":{}},
    {""newline"":{}},

    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{TITLE1}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{TITLE2}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{TITLE3}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{TITLE4}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""medium""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""TERMINAL ID""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""{TID}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""AKCEPTANT""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""{MID}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""xlarge""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""{CARDTYPE}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""medium""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""AID {AID}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""APN {APN}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""TVR {TVR}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""CVMR {CVMR}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""{CARDNUMBER}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""VAŽI DO {EXP}""}},
    {""newline"":{}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""xlarge""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""{TRANSACTION}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""medium""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""BR.prometa {BATCH}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""BR.potvrde {INV}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""DATUM {DATE}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""VREME {TIME}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""RRN {RRN}""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""({STAN})BR.ODOBRENJA {AUTH}""}},
    {""newline"":{}},

    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""RESP {RC}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""xlarge""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""IZNOS""}},
    {""text"":{""left"":0,""right"":0,""align"":""RIGHT"",""text"":""{AMOUNT}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""xlarge""}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{STATUS}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""medium""}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{SIGNATURE}""}},
    {""newline"":{}},
    {""text"":{""left"":0,""right"":0,""align"":""CENTER"",""text"":""{COPY_LABEL}""}},
    {""newline"":{}},

    {""metrics"":{""bold"":false,""font"":"""",""italic"":false,""size"":""small""}},
    {""text"":{""left"":0,""right"":0,""align"":""LEFT"",""text"":""{CRYPTO}""}},
    {""newline"":{}},

    {""feedln"":{""feed"":75}}
  ]
}";


    /// <summary>
    /// Values go into the template's JSON strings as plain text. Date, time, amount and copy label
    /// are inserted without escaping, because they come from fixed formats and literals with no
    /// quotes or backslashes. Each copy is one JSON object, so the result is an array of two
    /// objects, merchant copy first.
    /// </summary>
    public static string GenerateSlip(
        string title1,
        string title2,
        string title3,
        string title4,
        string tid,
        string mid,
        decimal amount,
        string transaction,
        string aid,
        string cardType,
        string cardNumber,
        string batch,
        string inv,
        string rrn,
        string rc,
        string auth,
        string stan,
        string apn,
        string crypto,
        string tvr,
        string cvmr,
        string exp,
        string signature = "Potpis nije neophodan!",
        string status = "APPROVED",
        DateTime? dateTime = null)
    {
        // Date as dd.MM.yyyy and time on a 24-hour clock, both from dateTime or, when it is null,
        // from the local clock.
        string date = (dateTime ?? DateTime.Now).ToString("dd.MM.yyyy");
        string time = (dateTime ?? DateTime.Now).ToString("HH:mm:ss");
        // Formatted with the current culture, so 1234.5 gives "1234.50 RSD" where the decimal
        // separator is a point and "1234,50 RSD" where it is a comma; the 0.00 format adds no
        // thousands separator.
        string amountStr = $"{amount:0.00} RSD";

        string merchant = Build("MERCHANT COPY");
        string customer = Build("CUSTOMER COPY");

        // The local functions below are declared after the return but are in scope for the whole
        // method, and they capture date, time and amountStr.
        return $"[\n{merchant},\n{customer}\n]";

        // Backslashes are doubled before quotes are escaped; in the reverse order, the backslash
        // added for each quote would be doubled again. Example: a"b\ becomes a\"b\\. A null value
        // becomes an empty string.
        string Json(string value) => value?.Replace("\\", "\\\\").Replace("\"", "\\\"") ?? "";

        // Each Replace fills every occurrence of its placeholder; only COPY_LABEL differs between
        // the two copies.
        string Build(string copyLabel) =>
            SingleCopyTemplate
                .Replace("{TITLE1}", Json(title1))
                .Replace("{TITLE2}", Json(title2))
                .Replace("{TITLE3}", Json(title3))
                .Replace("{TITLE4}", Json(title4))
                .Replace("{DATE}", date)
                .Replace("{TIME}", time)
                .Replace("{TID}", Json(tid))
                .Replace("{MID}", Json(mid))
                .Replace("{TRANSACTION}", Json(transaction))
                .Replace("{AID}", Json(aid))
                .Replace("{CARDTYPE}", Json(cardType))
                .Replace("{CARDNUMBER}", Json(cardNumber))
                .Replace("{BATCH}", Json(batch))
                .Replace("{INV}", Json(inv))
                .Replace("{RRN}", Json(rrn))
                .Replace("{RC}", Json(rc))
                .Replace("{AUTH}", Json(auth))
                .Replace("{STAN}", Json(stan))
                .Replace("{AMOUNT}", amountStr)
                .Replace("{SIGNATURE}", Json(signature))
                .Replace("{STATUS}", Json(status))
                .Replace("{APN}", Json(apn))
                .Replace("{CRYPTO}", Json(crypto))
                .Replace("{TVR}", Json(tvr))
                .Replace("{CVMR}", Json(cvmr))
                .Replace("{EXP}", Json(exp))
                .Replace("{COPY_LABEL}", copyLabel);
    }

    /// <summary>
    /// Reads records one after another until the string ends, so an empty string gives an empty
    /// map. Tags take two or four hex characters, and lengths use either the one-byte form or the
    /// form marked with 0x80. A repeated tag keeps its last value. Truncated input throws
    /// ArgumentOutOfRangeException from Substring, and non-hex characters throw FormatException.
    /// </summary>
    public static Dictionary<string, string> ParseTlv(string hex)
    {
        Dictionary<string, string> dict = new();
        int i = 0;

        while (i < hex.Length)
        {
            // TAG
            string tag = hex.Substring(i, 2);
            i += 2;

            // Za ekstendovani tag
            if ((Convert.ToByte(tag, 16) & 0x1F) == 0x1F)
            {
                tag += hex.Substring(i, 2);
                i += 2;
            }

            // LENGTH (single or multi-byte)
            int len = Convert.ToInt32(hex.Substring(i, 2), 16);
            i += 2;

            // With bit 0x80 set, the low seven bits count the length bytes that follow. Example:
            // "81C8" means one length byte, C8, so the value is 200 bytes or 400 hex characters;
            // "06" alone means 6 bytes.
            if ((len & 0x80) == 0x80)
            {
                int n = len & 0x7F;
                string lenHex = hex.Substring(i, n * 2);
                len = Convert.ToInt32(lenHex, 16);
                i += n * 2;
            }

            // VALUE
            string value = hex.Substring(i, len * 2);
            i += len * 2;

            // Keys keep the letter case of the input, and the dictionary compares them
            // case-sensitively, so 9f02 and 9F02 are different keys.
            dict[tag] = value;
        }

        return dict;
    }

    // Converts hex to ASCII
    public static string HexToAscii(string hex)
    {
        // Odd length is rejected up front; otherwise each pair becomes one byte, e.g. "414243"
        // gives "ABC".
        if (hex.Length % 2 != 0)
            throw new ArgumentException("Hex string must have even length");

        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);

        // Encoding.ASCII turns bytes above 0x7F into '?'.
        return Encoding.ASCII.GetString(bytes);
    }
}
