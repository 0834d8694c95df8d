/*
 * Exercises DocumentHelper's chained calls on an in-memory GemBox document. The tests cover text
 * and headings, the markup WriteFormattedText accepts, JSON text merge, table markers, copying,
 * numbering and deleting chapters, paragraph styles, page setup, headers and footers, images and
 * cloning. Chapters are counted by level-1 headings, level-2 headings are numbered across the
 * whole document, and text before the first heading belongs to no chapter. NewDoc sets the license
 * before each CreateDocumentModel. Paragraphs lists every paragraph in document order, header
 * paragraphs included, and Text drops the paragraph mark so texts compare plainly.
 */
using csExportDocx;
using GemBox.Document;
using GemBox.Document.Tables;
using Xunit;

namespace csExportDocx.Tests;

// The jobs FoxPro runs through DocumentHelper on the in-memory document model.
public class DocumentModelTests
{
    /// <summary>
    /// paperType 9 gives A4, as the page setup test shows.
    /// </summary>
    internal static DocumentHelper NewDoc(int orientation = 0, int paperType = 9)
    {
        DocumentHelper.SetLicense("FREE-LIMITED-KEY");
        return DocumentHelper.CreateDocumentModel(orientation, paperType);
    }

    static List<Paragraph> Paragraphs(DocumentHelper h) =>
        h.GetDocument().GetChildElements(true, ElementType.Paragraph).Cast<Paragraph>().ToList();

    static string Text(Paragraph p) => p.Content.ToString().TrimEnd('\r', '\n');

    // Uvod, a1, [A.1 (level 2)], B with a table, C, c1.
    static DocumentHelper Chapters()
    {
        var h = NewDoc();
        h.WriteLine("Uvod");
        h.AddHeading("A").WriteLine("a1").AddHeading("A.1", 2);
        h.AddHeading("B");
        h.AddTableToNewParagraph(h.CreateTableFromDescription("| b1 | b2 |").GetTable());
        h.AddHeading("C").WriteLine("c1");
        return h;
    }

    [Fact]
    public void Headings_and_content_by_number()
    {
        var h = NewDoc();
        // WriteLine ends its paragraph, and the Write calls fill the next one, so chapter 1 holds
        // two paragraphs: Prvi red and Drugi red.
        h.AddHeading("Uvod").WriteLine("Prvi red").Write("Drugi ").Write("red", bold: true);
        // The tab in the heading text reads back as a space.
        h.AddHeading("Glava\t2");
        // Markup used: **bold**, *italic*, a blank line, ## for a level-2 heading, and - items,
        // where an indent of two spaces gives a nested list level.
        h.WriteFormattedText("**Jako** obično *koso*\n\n## Pod\nkraj\n- stavka\n  - pod");

        Assert.Equal("Uvod", h.GetHeadingByNumber(1));
        Assert.Equal("Glava 2", h.GetHeadingByNumber(2));
        Assert.Equal("Pod", h.GetHeadingByNumber(1, 2));
        // A heading number past the end gives an empty string, not an error.
        Assert.Equal("", h.GetHeadingByNumber(3));
        // Content is the paragraphs up to the next heading, joined with Environment.NewLine;
        // chapter 1 ends where Glava 2 begins.
        Assert.Equal("Prvi red" + Environment.NewLine + "Drugi red", h.GetContentByHeadingNumber(1));
        Assert.Equal($"kraj{Environment.NewLine}stavka{Environment.NewLine}pod", h.GetContentByHeadingNumber(1, 2));
        var items = Paragraphs(h).TakeLast(2).ToList();
        Assert.All(items, p => Assert.NotNull(p.ListFormat.Style));
        // The two list items get list levels 0 and 1.
        Assert.Equal(new[] { 0, 1 }, items.Select(p => p.ListFormat.ListLevelNumber));

        // The markup signs are removed from the text, and the first three runs are bold, plain and
        // italic.
        var marked = Paragraphs(h).Single(p => Text(p) == "Jako obično koso");
        Assert.Equal(new[] { (true, false), (false, false), (false, true) },
            marked.Inlines.OfType<Run>().Take(3).Select(r => (r.CharacterFormat.Bold, r.CharacterFormat.Italic)));
    }

