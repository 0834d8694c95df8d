// Stand-in for GemBox.Document's DOCX reader: DocumentFormat.OpenXml opens the package and the
// WordprocessingML is read back into the model (what DocxWriter writes: sections, default
// headers/footers, paragraphs, runs, PAGE/NUMPAGES fields, hyperlinks, page breaks, pictures,
// tables with spans, the TOC field as a TableOfEntries, paragraph and table styles).
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GemBox.Document.Tables;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document;

internal sealed class DocxReader
{
    readonly DocumentModel document = new();
    readonly MainDocumentPart main;
    readonly Dictionary<string, Style> styles = new();

    DocxReader(MainDocumentPart main) => this.main = main;

    internal static DocumentModel Load(Stream stream)
    {
        using var package = WordprocessingDocument.Open(stream, false);
        var reader = new DocxReader(package.MainDocumentPart);
        reader.ReadStyles();
        reader.ReadBody();
        return reader.document;
    }

    void ReadBody()
    {
        var body = main.Document.Body;
        var section = new Section(document);
        document.Sections.Add(section);
        ReadBlocks(body.ChildElements, main, section.Blocks, sectPr =>
        {
            ReadSection(section, sectPr);
            section = new Section(document);
            document.Sections.Add(section);
            return section.Blocks;
        });
        ReadSection(section, body.GetFirstChild<W.SectionProperties>());
    }

    void ReadSection(Section section, W.SectionProperties sectPr)
    {
        if (sectPr == null) return;
        var ps = section.PageSetup;
        if (sectPr.GetFirstChild<W.PageSize>() is { Width: not null, Height: not null } size)
        {
            ps.PageWidth = size.Width / 20.0;
            ps.PageHeight = size.Height / 20.0;
            ps.Orientation = ps.PageWidth > ps.PageHeight ? Orientation.Landscape : Orientation.Portrait;
        }
        if (sectPr.GetFirstChild<W.PageMargin>() is { } m)
        {
            if (m.Top != null) ps.PageMargins.Top = m.Top / 20.0;
            if (m.Bottom != null) ps.PageMargins.Bottom = m.Bottom / 20.0;
            if (m.Left != null) ps.PageMargins.Left = m.Left / 20.0;
            if (m.Right != null) ps.PageMargins.Right = m.Right / 20.0;
        }
        if (sectPr.GetFirstChild<W.Columns>()?.ColumnCount?.Value is short columns && columns > 0)
            ps.TextColumns = new TextColumnCollection(columns);
        foreach (var reference in sectPr.Elements<W.HeaderFooterReferenceType>())
        {
            // Only default headers and footers are read here. First-page and even-page ones are
            // skipped, while GemBox also reads them as HeaderFirst, HeaderEven, FooterFirst and
            // FooterEven.
            if (reference.Type != null && reference.Type.Value != W.HeaderFooterValues.Default) continue;
            var part = main.GetPartById(reference.Id);
            bool header = reference is W.HeaderReference;
            var hf = new HeaderFooter(document, header ? HeaderFooterType.HeaderDefault : HeaderFooterType.FooterDefault);
            ReadBlocks(header ? ((HeaderPart)part).Header.ChildElements : ((FooterPart)part).Footer.ChildElements, part, hf.Blocks);
            section.HeadersFooters.Add(hf);
        }
    }

    // Paragraphs and tables (content controls read in place). A paragraph holding section
    // properties ends a section: endSection gets them and gives the next section's blocks. The
    // paragraphs of a TOC field become the entries of a TableOfEntries.
    void ReadBlocks(IEnumerable<OpenXmlElement> elements, OpenXmlPart part, BlockCollection target,
        Func<W.SectionProperties, BlockCollection> endSection = null)
    {
        TableOfEntries toc = null;
        int depth = 0;
        foreach (var element in Flatten(elements))
        {
            if (element is W.Table t) target.Add(ReadTable(t, part));
            if (element is not W.Paragraph p) continue;
            if (toc == null && p.Descendants<W.FieldCode>().Any(c => c.Text.TrimStart().StartsWith("TOC", StringComparison.OrdinalIgnoreCase)))
            {
                toc = new TableOfEntries(document, FieldType.Toc);
                target.Add(toc);
                depth = 0;
            }
            var paragraph = ReadParagraph(p, part);
            var sectPr = p.ParagraphProperties?.GetFirstChild<W.SectionProperties>();
            if (toc != null)
            {
                if (paragraph.Inlines.Count > 0) toc.Entries.Add(paragraph);
                foreach (var fc in p.Descendants<W.FieldChar>())
                    depth += fc.FieldCharType?.Value == W.FieldCharValues.Begin ? 1 : fc.FieldCharType?.Value == W.FieldCharValues.End ? -1 : 0;
                if (depth <= 0) toc = null;
            }
            else if (sectPr == null || paragraph.Inlines.Count > 0) target.Add(paragraph);
            if (sectPr != null && endSection != null) target = endSection(sectPr);
        }
    }

