// Stand-in for GemBox.Document's RTF format, written from the callers. Loading hands the RTF to
// RtfPipe, which turns it into HTML, and reads that with the HTML reader. Saving writes every
// section as RTF: page setup, headers and footers, paragraphs with their style (headings with
// their outline level), alignment and list bullet, runs with their set formatting, hyperlinks,
// fields, page breaks, pictures and tables (a table inside a cell is written as its paragraphs).
using System.Text;
using GemBox.Document.Tables;
using static System.FormattableString;

namespace GemBox.Document;

internal static class RtfFormat
{
    // RtfPipe reads the ANSI code pages (\ansicpg), which .NET provides only through this provider.
    static RtfFormat() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    internal static DocumentModel Load(Stream stream, LoadOptions options)
    {
        using var reader = new StreamReader(stream);
        return HtmlFormat.FromHtml(RtfPipe.Rtf.ToHtml(reader.ReadToEnd()));
    }

    /// <summary>
    /// Only the stub's own model is written here. A table inside a cell comes out as its
    /// paragraphs, and the output differs from GemBox.Document in the ways noted below.
    /// </summary>
    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        stream.Write(Encoding.ASCII.GetBytes(new Writer().Write(document)));

    sealed class Writer
    {
        readonly List<string> fonts = ["Calibri"];
        readonly List<Color> colors = [];
        readonly List<ParagraphStyle> styles = [];
        readonly StringBuilder rtf = new();

        internal string Write(DocumentModel document)
        {
            for (int i = 0; i < document.Sections.Count; i++)
            {
                var section = document.Sections[i];
                var page = section.PageSetup;
                var margins = page.PageMargins;
                if (i > 0) rtf.Append("\\sect");
                rtf.Append(Invariant($"\\sectd\\pgwsxn{Twips(page.PageWidth)}\\pghsxn{Twips(page.PageHeight)}\\marglsxn{Twips(margins.Left)}"))
                    .Append(Invariant($"\\margrsxn{Twips(margins.Right)}\\margtsxn{Twips(margins.Top)}\\margbsxn{Twips(margins.Bottom)}"));
                if (page.Orientation == Orientation.Landscape) rtf.Append("\\lndscpsxn");
                if (page.TextColumns.Count > 1) rtf.Append($"\\cols{page.TextColumns.Count}");
                rtf.Append('\n');
                double width = page.PageWidth - margins.Left - margins.Right;
                foreach (var headerFooter in section.HeadersFooters)
                {
                    // Every header or footer type other than HeaderDefault is written as a plain
                    // \footer in this stub, so first-page and even-page headers become default
                    // footers. GemBox.Document writes each type with its own control word.
                    rtf.Append(headerFooter.HeaderFooterType == HeaderFooterType.HeaderDefault ? "{\\header\n" : "{\\footer\n");
                    WriteBlocks(headerFooter.Blocks, width);
                    rtf.Append("}\n");
                }
                WriteBlocks(section.Blocks, width);
            }
            // The style sheet comes first: its formatting may add fonts and colours.
            var sheet = new StringBuilder("{\\stylesheet");
            for (int i = 0; i < styles.Count; i++)
                sheet.Append($"{{\\s{i + 1}{OutlineLevel(styles[i])}{Char(styles[i].CharacterFormat)} {Escape(styles[i].Name)};}}");
            var head = new StringBuilder("{\\rtf1\\ansi\\ansicpg1252\\deff0\n{\\fonttbl");
            for (int i = 0; i < fonts.Count; i++) head.Append($"{{\\f{i} {Escape(fonts[i])};}}");
            head.Append("}\n{\\colortbl;");
            foreach (var c in colors) head.Append($"\\red{c.R}\\green{c.G}\\blue{c.B};");
            return head.Append("}\n").Append(sheet).Append("}\n").Append(rtf).Append("}\n").ToString();
        }

        void WriteBlocks(IEnumerable<Block> blocks, double width)
        {
            foreach (var block in blocks)
            {
                if (block is Paragraph paragraph) WriteParagraph(paragraph, "", "\\par\n");
                else if (block is Table table) WriteTable(table, width);
                else WriteBlocks(block.Descendants().OfType<Paragraph>(), width);
            }
        }

        void WriteTable(Table table, double width)
        {
            foreach (var row in table.Rows.Where(r => r.Cells.Count > 0))
            {
                rtf.Append("\\trowd\\trgaph108");
                double spans = row.Cells.Sum(c => c.ColumnSpan), right = 0;
                foreach (var cell in row.Cells)
                {
                    if (!cell.CellFormat.BackgroundColor.IsEmpty) rtf.Append($"\\clcbpat{ColorIndex(cell.CellFormat.BackgroundColor)}");
                    // Cell widths here split the text width by column span alone, ignoring any set
                    // widths, and RowSpan is never written. GemBox.Document keeps column widths
                    // and vertical merges.
                    right += width * cell.ColumnSpan / spans;
                    rtf.Append($"\\cellx{Twips(right)}");
                }
                rtf.Append('\n');
                foreach (var cell in row.Cells)
                {
                    var paragraphs = cell.Blocks.SelectMany(b => b is Paragraph p ? [p] : b.Descendants().OfType<Paragraph>()).ToList();
                    if (paragraphs.Count == 0) rtf.Append("\\pard\\intbl\\cell\n");
                    for (int i = 0; i < paragraphs.Count; i++)
                        WriteParagraph(paragraphs[i], "\\intbl", i == paragraphs.Count - 1 ? "\\cell\n" : "\\par\n");
                }
                rtf.Append("\\row\n");
            }
        }

