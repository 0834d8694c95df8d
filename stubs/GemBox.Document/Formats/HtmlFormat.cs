// Stand-in for GemBox.Document's HTML format, written from the callers. Loading parses the HTML
// with HtmlAgilityPack into one section: h1-h6 become "Heading N" paragraphs, list items list
// paragraphs, tables tables (th cells bold), pre/code text a monospace font, br a "\n" in the run;
// b/i/u/s tags, the rules of <style> elements (element, .class and comma lists of them) and
// inline CSS give the run formatting. Saving writes the body blocks of every
// section: paragraphs (headings as h1-h6, list items as li), runs with their set formatting as
// inline CSS, hyperlinks, pictures as data URIs and tables.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GemBox.Document.Tables;
using HtmlAgilityPack;

namespace GemBox.Document;

internal static class HtmlFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options)
    {
        using var reader = new StreamReader(stream, ((HtmlLoadOptions)options).Encoding);
        return FromHtml(reader.ReadToEnd());
    }

    // A one-section document built from HTML text (also used by the RTF reader).
    internal static DocumentModel FromHtml(string html)
    {
        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        var document = new DocumentModel();
        var section = new Section(document);
        document.Sections.Add(section);
        var reader = new Reader(document);
        foreach (var style in htmlDocument.DocumentNode.Descendants("style"))
            foreach (Match rule in Regex.Matches(Regex.Replace(style.InnerText, @"/\*.*?\*/", "", RegexOptions.Singleline), @"([^{}]+)\{([^{}]*)\}"))
                reader.Rules.Add((rule.Groups[1].Value.Split(',').Select(x => x.Trim().ToLowerInvariant()).ToHashSet(), rule.Groups[2].Value));
        reader.Walk(htmlDocument.DocumentNode, new CharacterFormat(), new Context(section.Blocks, null, -1, null, false));
        reader.Close();
        return document;
    }

    // Where new paragraphs go and what they take: style, list level (-1: none), alignment, pre.
    record struct Context(BlockCollection Blocks, ParagraphStyle Style, int ListLevel, HorizontalAlignment? Align, bool Pre);

    sealed class Reader(DocumentModel document)
    {
        static readonly HashSet<string> BlockNames = ["html", "body", "div", "p", "li", "pre", "blockquote", "section", "article",
            "header", "footer", "main", "nav", "dt", "dd", "address", "figure", "hr", "ul", "ol", "h1", "h2", "h3", "h4", "h5", "h6"];
        Paragraph open;
        // Style element rules in document order: selectors and their declarations.
        internal readonly List<(HashSet<string> Selectors, string Declarations)> Rules = [];

        internal void Walk(HtmlNode node, CharacterFormat format, Context context)
        {
            if (node is HtmlTextNode textNode)
            {
                AddText(WebUtility.HtmlDecode(textNode.Text), format, context);
                return;
            }
            string name = node.Name;
            if (name is "head" or "style" or "script" or "title" or "#comment") return;
            var selectors = node.GetAttributeValue("class", "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(c => "." + c).Append(name);
            string rules = string.Concat(Rules.Where(r => selectors.Any(r.Selectors.Contains)).Select(r => r.Declarations + ";"));
            format = Css(format, rules + node.GetAttributeValue("style", ""), ref context);
            // No case handles img, and an img element has no children to walk, so images in the
            // HTML are dropped in this stub, while GemBox.Document's HTML loader imports them as
            // pictures.
            switch (name)
            {
                case "br":
                    AddRun("\n", format, context);
                    return;
                case "b" or "strong": format.Bold = true; break;
                case "i" or "em": format.Italic = true; break;
                case "u" or "ins": format.UnderlineStyle = UnderlineType.Single; break;
                case "s" or "strike" or "del": format.Strikethrough = true; break;
                case "code" or "kbd" or "samp" or "tt": format.FontName = "Courier New"; break;
                case "pre": format.FontName = "Courier New"; context.Pre = true; break;
                case "ul" or "ol": context.ListLevel++; break;
                case "a":
                    Open(context).Inlines.Add(new Hyperlink(document, Regex.Replace(WebUtility.HtmlDecode(node.InnerText), @"\s+", " ").Trim(),
                        WebUtility.HtmlDecode(node.GetAttributeValue("href", ""))));
                    return;
                case "table":
                    Close();
                    ReadTable(node, format, context);
                    return;
                case ['h', >= '1' and <= '6']:
                    context.Style = (ParagraphStyle)document.Styles.GetOrAdd(StyleTemplateType.Heading1 + (name[1] - '1'));
                    break;
            }
            bool block = BlockNames.Contains(name);
            if (block) Close();
            foreach (var child in node.ChildNodes) Walk(child, format, context);
            if (block) Close();
        }

        void ReadTable(HtmlNode node, CharacterFormat format, Context context)
        {
            var table = new Table(document);
            var rows = node.ChildNodes.SelectMany(n => n.Name is "thead" or "tbody" or "tfoot" ? n.ChildNodes : (IEnumerable<HtmlNode>)[n]).Where(n => n.Name == "tr");
            foreach (var tr in rows)
            {
                var row = new TableRow(document);
                table.Rows.Add(row);
                foreach (var td in tr.ChildNodes.Where(n => n.Name is "td" or "th"))
                {
                    var cell = new TableCell(document)
                    {
                        ColumnSpan = Math.Max(1, td.GetAttributeValue("colspan", 1)),
                        RowSpan = Math.Max(1, td.GetAttributeValue("rowspan", 1))
                    };
                    row.Cells.Add(cell);
                    var cellFormat = format.Clone();
                    if (td.Name == "th") cellFormat.Bold = true;
                    var cellContext = new Context(cell.Blocks, null, -1, null, false);
                    foreach (var child in td.ChildNodes) Walk(child, cellFormat, cellContext);
                    Close();
                    if (cell.Blocks.Count == 0) cell.Blocks.Add(new Paragraph(document));
                }
            }
            if (table.Rows.Count > 0) context.Blocks.Add(table);
        }

        void AddText(string text, CharacterFormat format, Context context)
        {
            if (context.Pre)
            {
                text = text.Replace("\r\n", "\n");
                if (open == null && text.StartsWith('\n')) text = text[1..];
            }
            else
            {
                text = Regex.Replace(text, @"\s+", " ");
                var last = open?.Inlines.LastOrDefault();
                if (last == null || last is Run run && (run.Text.EndsWith(' ') || run.Text.EndsWith('\n'))) text = text.TrimStart();
            }
            if (text.Length > 0) AddRun(text, format, context);
        }

        void AddRun(string text, CharacterFormat format, Context context) =>
            Open(context).Inlines.Add(new Run(document, text) { CharacterFormat = format.Clone() });

        Paragraph Open(Context context)
        {
            if (open != null) return open;
            open = new Paragraph(document);
            if (context.Style != null) open.ParagraphFormat.Style = context.Style;
            if (context.Align is { } align) open.ParagraphFormat.Alignment = align;
            if (context.ListLevel >= 0)
            {
                open.ListFormat.Style = new ListStyle(ListTemplateType.BulletDefault);
                open.ListFormat.ListLevelNumber = context.ListLevel;
            }
            context.Blocks.Add(open);
            return open;
        }

        // Ends the open paragraph; a last line break and trailing spaces are dropped, as browsers do.
        internal void Close()
        {
            if (open?.Inlines.LastOrDefault() is Run last)
            {
                last.Text = last.Text.EndsWith('\n') ? last.Text[..^1] : last.Text.TrimEnd(' ');
                if (last.Text.Length == 0 && open.Inlines.Count > 1) open.Inlines.Remove(last);
            }
            open = null;
        }

        // Formatting from a style attribute: character properties into a copy of the format,
        // text-align into the context.
        static CharacterFormat Css(CharacterFormat format, string style, ref Context context)
        {
            format = format.Clone();
            foreach (var declaration in WebUtility.HtmlDecode(style).Split(';'))
            {
                var parts = declaration.Split(':', 2);
                if (parts.Length < 2) continue;
                string value = parts[1].Trim().ToLowerInvariant();
                switch (parts[0].Trim().ToLowerInvariant())
                {
                    case "font-weight": format.Bold = value is "bold" or "bolder" || int.TryParse(value, out int w) && w >= 600; break;
                    case "font-style": format.Italic = value is "italic" or "oblique"; break;
                    case "text-decoration" or "text-decoration-line":
                        format.UnderlineStyle = value.Contains("underline") ? UnderlineType.Single : UnderlineType.None;
                        format.Strikethrough = value.Contains("line-through");
                        break;
                    case "font-family": format.FontName = parts[1].Split(',')[0].Trim().Trim('"', '\''); break;
                    case "font-size" when value.EndsWith("pt") || value.EndsWith("px"):
                        if (double.TryParse(value[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out double size))
                            format.Size = value.EndsWith("px") ? size * 0.75 : size;
                        break;
                    case "color" when ParseColor(value) is { } color: format.FontColor = color; break;
                    case "background-color" when ParseColor(value) is { } color: format.HighlightColor = color; break;
                    case "text-align":
                        context.Align = value switch
                        {
                            "center" => HorizontalAlignment.Center,
                            "right" => HorizontalAlignment.Right,
                            "justify" => HorizontalAlignment.Justify,
                            _ => HorizontalAlignment.Left
                        };
                        break;
                }
            }
            return format;
        }

        static Color? ParseColor(string value) =>
            Regex.IsMatch(value, "^#[0-9a-f]{6}$") ? new Color(Convert.ToByte(value[1..3], 16), Convert.ToByte(value[3..5], 16), Convert.ToByte(value[5..7], 16)) : null;
    }

    /// <summary>
    /// The save options are never read in this stub, so every picture is always inlined as a data
    /// URI, whereas GemBox.Document's HtmlSaveOptions can write images as separate files instead of
    /// embedding them.
    /// </summary>
    internal static void Save(DocumentModel document, Stream stream, SaveOptions options)
    {
        var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"></head>\n<body>\n");
        foreach (var section in document.Sections) WriteBlocks(html, section.Blocks);
        html.Append("</body>\n</html>\n");
        stream.Write(new UTF8Encoding(false).GetBytes(html.ToString()));
    }

    static void WriteBlocks(StringBuilder html, IEnumerable<Block> blocks)
    {
        int listDepth = 0;
        foreach (var block in blocks)
        {
            int level = block is Paragraph { ListFormat.Style: not null } item ? item.ListFormat.ListLevelNumber + 1 : 0;
            for (; listDepth < level; listDepth++) html.Append("<ul>\n");
            for (; listDepth > level; listDepth--) html.Append("</ul>\n");
            if (block is Paragraph paragraph) WriteParagraph(html, paragraph, level > 0);
            else if (block is Table table) WriteTable(html, table);
            else WriteBlocks(html, block.Descendants().OfType<Paragraph>());
        }
        for (; listDepth > 0; listDepth--) html.Append("</ul>\n");
    }

    static void WriteParagraph(StringBuilder html, Paragraph paragraph, bool listItem)
    {
        var format = paragraph.ParagraphFormat;
        int heading = HeadingLevel(format.Style);
        string tag = listItem ? "li" : heading is >= 1 and <= 6 ? $"h{heading}" : "p";
        string css = Css(format.Style?.CharacterFormat ?? new CharacterFormat());
        if (format.Alignment != HorizontalAlignment.Left)
            css += (css.Length > 0 ? ";" : "") + "text-align:" + (format.Alignment == HorizontalAlignment.Justify ? "justify" : format.Alignment.ToString().ToLowerInvariant());
        html.Append('<').Append(tag).Append(css.Length > 0 ? $" style=\"{css}\">" : ">");
        foreach (var inline in paragraph.Inlines)
        {
            switch (inline)
            {
                case Run run:
                    string text = Encode(run.Text), runCss = Css(run.CharacterFormat);
                    html.Append(runCss.Length > 0 ? $"<span style=\"{runCss}\">{text}</span>" : text);
                    break;
                case Hyperlink link: html.Append($"<a href=\"{WebUtility.HtmlEncode(link.Address)}\">{Encode(link.DisplayText)}</a>"); break;
                case Field field: html.Append(Encode(field.Result)); break;
                // Every special character becomes a page-break br in this stub, whatever its kind,
                // whereas GemBox.Document tells line breaks, tabs and page breaks apart.
                case SpecialCharacter: html.Append("<br style=\"page-break-before:always\">"); break;
                case Picture picture:
                    html.Append($"<img src=\"data:image/{picture.Format};base64,{Convert.ToBase64String(picture.Data)}\" ")
                        .Append(FormattableString.Invariant($"style=\"width:{picture.Layout.Size.Width}pt;height:{picture.Layout.Size.Height}pt\">"));
                    break;
            }
        }
        html.Append("</").Append(tag).Append(">\n");
    }

    static void WriteTable(StringBuilder html, Table table)
    {
        html.Append("<table border=\"1\" style=\"border-collapse:collapse\">\n");
        foreach (var row in table.Rows)
        {
            html.Append("<tr>\n");
            foreach (var cell in row.Cells)
            {
                html.Append("<td");
                if (cell.ColumnSpan > 1) html.Append($" colspan=\"{cell.ColumnSpan}\"");
                if (cell.RowSpan > 1) html.Append($" rowspan=\"{cell.RowSpan}\"");
                if (!cell.CellFormat.BackgroundColor.IsEmpty) html.Append($" style=\"background-color:{Hex(cell.CellFormat.BackgroundColor)}\"");
                html.Append(">\n");
                WriteBlocks(html, cell.Blocks);
                html.Append("</td>\n");
            }
            html.Append("</tr>\n");
        }
        html.Append("</table>\n");
    }

    // "Heading N" gives N, any other style 0.
    internal static int HeadingLevel(Style style) =>
        style?.Name is { } name && name.StartsWith("Heading ", StringComparison.OrdinalIgnoreCase) && int.TryParse(name[8..], out int level) ? level : 0;

    // The values set on a character format as inline CSS.
    static string Css(CharacterFormat f)
    {
        var css = new List<string>();
        if (f.V.IsSet(nameof(f.FontName))) css.Add($"font-family:'{f.FontName}'");
        if (f.V.IsSet(nameof(f.Size))) css.Add(FormattableString.Invariant($"font-size:{f.Size}pt"));
        if (f.V.IsSet(nameof(f.Bold))) css.Add(f.Bold ? "font-weight:bold" : "font-weight:normal");
        if (f.V.IsSet(nameof(f.Italic))) css.Add(f.Italic ? "font-style:italic" : "font-style:normal");
        if (f.V.IsSet(nameof(f.UnderlineStyle)) || f.V.IsSet(nameof(f.Strikethrough)))
            css.Add("text-decoration:" + ((f.UnderlineStyle != UnderlineType.None ? "underline " : "") + (f.Strikethrough ? "line-through" : "")).Trim() switch { "" => "none", var d => d });
        if (!f.FontColor.IsEmpty) css.Add("color:" + Hex(f.FontColor));
        if (!f.HighlightColor.IsEmpty) css.Add("background-color:" + Hex(f.HighlightColor));
        return string.Join(";", css);
    }

    static string Hex(Color c) => $"#{c.R:x2}{c.G:x2}{c.B:x2}";

    static string Encode(string text) => WebUtility.HtmlEncode(text).Replace("\n", "<br>");
}