    static IEnumerable<OpenXmlElement> Flatten(IEnumerable<OpenXmlElement> elements) =>
        elements.SelectMany(e => e is W.SdtBlock sdt ? Flatten(sdt.SdtContentBlock?.ChildElements ?? Enumerable.Empty<OpenXmlElement>()) : [e]);

    Paragraph ReadParagraph(W.Paragraph p, OpenXmlPart part)
    {
        var paragraph = new Paragraph(document);
        ReadParagraphFormat(p.ParagraphProperties, paragraph.ParagraphFormat, paragraph.ListFormat);
        ReadCharacterFormat(p.ParagraphProperties?.ParagraphMarkRunProperties, paragraph.CharacterFormatForParagraphMark);
        ReadInlines(p.ChildElements, part, paragraph, new List<FieldFrame>());
        return paragraph;
    }

    // An open complex field: its code until "separate", then the Field (PAGE, NUMPAGES) that
    // takes the result text, or null when the result is read as ordinary text.
    sealed class FieldFrame
    {
        public StringBuilder Code = new();
        public bool InResult;
        public Field Field;
    }

    void ReadInlines(IEnumerable<OpenXmlElement> elements, OpenXmlPart part, Paragraph paragraph, List<FieldFrame> fields)
    {
        foreach (var element in elements)
        {
            switch (element)
            {
                case W.ParagraphProperties:
                    break;
                case W.Run run:
                    ReadRun(run, part, paragraph, fields);
                    break;
                case W.SimpleField simple when FieldTypeOf(simple.Instruction?.Value) is FieldType type:
                    paragraph.Inlines.Add(new Field(document, type) { Result = string.Concat(simple.Descendants<W.Text>().Select(t => t.Text)) });
                    break;
                // The hyperlink keeps only the plain text and tabs of what it contains, so the
                // formatting of the runs inside it is lost here. GemBox keeps a hyperlink's
                // display content as inlines.
                case W.Hyperlink link:
                    var url = link.Id?.Value is string id
                        ? part.HyperlinkRelationships.FirstOrDefault(r => r.Id == id)?.Uri.OriginalString
                        : "#" + link.Anchor?.Value;
                    var text = string.Concat(link.Descendants().Select(d => d is W.Text t ? t.Text : d is W.TabChar ? "\t" : ""));
                    paragraph.Inlines.Add(new Hyperlink(document, text, url));
                    break;
                default:
                    ReadInlines(element.ChildElements, part, paragraph, fields);
                    break;
            }
        }
    }

    /// <summary>
    /// Only PAGE and NUMPAGES become Field elements in this stub. For any other field, the result
    /// text is read as ordinary runs and its code is dropped, whereas GemBox keeps other field
    /// types as fields too.
    /// </summary>
    static FieldType? FieldTypeOf(string code) => code?.Trim().Split(' ')[0].ToUpperInvariant() switch
    {
        "PAGE" => FieldType.Page,
        "NUMPAGES" => FieldType.NumPages,
        _ => null
    };

