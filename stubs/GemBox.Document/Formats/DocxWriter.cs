// Stand-in for GemBox.Document's DOCX writer: the model is handed to DocumentFormat.OpenXml as
// WordprocessingML (sections, headers/footers, paragraphs, runs, PAGE/NUMPAGES fields,
// hyperlinks, page breaks, embedded pictures, tables, the table of contents as a TOC field,
// paragraph and table styles, bullet lists). Only values set on a format are written.
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GemBox.Document.Tables;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document;

internal sealed class DocxWriter
{
    internal const string TocCode = @" TOC \o ""1-3"" \h \z \u ";

    // Word's highlight colours by RGB; other colours are written as run shading.
    internal static readonly Dictionary<string, string> HighlightNames = new()
    {
        ["FFFF00"] = "yellow", ["00FF00"] = "green", ["00FFFF"] = "cyan", ["FF00FF"] = "magenta",
        ["0000FF"] = "blue", ["FF0000"] = "red", ["000080"] = "darkBlue", ["008080"] = "darkCyan",
        ["008000"] = "darkGreen", ["800080"] = "darkMagenta", ["800000"] = "darkRed", ["808000"] = "darkYellow",
        ["808080"] = "darkGray", ["C0C0C0"] = "lightGray", ["000000"] = "black", ["FFFFFF"] = "white"
    };

    readonly DocumentModel document;
    readonly MainDocumentPart main;
    readonly List<Style> styles = new();
    readonly Dictionary<Style, string> styleIds = new();
    uint pictureId;
    bool usesLists;
    double textWidth;

    DocxWriter(DocumentModel document, MainDocumentPart main)
    {
        this.document = document;
        this.main = main;
    }

    internal static void Save(DocumentModel document, Stream stream)
    {
        using var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
        new DocxWriter(document, package.AddMainDocumentPart()).Write();
    }

    void Write()
    {
        foreach (var style in document.Styles) StyleId(style);
        var body = new W.Body();
        var sections = document.Sections.ToList();
        for (int i = 0; i < sections.Count; i++)
        {
            var ps = sections[i].PageSetup;
            textWidth = ps.PageWidth - ps.PageMargins.Left - ps.PageMargins.Right;
            body.Append(Blocks(sections[i].Blocks, main));
            var sectPr = SectionProperties(sections[i]);
            // A section other than the last ends with an empty paragraph holding its properties.
            body.Append(i < sections.Count - 1 ? new W.Paragraph(new W.ParagraphProperties(sectPr)) : sectPr);
        }
        main.Document = new W.Document(body);
        WriteStyles();
        if (usesLists) WriteNumbering();
    }

    string StyleId(Style style)
    {
        if (styleIds.TryGetValue(style, out var id)) return id;
        var baseId = new string(style.Name.Where(char.IsLetterOrDigit).ToArray());
        id = baseId.Length > 0 ? baseId : "Style";
        for (int n = 1; styleIds.ContainsValue(id); n++) id = baseId + n;
        styles.Add(style);
        return styleIds[style] = id;
    }

    static string Tw(double points) => ((int)Math.Round(points * 20)).ToString();
    static string Hex(Color c) => $"{c.R:X2}{c.G:X2}{c.B:X2}";
    static W.Shading Shading(Color c) => new() { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = Hex(c) };