    [Fact]
    public void WriteFormattedText_keeps_the_highlight_around_code()
    {
        var h = NewDoc();
        // A code span inside a highlighted range keeps the yellow highlight, so all three runs
        // (before, code, after) are highlighted.
        h.WriteFormattedText("Početak ===žuto `kod` opet žuto=== kraj");

        var runs = Paragraphs(h).Last().Inlines.OfType<Run>().ToList();
        Assert.Equal(new[] { "žuto ", "kod", " opet žuto" },
            runs.Where(r => r.CharacterFormat.HighlightColor == new GemBox.Document.Color(255, 255, 0)).Select(r => r.Text));
    }

    [Fact]
    public void TextMerge_and_FindAndReplace_change_the_runs()
    {
        var h = NewDoc();
        h.WriteLine("Poštovani {{Ime}} {{Prezime}}, {{Ime}}");
        // The {{Iznos}} placeholder is split between a plain run and a bold run.
        h.Write("Iznos: {{Iz").Write("nos}} din", bold: true);
        h.AddHeader("Iznos u zaglavlju");

        // Merge reads a JSON object. Ime fills the first placeholder, while the second {{Ime}} in
        // that line stays as written. The null Prezime leaves empty text, and the split Iznos is
        // still matched.
        h.PerformTextMerge("{\"Ime\":\"Ana\",\"Prezime\":null,\"Iznos\":\"100\"}");
        // FindAndReplaceText also reaches the header.
        h.FindAndReplaceText("Iznos", "Suma");

        var texts = Paragraphs(h).Select(Text).ToList();
        Assert.Contains("Poštovani Ana , {{Ime}}", texts);
        Assert.Contains("Suma: 100 din", texts);
        Assert.Contains("Suma u zaglavlju", texts);
        var merged = Paragraphs(h).Single(p => Text(p) == "Suma: 100 din");
        // "Suma", ": ", "100" keep the first run's format, " din" stays bold.
        Assert.Equal(new[] { false, false, false, true }, merged.Inlines.OfType<Run>().Select(r => r.CharacterFormat.Bold));
        // A JSON null instead of an object throws ArgumentException.
        Assert.Throws<ArgumentException>(() => h.PerformTextMerge("null"));
    }

    [Fact]
    public void FindTableMarkers_and_ReplaceTextWithTable()
    {
        var h = NewDoc();
        // Alignment 1 centres the paragraph that holds both markers.
        h.WriteLine("Pre").Write("{{TABELA_1}} i {{TABELA_X}}").SetParagraphAlignment(1);
        h.WriteLine().WriteLine("Posle");
        // The markers come back as a JSON array, in document order.
        Assert.Equal("[\"{{TABELA_1}}\",\"{{TABELA_X}}\"]", h.FindTableMarkers());

        var table = h.CreateTableWithRowsAndColumns(2, 2).GetTable();
        // Matching ignores case. The whole paragraph is replaced by the table, so the second
        // marker goes with it, and the table takes the paragraph's centre alignment.
        h.ReplaceTextWithTable("{{tabela_1}}", table);

        var blocks = h.GetSectionByNumber(1).Blocks;
        Assert.Same(table, blocks[1]);
        Assert.Equal(HorizontalAlignment.Center, table.TableFormat.Alignment);
        Assert.Equal("Posle", Text((Paragraph)blocks[2]));
        // With that paragraph gone, no markers remain.
        Assert.Equal("[]", h.FindTableMarkers());
    }

    [Fact]
    public void Chapters_are_copied_and_tables_found_by_chapter()
    {
        var h = Chapters();
        // Chapter 2 is B and its first table is found; chapter 1 has no table and B has no second
        // one, so both of those give null.
        var table = h.FindTableInChapter(2, 1).GetTable();
        // The description holds the table markup after a colon; trimmed, it equals the text the
        // table was created from.
        Assert.Equal("| b1 | b2 |", h.FindTableInChapter(2, 1).GetTableDescription().Split(':')[1].Trim());
        Assert.Null(h.FindTableInChapter(1, 1));
        Assert.Null(h.FindTableInChapter(2, 2));

        // Chapters are chosen by a JSON array of numbers; B and C become chapters 1 and 2 of the
        // new document.
        var copy = h.CopyChaptersToNewDocument("[2,3]");
        Assert.Equal("B", copy.GetHeadingByNumber(1));
        Assert.Equal("C", copy.GetHeadingByNumber(2));
        Assert.Equal("c1" + Environment.NewLine, copy.GetContentByHeadingNumber(2));
        // The table is a new object owned by the copy's document, the copy has a Heading 1 style
        // of its own, and the source still starts with A.
        var copiedTable = copy.FindTableInChapter(1, 1).GetTable();
        Assert.NotSame(table, copiedTable);
        Assert.Same(copy.GetDocument(), copiedTable.Document);
        Assert.NotSame(h.GetDocument().Styles["Heading 1"], copy.GetDocument().Styles["Heading 1"]);
        Assert.Equal("A", h.GetHeadingByNumber(1));
        // An empty selection throws ArgumentException.
        Assert.Throws<ArgumentException>(() => h.CopyChaptersToNewDocument("[]"));
        // SetMargins takes millimetres: 10 mm is 10 / 25.4 × 72 = 28.3465 points.
        Assert.Equal(28.3465, copy.SetMargins(10, 10, 10, 10).GetSectionByNumber(1).PageSetup.PageMargins.Top, 3);
    }