    void ReadRun(W.Run run, OpenXmlPart part, Paragraph paragraph, List<FieldFrame> fields)
    {
        var format = new CharacterFormat();
        ReadCharacterFormat(run.RunProperties, format);
        var text = new StringBuilder();
        void Flush()
        {
            if (text.Length > 0) paragraph.Inlines.Add(new Run(document, text.ToString()) { CharacterFormat = format.Clone() });
            text.Clear();
        }
        void Append(string s)
        {
            if (fields.Any(f => !f.InResult)) return;
            var field = fields.LastOrDefault(f => f.Field != null)?.Field;
            if (field != null) field.Result += s;
            else text.Append(s);
        }
        foreach (var child in run.ChildElements)
        {
            switch (child)
            {
                case W.Text t: Append(t.Text); break;
                case W.TabChar: Append("\t"); break;
                case W.Break b when b.Type?.Value == W.BreakValues.Page:
                    Flush();
                    paragraph.Inlines.Add(new SpecialCharacter(document, SpecialCharacterType.PageBreak));
                    break;
                // Line breaks, column breaks and carriage returns become a "\n" in the run's text
                // here. GemBox models these breaks as special characters, as it does page breaks.
                case W.Break or W.CarriageReturn: Append("\n"); break;
                case W.FieldCode code when fields.Count > 0 && !fields[^1].InResult: fields[^1].Code.Append(code.Text); break;
                case W.FieldChar fc:
                    Flush();
                    var kind = fc.FieldCharType?.Value;
                    if (kind == W.FieldCharValues.Begin) fields.Add(new FieldFrame());
                    else if (fields.Count == 0) break;
                    else if (kind == W.FieldCharValues.Separate)
                    {
                        var frame = fields[^1];
                        frame.InResult = true;
                        if (FieldTypeOf(frame.Code.ToString()) is FieldType type) frame.Field = new Field(document, type);
                    }
                    else if (kind == W.FieldCharValues.End)
                    {
                        var frame = fields[^1];
                        fields.RemoveAt(fields.Count - 1);
                        frame.Field ??= FieldTypeOf(frame.Code.ToString()) is FieldType type ? new Field(document, type) : null;
                        if (frame.Field != null) paragraph.Inlines.Add(frame.Field);
                    }
                    break;
                case W.Drawing drawing when ReadPicture(drawing, part) is Picture picture:
                    Flush();
                    paragraph.Inlines.Add(picture);
                    break;
            }
        }
        Flush();
    }

    // Only PNG and JPEG pictures are read; the size comes from the drawing's extent.
    Picture ReadPicture(W.Drawing drawing, OpenXmlPart part)
    {
        if (drawing.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value is not string id || part.GetPartById(id) is not ImagePart image)
            return null;
        using var data = new MemoryStream();
        using (var s = image.GetStream()) s.CopyTo(data);
        Picture picture;
        try { picture = new Picture(document, data.ToArray()); }
        catch (NotSupportedException) { return null; }
        if (drawing.Descendants<DW.Extent>().FirstOrDefault() is { Cx: not null, Cy: not null } extent)
            picture.Layout = new InlineLayout(new Size(extent.Cx / 12700.0, extent.Cy / 12700.0));
        return picture;
    }

    Table ReadTable(W.Table t, OpenXmlPart part)
    {
        var table = new Table(document);
        ReadTableFormat(t.GetFirstChild<W.TableProperties>(), table.TableFormat);
        // Cells continuing a row span (vMerge) add to the RowSpan of the cell above instead.
        var spanning = new Dictionary<int, TableCell>();
        foreach (var tr in t.Elements<W.TableRow>())
        {
            var row = new TableRow(document);
            table.Rows.Add(row);
            int col = tr.TableRowProperties?.GetFirstChild<W.GridBefore>()?.Val?.Value ?? 0;
            foreach (var tc in tr.Elements<W.TableCell>())
            {
                var tcPr = tc.TableCellProperties;
                int span = tcPr?.GridSpan?.Val?.Value ?? 1;
                var merge = tcPr?.VerticalMerge;
                if (merge != null && merge.Val?.Value != W.MergedCellValues.Restart && spanning.TryGetValue(col, out var above))
                {
                    above.RowSpan++;
                    col += span;
                    continue;
                }
                var cell = new TableCell(document) { ColumnSpan = span };
                ReadCellFormat(tcPr, cell.CellFormat);
                ReadBlocks(tc.ChildElements, part, cell.Blocks);
                row.Cells.Add(cell);
                if (merge != null) spanning[col] = cell;
                else spanning.Remove(col);
                col += span;
            }
        }
        return table;
    }