    W.SectionProperties SectionProperties(Section section)
    {
        var sectPr = new W.SectionProperties();
        // Every default header (or footer) of the section goes into one header (footer) part.
        foreach (var type in new[] { HeaderFooterType.HeaderDefault, HeaderFooterType.FooterDefault })
        {
            // Only the default header and footer are written here; first-page and even-page
            // headers and footers are dropped, unlike GemBox.Document, which saves every header
            // and footer type of a section.
            var blocks = section.HeadersFooters.Where(h => h.HeaderFooterType == type).Distinct().SelectMany(h => h.Blocks).ToList();
            if (blocks.Count == 0) continue;
            if (type == HeaderFooterType.HeaderDefault)
            {
                var part = main.AddNewPart<HeaderPart>();
                part.Header = new W.Header(Blocks(blocks, part));
                sectPr.Append(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
            }
            else
            {
                var part = main.AddNewPart<FooterPart>();
                part.Footer = new W.Footer(Blocks(blocks, part));
                sectPr.Append(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
            }
        }
        var ps = section.PageSetup;
        var m = ps.PageMargins;
        sectPr.Append(
            new W.PageSize
            {
                Width = uint.Parse(Tw(ps.PageWidth)), Height = uint.Parse(Tw(ps.PageHeight)),
                Orient = ps.Orientation == Orientation.Landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait
            },
            new W.PageMargin
            {
                Top = int.Parse(Tw(m.Top)), Bottom = int.Parse(Tw(m.Bottom)), Left = uint.Parse(Tw(m.Left)), Right = uint.Parse(Tw(m.Right)),
                Header = 708U, Footer = 708U, Gutter = 0U
            },
            new W.Columns { ColumnCount = (short)ps.TextColumns.Count, Space = "708" });
        return sectPr;
    }

    IEnumerable<OpenXmlElement> Blocks(IEnumerable<Block> blocks, OpenXmlPart part) =>
        blocks.SelectMany(b => b switch
        {
            Paragraph p => [WriteParagraph(p, part)],
            Table t => [WriteTable(t, part)],
            TableOfEntries toc => WriteToc(toc, part),
            _ => Array.Empty<OpenXmlElement>()
        }).ToList();

    W.Paragraph WriteParagraph(Paragraph p, OpenXmlPart part)
    {
        var pPr = new W.ParagraphProperties(ParagraphProps(p.ParagraphFormat, p.ListFormat));
        var mark = RunProps(p.CharacterFormatForParagraphMark).ToList();
        if (mark.Count > 0) pPr.Append(new W.ParagraphMarkRunProperties(mark));
        var para = new W.Paragraph(pPr);
        foreach (var inline in p.Inlines) para.Append(WriteInline(inline, part));
        return para;
    }

    // The table of contents is a TOC field whose result is the entries' paragraphs.
    IEnumerable<OpenXmlElement> WriteToc(TableOfEntries toc, OpenXmlPart part)
    {
        // Every table of contents gets the fixed TocCode switches in this stub; GemBox.Document
        // writes the instruction of the TableOfEntries itself.
        var paragraphs = toc.Entries.OfType<Paragraph>().Select(p => WriteParagraph(p, part)).ToList();
        if (paragraphs.Count == 0) paragraphs.Add(new W.Paragraph(new W.ParagraphProperties()));
        paragraphs[0].InsertAt(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }), 1);
        paragraphs[0].InsertAt(new W.Run(new W.FieldCode(TocCode) { Space = SpaceProcessingModeValues.Preserve }), 2);
        paragraphs[0].InsertAt(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }), 3);
        paragraphs[^1].Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));
        return paragraphs;
    }

    OpenXmlElement WriteInline(Inline inline, OpenXmlPart part) => inline switch
    {
        Run r => TextRun(r.Text, r.CharacterFormat),
        Field f => new W.SimpleField(f.Result.Length > 0 ? [TextRun(f.Result, f.CharacterFormat)] : Array.Empty<OpenXmlElement>())
        {
            Instruction = f.FieldType switch { FieldType.Page => " PAGE ", FieldType.NumPages => " NUMPAGES ", _ => TocCode }
        },
        Hyperlink h => new W.Hyperlink(TextRun(h.DisplayText, new CharacterFormat { FontColor = new Color(5, 99, 193), UnderlineStyle = UnderlineType.Single }))
        {
            Id = part.AddHyperlinkRelationship(new Uri(h.Address ?? "", UriKind.RelativeOrAbsolute), true).Id
        },
        SpecialCharacter => new W.Run(new W.Break { Type = W.BreakValues.Page }),
        Picture p => new W.Run(Drawing(p, part)),
        _ => throw new NotSupportedException(inline.GetType().Name)
    };

    // Tabs and line breaks in the text become w:tab and w:br.
    static W.Run TextRun(string text, CharacterFormat format)
    {
        var run = new W.Run();
        var props = RunProps(format).ToList();
        if (props.Count > 0) run.Append(new W.RunProperties(props));
        foreach (var piece in Regex.Split(text, "(\t|\r\n|\n|\r|\v)").Where(s => s.Length > 0))
            run.Append(piece switch
            {
                "\t" => new W.TabChar(),
                "\r\n" or "\n" or "\r" or "\v" => new W.Break(),
                _ => new W.Text(piece) { Space = SpaceProcessingModeValues.Preserve }
            });
        return run;
    }

    W.Drawing Drawing(Picture picture, OpenXmlPart part)
    {
        var image = part.AddNewPart<ImagePart>("image/" + picture.Format);
        using (var data = new MemoryStream(picture.Data)) image.FeedData(data);
        long cx = (long)(picture.Layout.Size.Width * 12700), cy = (long)(picture.Layout.Size.Height * 12700);
        uint id = ++pictureId;
        return new W.Drawing(new DW.Inline(
            new DW.Extent { Cx = cx, Cy = cy },
            new DW.DocProperties { Id = id, Name = "Picture " + id },
            new A.Graphic(new A.GraphicData(new PIC.Picture(
                new PIC.NonVisualPictureProperties(
                    new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id },
                    new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = part.GetIdOfPart(image) }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
        { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U });
    }

    // Paragraph properties in schema order (also used for styles).
    IEnumerable<OpenXmlElement> ParagraphProps(ParagraphFormat f, ListFormat list)
    {
        bool Has(string name) => f.V.IsSet(name);
        if (f.Style != null) yield return new W.ParagraphStyleId { Val = StyleId(f.Style) };
        if (Has(nameof(f.KeepWithNext))) yield return new W.KeepNext { Val = f.KeepWithNext };
        if (Has(nameof(f.KeepLinesTogether))) yield return new W.KeepLines { Val = f.KeepLinesTogether };
        if (Has(nameof(f.PageBreakBefore))) yield return new W.PageBreakBefore { Val = f.PageBreakBefore };
        if (list?.Style != null)
        {
            usesLists = true;
            yield return new W.NumberingProperties(new W.NumberingLevelReference { Val = list.ListLevelNumber }, new W.NumberingId { Val = 1 });
        }
        if (Has(nameof(f.BackgroundColor)) && !f.BackgroundColor.IsEmpty) yield return Shading(f.BackgroundColor);
        if (Has(nameof(f.SpaceBefore)) || Has(nameof(f.SpaceAfter)) || Has(nameof(f.LineSpacing)))
        {
            var spacing = new W.SpacingBetweenLines();
            if (Has(nameof(f.SpaceBefore))) spacing.Before = Tw(f.SpaceBefore);
            if (Has(nameof(f.SpaceAfter))) spacing.After = Tw(f.SpaceAfter);
            if (Has(nameof(f.LineSpacing)))
            {
                bool multiple = f.LineSpacingRule == LineSpacingRule.Multiple;
                spacing.Line = multiple ? ((int)Math.Round(f.LineSpacing * 240)).ToString() : Tw(f.LineSpacing);
                spacing.LineRule = multiple ? W.LineSpacingRuleValues.Auto
                    : f.LineSpacingRule == LineSpacingRule.Exactly ? W.LineSpacingRuleValues.Exact : W.LineSpacingRuleValues.AtLeast;
            }
            yield return spacing;
        }
        if (Has(nameof(f.LeftIndentation)) || Has(nameof(f.RightIndentation)) || Has(nameof(f.SpecialIndentation)))
        {
            var ind = new W.Indentation();
            if (Has(nameof(f.LeftIndentation))) ind.Left = Tw(f.LeftIndentation);
            if (Has(nameof(f.RightIndentation))) ind.Right = Tw(f.RightIndentation);
            if (f.SpecialIndentation > 0) ind.FirstLine = Tw(f.SpecialIndentation);
            else if (f.SpecialIndentation < 0) ind.Hanging = Tw(-f.SpecialIndentation);
            yield return ind;
        }
        if (Has(nameof(f.NoSpaceBetweenParagraphsOfSameStyle))) yield return new W.ContextualSpacing { Val = f.NoSpaceBetweenParagraphsOfSameStyle };
        if (Has(nameof(f.MirrorIndents))) yield return new W.MirrorIndents { Val = f.MirrorIndents };
        if (Has(nameof(f.Alignment)))
            yield return new W.Justification
            {
                Val = f.Alignment switch
                {
                    HorizontalAlignment.Center => W.JustificationValues.Center,
                    HorizontalAlignment.Right => W.JustificationValues.Right,
                    HorizontalAlignment.Justify => W.JustificationValues.Both,
                    _ => W.JustificationValues.Left
                }
            };
        if (Has(nameof(f.OutlineLevel)) && f.OutlineLevel < 9) yield return new W.OutlineLevel { Val = f.OutlineLevel };
    }

    // Run properties in schema order (also used for styles and conditional formats).
    static IEnumerable<OpenXmlElement> RunProps(CharacterFormat c)
    {
        bool Has(string name) => c.V.IsSet(name);
        if (Has(nameof(c.FontName)))
            yield return new W.RunFonts { Ascii = c.FontName, HighAnsi = c.FontName, ComplexScript = c.FontName, EastAsia = c.FontName };
        if (Has(nameof(c.Bold))) yield return new W.Bold { Val = c.Bold };
        if (Has(nameof(c.Italic))) yield return new W.Italic { Val = c.Italic };
        if (Has(nameof(c.Strikethrough))) yield return new W.Strike { Val = c.Strikethrough };
        if (Has(nameof(c.FontColor))) yield return new W.Color { Val = c.FontColor.IsEmpty ? "auto" : Hex(c.FontColor) };
        if (Has(nameof(c.Size)))
        {
            var halfPoints = ((int)Math.Round(c.Size * 2)).ToString();
            yield return new W.FontSize { Val = halfPoints };
            yield return new W.FontSizeComplexScript { Val = halfPoints };
        }
        var highlight = c.HighlightColor;
        string name = null;
        if (Has(nameof(c.HighlightColor)) && (highlight.IsEmpty || HighlightNames.TryGetValue(Hex(highlight), out name)))
            yield return new W.Highlight { Val = new W.HighlightColorValues(name ?? "none") };
        if (Has(nameof(c.UnderlineStyle)))
            yield return new W.Underline
            {
                Val = c.UnderlineStyle switch
                {
                    UnderlineType.Single => W.UnderlineValues.Single,
                    UnderlineType.Double => W.UnderlineValues.Double,
                    _ => W.UnderlineValues.None
                }
            };
        if (Has(nameof(c.HighlightColor)) && !highlight.IsEmpty && name == null) yield return Shading(highlight);
    }

    W.Table WriteTable(Table t, OpenXmlPart part)
    {
        var f = t.TableFormat;
        var tblPr = new W.TableProperties();
        if (f.Style != null) tblPr.Append(new W.TableStyle { Val = StyleId(f.Style) });
        tblPr.Append(Width<W.TableWidth>(f.PreferredWidth), Justification(f.Alignment));
        var borders = BorderElements(f.Borders).ToList();
        if (borders.Count > 0) tblPr.Append(new W.TableBorders(borders));
        tblPr.Append(Look(f.StyleOptions));

        // Cells under a row span are missing from the model's lower rows; Word wants a
        // continuing (vMerge) cell there.
        var covered = new SortedDictionary<int, (int rows, int span)>();
        var rows = new List<W.TableRow>();
        int gridCount = 1;
        foreach (var row in t.Rows)
        {
            var tr = new W.TableRow();
            var cells = new Queue<TableCell>(row.Cells);
            int col = 0;
            while (cells.Count > 0 || covered.Keys.Any(k => k >= col))
            {
                if (covered.TryGetValue(col, out var c))
                {
                    tr.Append(WriteCell(null, part, c.span, W.MergedCellValues.Continue));
                    if (c.rows > 1) covered[col] = (c.rows - 1, c.span); else covered.Remove(col);
                    col += c.span;
                }
                else if (cells.Count > 0)
                {
                    var cell = cells.Dequeue();
                    int span = Math.Max(1, cell.ColumnSpan);
                    tr.Append(WriteCell(cell, part, span, cell.RowSpan > 1 ? W.MergedCellValues.Restart : null));
                    if (cell.RowSpan > 1) covered[col] = (cell.RowSpan - 1, span);
                    col += span;
                }
                else col++;
            }
            gridCount = Math.Max(gridCount, col);
            rows.Add(tr);
        }

        double width = f.PreferredWidth.Unit switch
        {
            TableWidthUnit.Percentage => textWidth * f.PreferredWidth.Value / 100,
            TableWidthUnit.Points => f.PreferredWidth.Value,
            _ => textWidth
        };
        var grid = new W.TableGrid(Enumerable.Range(0, gridCount).Select(_ => new W.GridColumn { Width = Tw(width / gridCount) }));
        var table = new W.Table(tblPr, grid);
        table.Append(rows);
        return table;
    }

    W.TableCell WriteCell(TableCell cell, OpenXmlPart part, int span, W.MergedCellValues? merge)
    {
        var tcPr = new W.TableCellProperties();
        if (cell != null) tcPr.Append(Width<W.TableCellWidth>(cell.CellFormat.PreferredWidth));
        if (span > 1) tcPr.Append(new W.GridSpan { Val = span });
        if (merge != null) tcPr.Append(new W.VerticalMerge { Val = merge.Value });
        if (cell != null) tcPr.Append(CellProps(cell.CellFormat));
        var blocks = cell == null ? new List<OpenXmlElement>() : Blocks(cell.Blocks, part).ToList();
        // A cell must end with a paragraph.
        if (blocks.Count == 0 || blocks[^1] is not W.Paragraph) blocks.Add(new W.Paragraph());
        var tc = new W.TableCell(tcPr);
        tc.Append(blocks);
        return tc;
    }

    // Cell borders, shading and vertical alignment (also used for conditional formats).
    static IEnumerable<OpenXmlElement> CellProps(TableCellFormat f)
    {
        var borders = BorderElements(f.Borders).ToList();
        if (borders.Count > 0) yield return new W.TableCellBorders(borders);
        if (!f.BackgroundColor.IsEmpty) yield return Shading(f.BackgroundColor);
        if (f.VerticalAlignment != VerticalAlignment.Top)
            yield return new W.TableCellVerticalAlignment
            {
                Val = f.VerticalAlignment == VerticalAlignment.Center ? W.TableVerticalAlignmentValues.Center : W.TableVerticalAlignmentValues.Bottom
            };
    }

    static T Width<T>(TableWidth w) where T : W.TableWidthType, new() => w.Unit switch
    {
        TableWidthUnit.Percentage => new T { Type = W.TableWidthUnitValues.Pct, Width = ((int)Math.Round(w.Value * 50)).ToString() },
        TableWidthUnit.Points => new T { Type = W.TableWidthUnitValues.Dxa, Width = Tw(w.Value) },
        _ => new T { Type = W.TableWidthUnitValues.Auto, Width = "0" }
    };

    static W.TableJustification Justification(HorizontalAlignment a) => new()
    {
        Val = a switch
        {
            HorizontalAlignment.Center => W.TableRowAlignmentValues.Center,
            HorizontalAlignment.Right => W.TableRowAlignmentValues.Right,
            _ => W.TableRowAlignmentValues.Left
        }
    };

    // Word 2007's tblLook bits: first/last row 0x20/0x40, first/last column 0x80/0x100, no row/column bands 0x200/0x400.
    static W.TableLook Look(TableStyleOptions o)
    {
        int val = (o.HasFlag(TableStyleOptions.FirstRow) ? 0x20 : 0) | (o.HasFlag(TableStyleOptions.LastRow) ? 0x40 : 0)
            | (o.HasFlag(TableStyleOptions.FirstColumn) ? 0x80 : 0) | (o.HasFlag(TableStyleOptions.LastColumn) ? 0x100 : 0)
            | (o.HasFlag(TableStyleOptions.BandedRows) ? 0 : 0x200) | (o.HasFlag(TableStyleOptions.BandedColumns) ? 0 : 0x400);
        return new W.TableLook { Val = val.ToString("X4") };
    }

    static IEnumerable<OpenXmlElement> BorderElements(Borders borders)
    {
        foreach (var side in new[] { MultipleBorderTypes.Top, MultipleBorderTypes.Left, MultipleBorderTypes.Bottom,
                     MultipleBorderTypes.Right, MultipleBorderTypes.InsideHorizontal, MultipleBorderTypes.InsideVertical })
        {
            if (borders[side] is not Border b) continue;
            W.BorderType e = side switch
            {
                MultipleBorderTypes.Top => new W.TopBorder(),
                MultipleBorderTypes.Left => new W.LeftBorder(),
                MultipleBorderTypes.Bottom => new W.BottomBorder(),
                MultipleBorderTypes.Right => new W.RightBorder(),
                MultipleBorderTypes.InsideHorizontal => new W.InsideHorizontalBorder(),
                _ => new W.InsideVerticalBorder()
            };
            e.Val = new W.BorderValues(b.Style == BorderStyle.None ? "nil" : b.Style.ToString().ToLowerInvariant());
            e.Size = (uint)Math.Max(2, Math.Round(b.Width * 8));
            e.Color = b.Color.IsEmpty ? "auto" : Hex(b.Color);
            e.Space = 0U;
            yield return e;
        }
    }

    void WriteStyles()
    {
        // The document defaults are fixed at Calibri 11 pt with no space after and single line
        // spacing; GemBox.Document writes the document's own default character and paragraph
        // formats instead.
        var fonts = new W.RunFonts { Ascii = "Calibri", HighAnsi = "Calibri", ComplexScript = "Calibri", EastAsia = "Calibri" };
        var result = new W.Styles(new W.DocDefaults(
            new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(fonts, new W.FontSize { Val = "22" }, new W.FontSizeComplexScript { Val = "22" })),
            new W.ParagraphPropertiesDefault(new W.ParagraphPropertiesBaseStyle(
                new W.SpacingBetweenLines { After = "0", Line = "240", LineRule = W.LineSpacingRuleValues.Auto }))));
        // The list grows while writing when a style is based on one not in the collection.
        for (int i = 0; i < styles.Count; i++) result.Append(WriteStyle(styles[i]));
        main.AddNewPart<StyleDefinitionsPart>().Styles = result;
    }

    // "Heading N" is written as Word's built-in "heading N", so Word treats it as a heading.
    W.Style WriteStyle(Style style)
    {
        var s = new W.Style
        {
            Type = style is TableStyle ? W.StyleValues.Table : W.StyleValues.Paragraph,
            StyleId = styleIds[style],
            Default = style.Name == "Normal" ? true : null
        };
        s.Append(new W.StyleName { Val = Regex.IsMatch(style.Name, @"^Heading \d$") ? style.Name.ToLowerInvariant() : style.Name });
        if (style.BaseStyle != null) s.Append(new W.BasedOn { Val = StyleId(style.BaseStyle) });
        s.Append(new W.PrimaryStyle());
        if (style is ParagraphStyle ps)
            s.Append(new W.StyleParagraphProperties(ParagraphProps(ps.ParagraphFormat, ps.ListFormat)), new W.StyleRunProperties(RunProps(ps.CharacterFormat)));
        else if (style is TableStyle ts)
        {
            var tblPr = new W.StyleTableProperties(Justification(ts.TableFormat.Alignment));
            var borders = BorderElements(ts.TableFormat.Borders).ToList();
            if (borders.Count > 0) tblPr.Append(new W.TableBorders(borders));
            s.Append(new W.StyleParagraphProperties(ParagraphProps(ts.ParagraphFormat, null)), new W.StyleRunProperties(RunProps(ts.CharacterFormat)), tblPr);
            foreach (var (type, cf) in ts.ConditionalFormats.Defined)
                s.Append(new W.TableStyleProperties(
                    new W.RunPropertiesBaseStyle(RunProps(cf.CharacterFormat)),
                    new W.TableStyleConditionalFormattingTableCellProperties(CellProps(cf.CellFormat)))
                { Type = ConditionalType(type) });
        }
        return s;
    }

    internal static W.TableStyleOverrideValues ConditionalType(TableStyleFormatType type) => type switch
    {
        TableStyleFormatType.FirstRow => W.TableStyleOverrideValues.FirstRow,
        TableStyleFormatType.LastRow => W.TableStyleOverrideValues.LastRow,
        TableStyleFormatType.FirstColumn => W.TableStyleOverrideValues.FirstColumn,
        TableStyleFormatType.LastColumn => W.TableStyleOverrideValues.LastColumn,
        TableStyleFormatType.OddRowStripe => W.TableStyleOverrideValues.Band1Horizontal,
        _ => W.TableStyleOverrideValues.Band2Horizontal
    };

    // One bullet list definition serves every list paragraph (the model has only BulletDefault).
    void WriteNumbering()
    {
        var abstractNum = new W.AbstractNum { AbstractNumberId = 0 };
        for (int level = 0; level < 9; level++)
            abstractNum.Append(new W.Level(
                new W.StartNumberingValue { Val = 1 },
                new W.NumberingFormat { Val = W.NumberFormatValues.Bullet },
                new W.LevelText { Val = "•" },
                new W.LevelJustification { Val = W.LevelJustificationValues.Left },
                new W.PreviousParagraphProperties(new W.Indentation { Left = (720 * (level + 1)).ToString(), Hanging = "360" }))
            { LevelIndex = level });
        main.AddNewPart<NumberingDefinitionsPart>().Numbering =
            new W.Numbering(abstractNum, new W.NumberingInstance(new W.AbstractNumId { Val = 0 }) { NumberID = 1 });
    }
}
