// Stand-in for VfpLibrary.Extensions.Strings: the FoxPro-style string functions the callers use
// (FILETOSTR, CHRTRAN), written from the callers.
using System;
using System.IO;
using System.Text;

namespace VfpLibrary.Extensions.Strings;

public static class StringExtensions
{
    static StringExtensions() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    // The file's text, read in the encoding named: "UTF8" (default), a code page number such as
    // "1250", or an encoding name such as "windows-1250".
    public static string FileToStr(this string path, string encoding = "UTF8")
    {
        var enc = string.IsNullOrEmpty(encoding) || encoding.Replace("-", "").Equals("UTF8", StringComparison.OrdinalIgnoreCase)
            ? Encoding.UTF8
            : int.TryParse(encoding, out int codePage) ? Encoding.GetEncoding(codePage) : Encoding.GetEncoding(encoding);
        return File.ReadAllText(path, enc);
    }

    // Each character of `from` found in s becomes the character at the same place in `to`;
    // one with no counterpart in `to` is dropped.
    public static string ChrTran(this string s, string from, string to)
    {
        if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(from)) return s;
        to ??= "";
        var sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            int i = from.IndexOf(c);
            if (i < 0) sb.Append(c);
            else if (i < to.Length) sb.Append(to[i]);
        }
        return sb.ToString();
    }
}