    [Fact]
    public void Chapters_are_numbered_and_deleted()
    {
        var h = Chapters();
        // Prefixes follow heading order: the level-1 headings get 1., 2. and 3., and A.1 under A
        // gets 1.1.
        h.AddNumberedPrefixesToHeadings();
        Assert.Equal(new[] { "1. A", "2. B", "3. C" }, Enumerable.Range(1, 3).Select(n => h.GetHeadingByNumber(n)));
        Assert.Equal("1.1. A.1", h.GetHeadingByNumber(1, 2));
        var g = NewDoc();
        // The level-2 x before any level-1 heading does not count toward chapter A: b, the third
        // level-2 heading by number, gets 1.2 because only a precedes it under A.
        g.AddHeading("x", 2).AddHeading("A").AddHeading("a", 2).AddHeading("b", 2).AddNumberedPrefixesToHeadings();
        Assert.Equal("1.2. b", g.GetHeadingByNumber(3, 2));

        // Deletes chapters 1 and 3 together with their content, A.1 included. B becomes chapter 1
        // but keeps its 2. prefix, and no level-2 heading remains. Uvod, which sits before the
        // first heading, stays, and B's table is still found in chapter 1.
        h.DeleteHeadingsWithContent("[1,3]");
        Assert.Equal("2. B", h.GetHeadingByNumber(1));
        Assert.Equal("", h.GetHeadingByNumber(2));
        Assert.Equal("", h.GetHeadingByNumber(1, 2));
        Assert.Equal("Uvod", Text(Paragraphs(h)[0]));
        Assert.NotNull(h.FindTableInChapter(1, 1));
    }

    [Fact]
    public void Paragraph_styles_are_saved_applied_and_set()
    {
        var h = NewDoc();
        // Bold Arial text in a paragraph aligned with code 2; the saved style takes its font from
        // here.
        h.Write("Naslov", bold: true, fontName: "Arial").SetParagraphAlignment(2);
        // The new style is also applied to the current paragraph, as the Same check below shows.
        var style = h.SaveCurrentParagraphStyleAsNewStyle("Moj");
        // The setters chain on the returned style. Alignment 3 is Justify, Yellow is a named
        // colour (255, 255, 0), and underline 1 is Single. FirstLineIndentation(12) replaces the
        // third SetIndentation value, 99, as the special indentation.
        style.SetFontSize(14).SetAlignment(3).SetFontColor("#FF0000").SetBackgroundColor("Yellow")
             .SetIndentation(10, 5, 99).FirstLineIndentation(12).SetSpacingBefore(6).SetSpacingAfter(3)
             .SetLineSpacing(1.5).SetKeepWithNext(true).SetPageBreakBefore(true).SetUnderline(1).SetItalic(true);

        // Style lookup ignores case: moj finds Moj, and saving again as MOJ returns the same style
        // rather than a second one.
        var ps = (ParagraphStyle)h.GetDocument().Styles["moj"];
        var last = Paragraphs(h).Last();
        Assert.Same(ps, last.ParagraphFormat.Style);
        Assert.Equal(("Arial", 14d, true, true, UnderlineType.Single, new Color(255, 0, 0)),
            (ps.CharacterFormat.FontName, ps.CharacterFormat.Size, ps.CharacterFormat.Bold, ps.CharacterFormat.Italic,
             ps.CharacterFormat.UnderlineStyle, ps.CharacterFormat.FontColor));
        var pf = ps.ParagraphFormat;
        Assert.Equal((HorizontalAlignment.Justify, 10d, 5d, 12d, 6d, 3d, 1.5, true, true, new Color(255, 255, 0)),
            (pf.Alignment, pf.LeftIndentation, pf.RightIndentation, pf.SpecialIndentation, pf.SpaceBefore, pf.SpaceAfter,
             pf.LineSpacing, pf.KeepWithNext, pf.PageBreakBefore, pf.BackgroundColor));
        Assert.Same(ps, h.SaveCurrentParagraphStyleAsNewStyle("MOJ").GetParagraphStyle());
        // Alignment codes end at 3, so 4 throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => style.SetAlignment(4));

        h.WriteLine().ApplyStyleToCurrentParagraph("Moj");
        Assert.Same(ps, Paragraphs(h).Last().ParagraphFormat.Style);
        // Applying an unknown style throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => h.ApplyStyleToCurrentParagraph("Nema"));

        // With true as the second argument, an unknown name creates the style; without it, the
        // paragraph falls back to Normal.
        h.SetCurrentStyleByName("Novi", true).WriteLine("x");
        Assert.Equal("Novi", Paragraphs(h).Last().ParagraphFormat.Style.Name);
        h.SetCurrentStyleByName("Nema").WriteLine("y");
        Assert.Equal("Normal", Paragraphs(h).Last().ParagraphFormat.Style.Name);
    }