    void ReadStyles()
    {
        var definitions = main.StyleDefinitionsPart?.Styles;
        if (definitions == null) return;
        var basedOn = new List<(Style style, string id)>();
        foreach (var s in definitions.Elements<W.Style>())
        {
            var name = s.StyleName?.Val?.Value ?? s.StyleId?.Value;
            if (name == null || s.StyleId?.Value == null) continue;
            // Word's built-in "heading N" is the model's "Heading N".
            if (name.StartsWith("heading ", StringComparison.Ordinal)) name = "H" + name[1..];
            // Only paragraph and table styles are read here. Character styles are skipped, and a
            // run's own style reference is never looked up, so text formatted through a character
            // style loses that formatting, whereas GemBox has a CharacterStyle type.
            Style style = s.Type?.Value == W.StyleValues.Paragraph ? new ParagraphStyle(name)
                : s.Type?.Value == W.StyleValues.Table ? new TableStyle(name) : null;
            if (style == null || document.Styles.Contains(name)) continue;
            document.Styles.Add(style);
            styles[s.StyleId.Value] = style;
            if (s.BasedOn?.Val?.Value is string baseId) basedOn.Add((style, baseId));
            if (style is ParagraphStyle ps)
            {
                ReadParagraphFormat(s.StyleParagraphProperties, ps.ParagraphFormat, ps.ListFormat);
                ReadCharacterFormat(s.StyleRunProperties, ps.CharacterFormat);
            }
            else if (style is TableStyle ts)
            {
                ReadParagraphFormat(s.StyleParagraphProperties, ts.ParagraphFormat, null);
                ReadCharacterFormat(s.StyleRunProperties, ts.CharacterFormat);
                ReadTableFormat(s.StyleTableProperties, ts.TableFormat);
                foreach (var tp in s.Elements<W.TableStyleProperties>())
                {
                    var type = Enum.GetValues<TableStyleFormatType>().Cast<TableStyleFormatType?>()
                        .FirstOrDefault(t => tp.Type != null && DocxWriter.ConditionalType(t.Value) == tp.Type.Value);
                    if (type == null) continue;
                    var cf = ts.ConditionalFormats[type.Value];
                    ReadCharacterFormat(tp.RunPropertiesBaseStyle, cf.CharacterFormat);
                    ReadCellFormat(tp.TableStyleConditionalFormattingTableCellProperties, cf.CellFormat);
                }
            }
        }
        foreach (var (style, id) in basedOn)
            if (styles.TryGetValue(id, out var baseStyle) && baseStyle.GetType() == style.GetType()) style.BaseStyle = baseStyle;
    }

    static bool On(W.OnOffType e) => e.Val?.Value ?? true;
    static double Pt(string twips) => double.Parse(twips, CultureInfo.InvariantCulture) / 20;

    static Color? ParseColor(string hex) =>
        hex is { Length: 6 } && int.TryParse(hex, NumberStyles.HexNumber, null, out var v) ? new Color(v >> 16 & 255, v >> 8 & 255, v & 255) : null;