        void WriteParagraph(Paragraph paragraph, string inTable, string end)
        {
            var format = paragraph.ParagraphFormat;
            rtf.Append("\\pard\\plain").Append(inTable);
            // Only the style's character format and outline level are written. This stub drops
            // spacing, indentation and keep options, whether they come from the style or the
            // paragraph; GemBox.Document writes them.
            if (format.Style is { } style)
                rtf.Append($"\\s{StyleIndex(style)}{OutlineLevel(style)}{Char(style.CharacterFormat)}");
            rtf.Append(format.Alignment switch
            {
                HorizontalAlignment.Center => "\\qc",
                HorizontalAlignment.Right => "\\qr",
                HorizontalAlignment.Justify => "\\qj",
                _ => ""
            });
            bool listItem = paragraph.ListFormat.Style != null;
            // No list table is written. Every list item gets a literal bullet and 720 twips of
            // indent per level, whatever its list style, so numbered lists come out bulleted;
            // GemBox.Document writes the numbering.
            if (listItem) rtf.Append($"\\fi-360\\li{720 * (paragraph.ListFormat.ListLevelNumber + 1)}");
            rtf.Append(' ');
            if (listItem) rtf.Append("{\\pntext\\bullet\\tab}");
            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case Run run:
                        string props = Char(run.CharacterFormat);
                        rtf.Append('{').Append(props.Length > 0 ? props + " " : "").Append(Escape(run.Text)).Append('}');
                        break;
                    case Hyperlink link:
                        rtf.Append($"{{\\field{{\\*\\fldinst HYPERLINK \"{Escape(link.Address)}\"}}{{\\fldrslt{{\\ul {Escape(link.DisplayText)}}}}}}}");
                        break;
                    case Field field:
                        rtf.Append($"{{\\field{{\\*\\fldinst {field.FieldType.ToString().ToUpperInvariant()}}}{{\\fldrslt {Escape(field.Result)}}}}}");
                        break;
                    // Every special character is written as a page break here, including line and
                    // column breaks, which GemBox.Document writes as such.
                    case SpecialCharacter: rtf.Append("\\page "); break;
                    case Picture picture:
                        rtf.Append($"{{\\pict\\{(picture.Format == "png" ? "pngblip" : "jpegblip")}\\picwgoal{Twips(picture.Layout.Size.Width)}")
                            .Append($"\\pichgoal{Twips(picture.Layout.Size.Height)} {Convert.ToHexString(picture.Data)}}}");
                        break;
                }
            }
            rtf.Append(end);
        }

        int StyleIndex(ParagraphStyle style)
        {
            if (!styles.Contains(style)) styles.Add(style);
            return styles.IndexOf(style) + 1;
        }

        static string OutlineLevel(Style style) =>
            HtmlFormat.HeadingLevel(style) is > 0 and var level ? $"\\outlinelevel{level - 1}" : "";

        // The values set on a character format as RTF control words.
        string Char(CharacterFormat f)
        {
            var s = new StringBuilder();
            if (f.V.IsSet(nameof(f.FontName)))
            {
                if (!fonts.Contains(f.FontName)) fonts.Add(f.FontName);
                s.Append($"\\f{fonts.IndexOf(f.FontName)}");
            }
            if (f.V.IsSet(nameof(f.Size))) s.Append($"\\fs{(int)Math.Round(f.Size * 2)}");
            if (f.V.IsSet(nameof(f.Bold))) s.Append(f.Bold ? "\\b" : "\\b0");
            if (f.V.IsSet(nameof(f.Italic))) s.Append(f.Italic ? "\\i" : "\\i0");
            if (f.V.IsSet(nameof(f.UnderlineStyle)))
                s.Append(f.UnderlineStyle switch { UnderlineType.None => "\\ulnone", UnderlineType.Double => "\\uldb", _ => "\\ul" });
            if (f.V.IsSet(nameof(f.Strikethrough))) s.Append(f.Strikethrough ? "\\strike" : "\\strike0");
            if (!f.FontColor.IsEmpty) s.Append($"\\cf{ColorIndex(f.FontColor)}");
            if (!f.HighlightColor.IsEmpty) s.Append($"\\highlight{ColorIndex(f.HighlightColor)}");
            return s.ToString();
        }

        // Colour table index; 0 is the automatic colour.
        int ColorIndex(Color color)
        {
            if (!colors.Contains(color)) colors.Add(color);
            return colors.IndexOf(color) + 1;
        }

        static int Twips(double points) => (int)Math.Round(points * 20);

        static string Escape(string text)
        {
            var s = new StringBuilder();
            foreach (char c in text ?? "")
            {
                s.Append(c switch
                {
                    '\\' or '{' or '}' => "\\" + c,
                    '\n' => "\\line ",
                    '\t' => "\\tab ",
                    '\r' => "",
                    > '\x7f' => $"\\u{(short)c}?",
                    _ => c.ToString()
                });
            }
            return s.ToString();
        }
    }
}