    [Fact]
    public void Page_setup_and_sections()
    {
        // Orientation 1 is landscape, and A4 then measures 841.9 × 595.3 points.
        var h = NewDoc(1);
        var setup = h.GetSectionByNumber(1).PageSetup;
        Assert.Equal((Orientation.Landscape, PaperType.A4, 841.9, 595.3), (setup.Orientation, setup.PaperType, setup.PageWidth, setup.PageHeight));
        // Paper type 4 is rejected with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => DocumentHelper.CreateDocumentModel(0, 4));

        // Portrait with paper type 11 changes the same PageSetup object, which now reads 419.55 ×
        // 595.3 points.
        h.SetOrientation(0).SetPaperType(11);
        Assert.Equal((419.55, 595.3), (setup.PageWidth, setup.PageHeight));
        // Margins and page size are in millimetres: the 25 mm top is 70.866 points, the 15 mm
        // right is 42.52, and the 100 × 200 mm page is 283.465 × 566.93 points.
        h.SetMargins(25, 20, 30, 15).SetPageSize(100, 200);
        Assert.Equal(70.866, setup.PageMargins.Top, 3);
        Assert.Equal(42.52, setup.PageMargins.Right, 2);
        Assert.Equal(283.465, setup.PageWidth, 3);
        Assert.Equal(566.93, setup.PageHeight, 3);

        // The new section gets its own TextColumns and a top margin of 72 points, not the first
        // section's 25 mm; SetColumns and WriteLine act on it.
        h.AddNewSection().SetColumns(2).WriteLine("u drugoj");
        Assert.Equal(2, h.GetSectionCount());
        Assert.NotSame(setup.TextColumns, h.GetSectionByNumber(2).PageSetup.TextColumns);
        Assert.Equal(72, h.GetSectionByNumber(2).PageSetup.PageMargins.Top);
        Assert.Equal("u drugoj", Text(h.GetSectionByNumber(2).Blocks.OfType<Paragraph>().First()));
        // A section number past the count gives null.
        Assert.Null(h.GetSectionByNumber(3));
    }

    [Fact]
    public void Headers_footers_links_breaks_and_watermark()
    {
        var h = NewDoc();
        // Both AddHeader calls add paragraphs to the one default header. AddPageNumber(2, ...)
        // adds a right-aligned footer paragraph in which {0} and {1} become two fields, so its
        // plain text is Strana  od.
        h.WriteLine("Tekst").AddHeader("Zaglavlje").AddHeader("Drugo").AddFooter("Podnožje").AddPageNumber(2, "Strana {0} od {1}");
        // The watermark goes into the header as a third paragraph whose last run is 50 points; the
        // page break is a paragraph holding a form feed.
        h.AddHyperlink("Sajt", "https://example.com").AddPageBreak().AddWatermark("NACRT");

        var section = h.GetSectionByNumber(1);
        var header = section.HeadersFooters.Single(hf => hf.HeaderFooterType == HeaderFooterType.HeaderDefault);
        var footer = section.HeadersFooters.Single(hf => hf.HeaderFooterType == HeaderFooterType.FooterDefault);
        Assert.Equal(new[] { "Zaglavlje", "Drugo", "NACRT" }, header.Blocks.Cast<Paragraph>().Select(Text));
        Assert.Equal(50, ((Paragraph)header.Blocks[2]).Inlines.OfType<Run>().Last().CharacterFormat.Size);
        var pageNumber = (Paragraph)footer.Blocks[1];
        Assert.Equal("Podnožje", Text((Paragraph)footer.Blocks[0]));
        Assert.Equal(HorizontalAlignment.Right, pageNumber.ParagraphFormat.Alignment);
        Assert.Equal(2, pageNumber.Inlines.OfType<Field>().Count());
        Assert.Equal("Strana  od ", Text(pageNumber));

        var body = section.Blocks.Cast<Paragraph>().ToList();
        Assert.IsType<Hyperlink>(body[^2].Inlines.Single());
        Assert.Equal("Sajt", Text(body[^2]));
        Assert.Equal("\f\r\n", body[^1].Content.ToString());
    }