    void ReadParagraphFormat(OpenXmlElement pPr, ParagraphFormat f, ListFormat list)
    {
        if (pPr == null) return;
        if (pPr.GetFirstChild<W.ParagraphStyleId>()?.Val?.Value is string id && styles.TryGetValue(id, out var style) && style is ParagraphStyle ps)
            f.Style = ps;
        if (pPr.GetFirstChild<W.KeepNext>() is { } keepNext) f.KeepWithNext = On(keepNext);
        if (pPr.GetFirstChild<W.KeepLines>() is { } keepLines) f.KeepLinesTogether = On(keepLines);
        if (pPr.GetFirstChild<W.PageBreakBefore>() is { } pageBreak) f.PageBreakBefore = On(pageBreak);
        if (pPr.GetFirstChild<W.ContextualSpacing>() is { } contextual) f.NoSpaceBetweenParagraphsOfSameStyle = On(contextual);
        if (pPr.GetFirstChild<W.MirrorIndents>() is { } mirror) f.MirrorIndents = On(mirror);
        // Any paragraph with a numbering id other than 0 gets a default bullet list, whatever the
        // numbering part defines, so numbered lists load as bullets. GemBox reads the list's own
        // numbering definition.
        if (list != null && pPr.GetFirstChild<W.NumberingProperties>() is { } numPr && numPr.NumberingId?.Val?.Value != 0)
        {
            list.Style = new ListStyle(ListTemplateType.BulletDefault);
            list.ListLevelNumber = numPr.NumberingLevelReference?.Val?.Value ?? 0;
        }
        if (ParseColor(pPr.GetFirstChild<W.Shading>()?.Fill?.Value) is Color background) f.BackgroundColor = background;
        if (pPr.GetFirstChild<W.SpacingBetweenLines>() is { } spacing)
        {
            if (spacing.Before?.Value is string before) f.SpaceBefore = Pt(before);
            if (spacing.After?.Value is string after) f.SpaceAfter = Pt(after);
            if (spacing.Line?.Value is string line)
            {
                var rule = spacing.LineRule?.Value;
                f.LineSpacingRule = rule == W.LineSpacingRuleValues.Exact ? LineSpacingRule.Exactly
                    : rule == W.LineSpacingRuleValues.AtLeast ? LineSpacingRule.AtLeast : LineSpacingRule.Multiple;
                f.LineSpacing = f.LineSpacingRule == LineSpacingRule.Multiple ? Pt(line) / 12 : Pt(line);
            }
        }
        if (pPr.GetFirstChild<W.Indentation>() is { } ind)
        {
            if ((ind.Left ?? ind.Start)?.Value is string left) f.LeftIndentation = Pt(left);
            if ((ind.Right ?? ind.End)?.Value is string right) f.RightIndentation = Pt(right);
            if (ind.FirstLine?.Value is string firstLine) f.SpecialIndentation = Pt(firstLine);
            if (ind.Hanging?.Value is string hanging) f.SpecialIndentation = -Pt(hanging);
        }
        if (pPr.GetFirstChild<W.Justification>()?.Val?.InnerText is string jc)
            f.Alignment = jc switch
            {
                "center" => HorizontalAlignment.Center,
                "right" or "end" => HorizontalAlignment.Right,
                "both" or "distribute" => HorizontalAlignment.Justify,
                _ => HorizontalAlignment.Left
            };
        if (pPr.GetFirstChild<W.OutlineLevel>()?.Val?.Value is int level) f.OutlineLevel = level;
    }

    static void ReadCharacterFormat(OpenXmlElement rPr, CharacterFormat c)
    {
        if (rPr == null) return;
        if (rPr.GetFirstChild<W.RunFonts>() is { } fonts && (fonts.Ascii ?? fonts.HighAnsi)?.Value is string font) c.FontName = font;
        if (rPr.GetFirstChild<W.Bold>() is { } bold) c.Bold = On(bold);
        if (rPr.GetFirstChild<W.Italic>() is { } italic) c.Italic = On(italic);
        if (rPr.GetFirstChild<W.Strike>() is { } strike) c.Strikethrough = On(strike);
        if (rPr.GetFirstChild<W.Color>()?.Val?.Value is string color) c.FontColor = ParseColor(color) ?? Color.Empty;
        if (rPr.GetFirstChild<W.FontSize>()?.Val?.Value is string size) c.Size = double.Parse(size, CultureInfo.InvariantCulture) / 2;
        if (rPr.GetFirstChild<W.Highlight>()?.Val?.InnerText is string highlight)
            c.HighlightColor = ParseColor(DocxWriter.HighlightNames.FirstOrDefault(kv => kv.Value == highlight).Key) ?? Color.Empty;
        if (ParseColor(rPr.GetFirstChild<W.Shading>()?.Fill?.Value) is Color shading) c.HighlightColor = shading;
        // Every underline kind other than "none" and "double" becomes Single in this stub.
        // GemBox's UnderlineType has further kinds.
        if (rPr.GetFirstChild<W.Underline>()?.Val?.InnerText is string underline)
            c.UnderlineStyle = underline switch { "none" => UnderlineType.None, "double" => UnderlineType.Double, _ => UnderlineType.Single };
    }

