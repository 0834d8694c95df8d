/*
 * Covers loading PDF and plain text as paragraphs, the page numbers of headings, rendering a page
 * to PNG, the table of contents, and field updates. Each test instance gets its own temp
 * directory, which Dispose deletes. Texts returns the texts of all paragraphs passing a predicate,
 * without their trailing break.
 */
using csExportDocx;
using GemBox.Document;
using UglyToad.PdfPig.Core;
using PageSize = UglyToad.PdfPig.Content.PageSize;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace csExportDocx.Tests;

public class PagesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test writes into its own directory.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("pages").FullName;

    public PagesTests() => DocumentHelper.SetLicense("FREE-LIMITED-KEY");

    public void Dispose() => Directory.Delete(dir, true);

    static string[] Texts(DocumentHelper helper, Func<Element, bool> where) =>
        helper.GetDocument().GetChildElements(true, ElementType.Paragraph).Where(where)
            .Select(p => ((Paragraph)p).Content.ToString().TrimEnd('\r', '\n')).ToArray();

    [Fact]
    public void LoadPdf_TakesEachTextLineOfEveryPageAsParagraph()
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var page = builder.AddPage(PageSize.A4);
        // PDF y grows upward, so the line at 750 lies above the one at 730 and must come first.
        page.AddText("Prvi red teksta", 12, new PdfPoint(72, 750), font);
        page.AddText("Drugi red", 12, new PdfPoint(72, 730), font);
        // The second page's line must follow the first page's lines in document order.
        builder.AddPage(PageSize.A4).AddText("Druga strana", 12, new PdfPoint(72, 750), font);
        var path = Path.Combine(dir, "ulaz.pdf");
        File.WriteAllBytes(path, builder.Build());

        var helper = DocumentHelper.Load(path, DocumentHelper.CreateDocumentModel().NewPdfLoadOptions());

        Assert.Equal(["Prvi red teksta", "Drugi red", "Druga strana"], Texts(helper, _ => true));
    }

    [Fact]
    public void LoadTxt_TakesEachLineAsParagraph()
    {
        var path = Path.Combine(dir, "ulaz.txt");
        // CRLF and LF endings are mixed; the blank line stays as an empty paragraph, and the final
        // newline adds none.
        File.WriteAllText(path, "Prvi red\r\n\r\nTreći red\n");

        var helper = DocumentHelper.Load(path, DocumentHelper.CreateDocumentModel().NewTxtLoadOptions());

        Assert.Equal(["Prvi red", "", "Treći red"], Texts(helper, _ => true));
    }

    [Fact]
    public void GetPageNumberOfHeading_CountsPageBreaksAndNewSections()
    {
        // Heading 1 is on page 1, the page break puts heading 2 on page 2, and the new section
        // starts page 3 for heading 3.
        var helper = DocumentHelper.CreateDocumentModel()
            .AddHeading("Uvod").AddPageBreak().AddHeading("Drugo")
            .AddNewSection().AddHeading("Treće");
        helper.AddTextToNewParagraph("Tekst");
        // Added straight into section 2's blocks, so heading 4 follows a paragraph with
        // PageBreakBefore, which the counter must also treat as a new page.
        helper.GetDocument().Sections[1].Blocks.Add(
            new Paragraph(helper.GetDocument(), "x") { ParagraphFormat = { PageBreakBefore = true } });
        helper.AddHeading("Četvrto");

        Assert.Equal(1, helper.GetPageNumberOfHeading(1));
        Assert.Equal(2, helper.GetPageNumberOfHeading(2));
        Assert.Equal(3, helper.GetPageNumberOfHeading(3));
        Assert.Equal(4, helper.GetPageNumberOfHeading(4));
        // A heading number past the last heading gives -1 rather than throwing.
        Assert.Equal(-1, helper.GetPageNumberOfHeading(5));
        Assert.Equal(-1, helper.GetPageNumberOfHeading(1, 2));
    }

    [Fact]
    public void SavePageAsPng_WritesBlankPageOfPageSize_AndRejectsPageOutOfRange()
    {
        var helper = DocumentHelper.CreateDocumentModel(orientation: 1).AddHeading("Naslov");
        var path = Path.Combine(dir, "strana.png");

        helper.SavePageAsPng(0, path);

        var png = File.ReadAllBytes(path);
        // The first four bytes of the PNG signature.
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]);
        // The IHDR width and height sit big-endian at offsets 16 and 20; width above height
        // matches the landscape page.
        Assert.Equal(1123, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(794, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        // Page indices are zero-based, so this one-page document accepts only 0.
        Assert.Throws<ArgumentOutOfRangeException>(() => helper.SavePageAsPng(1, path));
        Assert.Throws<ArgumentOutOfRangeException>(() => helper.SavePageAsPng(-1, path));
    }

    [Fact]
    public void TableOfContents_ListsHeadingsWithPages_AndUpdateAddsLaterOnes()
    {
        var helper = DocumentHelper.CreateDocumentModel()
            .AddHeading("Prvi").AddHeading("Pod", 2).AddPageBreak().AddHeading("Drugi");
        // Contents entries are the paragraphs placed inside the TableOfEntries element.
        Func<Element, bool> inToc = p => p.Parent is TableOfEntries;

        helper.AddTableOfContents();
        // Each entry is the heading text, a tab and its page; the level-2 heading is listed too,
        // and the page break moves "Drugi" to page 2.
        Assert.Equal(["Prvi\t1", "Pod\t1", "Drugi\t2"], Texts(helper, inToc));

        // A heading added after the contents appears only once UpdateTableOfContents rebuilds it.
        helper.AddHeading("Treći").UpdateTableOfContents();
        Assert.Equal(["Prvi\t1", "Pod\t1", "Drugi\t2", "Treći\t2"], Texts(helper, inToc));
    }

    [Fact]
    public void UpdateAllFields_FillsPageNumberAndPageCount()
    {
        var helper = DocumentHelper.CreateDocumentModel()
            .AddHeading("Prvi").AddPageBreak().AddHeading("Drugi").AddPageNumber(1, "Strana {0} od {1}");

        helper.UpdateAllFields();

        // The footer holds the only header or footer paragraph, and after the update its two
        // fields read page 1 of 2.
        Assert.Equal(["Strana 1 od 2"], Texts(helper, p => p.Parent is HeaderFooter));
    }
}