    [Fact]
    public void Images_take_their_size_from_the_file()
    {
        var path = Path.Combine(Path.GetTempPath(), $"gb-{Guid.NewGuid():N}.png");
        // An 8 x 4 pixel greyscale PNG.
        File.WriteAllBytes(path, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAECAAAAACWpiEsAAAAC0lEQVR4nGNgIAwAACQAAbZm3wQAAAAASUVORK5CYII="));
        try
        {
            var h = NewDoc();
            // The first picture joins the Slika paragraph, and the second gets a paragraph of its
            // own; with only the width given, its height stays the file's 3 points.
            h.Write("Slika: ").AddImage(path).AddImage(path, width: 100, addToNewParagraph: true);
            var pictures = Paragraphs(h).SelectMany(p => p.Inlines.OfType<Picture>()).ToList();
            // The asserted 6 × 3 points are the file's 8 × 4 pixels times 0.75.
            Assert.Equal((6d, 3d), (pictures[0].Layout.Size.Width, pictures[0].Layout.Size.Height));
            Assert.Equal((100d, 3d), (pictures[1].Layout.Size.Width, pictures[1].Layout.Size.Height));
            Assert.Equal("Slika: ", Text(Paragraphs(h)[0]));

            var table = h.CreateTableWithRowsAndColumns(1, 2);
            // With only a height given, the picture joins cell 0's text paragraph; with 50 × 40
            // and true as the last argument, it is the only inline of cell 1's single paragraph.
            table.SetCellAsString(0, 0, "tekst").AddImageToCell(0, 0, path, height: 30).AddImageToCell(0, 1, path, 50, 40, true);
            var cell0 = table.GetRow(0).Cells[0];
            // GetCellData returns only the text, paragraph mark included.
            Assert.Equal("tekst\r\n", table.GetCellData(0, 0));
            Assert.Equal(30, ((Paragraph)cell0.Blocks[0]).Inlines.OfType<Picture>().Single().Layout.Size.Height);
            var cellPicture = (Picture)((Paragraph)table.GetRow(0).Cells[1].Blocks.Single()).Inlines.Single();
            Assert.Equal((50d, 40d), (cellPicture.Layout.Size.Width, cellPicture.Layout.Size.Height));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void CloneDocument_gives_an_independent_copy()
    {
        var h = NewDoc();
        h.AddHeading("Glava").WriteLine("Sadržaj");
        h.AddTableToNewParagraph(h.CreateTableFromDescription("| x | y |").GetTable());

        // The clone is changed in its text and in a table cell, while the source keeps both as
        // they were.
        var clone = h.CloneDocument();
        clone.FindAndReplaceText("Sadržaj", "Izmenjeno");
        clone.FindTableInChapter(1, 1).SetCellAsString(0, 0, "z");

        Assert.Equal("Glava", clone.GetHeadingByNumber(1));
        Assert.Equal("Izmenjeno", clone.GetContentByHeadingNumber(1).Split(Environment.NewLine)[0]);
        Assert.Equal("Sadržaj", h.GetContentByHeadingNumber(1).Split(Environment.NewLine)[0]);
        Assert.Equal("x\r\n", h.FindTableInChapter(1, 1).GetCellData(0, 0));
        var styles = clone.GetDocument().Styles;
        // The clone's styles link to each other: its Heading 1 is based on its own Normal, and its
        // heading paragraph uses its own Heading 1.
        Assert.Same(styles["Normal"], styles["Heading 1"].BaseStyle);
        Assert.Same(styles["Heading 1"], Paragraphs(clone).First().ParagraphFormat.Style);
        clone.AddHeader("Zaglavlje kopije");
        // The source never had a header, so the clone's first AddHeader creates its only
        // headers-footers entry.
        Assert.Single(clone.GetSectionByNumber(1).HeadersFooters);
    }
}