    void ReadTableFormat(OpenXmlElement tblPr, TableFormat f)
    {
        if (tblPr == null) return;
        if (tblPr.GetFirstChild<W.TableStyle>()?.Val?.Value is string id && styles.TryGetValue(id, out var style) && style is TableStyle ts)
            f.Style = ts;
        if (tblPr.GetFirstChild<W.TableWidth>() is { } width) f.PreferredWidth = ReadWidth(width);
        if (tblPr.GetFirstChild<W.TableJustification>()?.Val?.InnerText is string jc)
            f.Alignment = jc switch { "center" => HorizontalAlignment.Center, "right" or "end" => HorizontalAlignment.Right, _ => HorizontalAlignment.Left };
        ReadBorders(tblPr.GetFirstChild<W.TableBorders>(), f.Borders);
        if (tblPr.GetFirstChild<W.TableLook>() is { } look)
        {
            int bits = look.Val?.Value is string hex ? int.Parse(hex, NumberStyles.HexNumber) : 0x0220;
            bool Flag(OnOffValue value, int bit) => value?.Value ?? (bits & bit) != 0;
            var o = TableStyleOptions.None;
            if (Flag(look.FirstRow, 0x20)) o |= TableStyleOptions.FirstRow;
            if (Flag(look.LastRow, 0x40)) o |= TableStyleOptions.LastRow;
            if (Flag(look.FirstColumn, 0x80)) o |= TableStyleOptions.FirstColumn;
            if (Flag(look.LastColumn, 0x100)) o |= TableStyleOptions.LastColumn;
            if (!Flag(look.NoHorizontalBand, 0x200)) o |= TableStyleOptions.BandedRows;
            if (!Flag(look.NoVerticalBand, 0x400)) o |= TableStyleOptions.BandedColumns;
            f.StyleOptions = o;
        }
    }

    static void ReadCellFormat(OpenXmlElement tcPr, TableCellFormat f)
    {
        if (tcPr == null) return;
        if (tcPr.GetFirstChild<W.TableCellWidth>() is { } width) f.PreferredWidth = ReadWidth(width);
        if (tcPr.GetFirstChild<W.TableCellVerticalAlignment>()?.Val?.InnerText is string valign)
            f.VerticalAlignment = valign switch { "center" => VerticalAlignment.Center, "bottom" => VerticalAlignment.Bottom, _ => VerticalAlignment.Top };
        if (ParseColor(tcPr.GetFirstChild<W.Shading>()?.Fill?.Value) is Color background) f.BackgroundColor = background;
        ReadBorders(tcPr.GetFirstChild<W.TableCellBorders>(), f.Borders);
    }

    static TableWidth ReadWidth(W.TableWidthType w)
    {
        var value = w.Width?.Value ?? "0";
        return w.Type?.InnerText switch
        {
            "pct" => new TableWidth(value.EndsWith('%') ? double.Parse(value[..^1], CultureInfo.InvariantCulture) : double.Parse(value, CultureInfo.InvariantCulture) / 50, TableWidthUnit.Percentage),
            "dxa" => new TableWidth(Pt(value), TableWidthUnit.Points),
            _ => new TableWidth(0, TableWidthUnit.Auto)
        };
    }

    static void ReadBorders(OpenXmlElement borders, Borders target)
    {
        if (borders == null) return;
        foreach (var b in borders.Elements<W.BorderType>())
        {
            var side = b switch
            {
                W.TopBorder => MultipleBorderTypes.Top,
                W.LeftBorder or W.StartBorder => MultipleBorderTypes.Left,
                W.BottomBorder => MultipleBorderTypes.Bottom,
                W.RightBorder or W.EndBorder => MultipleBorderTypes.Right,
                W.InsideHorizontalBorder => MultipleBorderTypes.InsideHorizontal,
                W.InsideVerticalBorder => MultipleBorderTypes.InsideVertical,
                _ => MultipleBorderTypes.None
            };
            if (side == MultipleBorderTypes.None) continue;
            // Border kinds other than the five matched here load as Single. GemBox's BorderStyle
            // has further kinds.
            var style = b.Val?.InnerText switch
            {
                "nil" or "none" => BorderStyle.None,
                "double" => BorderStyle.Double,
                "dotted" => BorderStyle.Dotted,
                "dashed" => BorderStyle.Dashed,
                "thick" => BorderStyle.Thick,
                _ => BorderStyle.Single
            };
            target.SetBorders(side, style, ParseColor(b.Color?.Value) ?? Color.Empty, (b.Size?.Value ?? 4) / 8.0);
        }
    }
}
