/*
 * Builds a landscape document through DocumentHelper with a header, a page-number footer,
 * formatted runs, two tables and an image. It saves the document as DOCX, loads it back and checks
 * both the helper's chapter queries and the raw GemBox model. The image and the saved file share
 * one temp directory.
 */
using Xunit;
using GemBox.Document;

namespace csExportDocx.Tests;

public class DocxTests
{
    // 1x1 PNG.
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

    [Fact]
    public void SavedDocxLoadsBackWithHeadingsContentAndTables()
    {
        DocumentHelper.SetLicense("FREE-LIMITED-KEY");
        var dir = Directory.CreateTempSubdirectory().FullName;
        var png = Path.Combine(dir, "slika.png");
        File.WriteAllBytes(png, Convert.FromBase64String(Png));
        // The assertions below expect orientation 1 to come back as Landscape, with page width
        // above height.
        var h = DocumentHelper.CreateDocumentModel(orientation: 1);
        h.AddHeader("Zaglavlje").AddPageNumber(1, "Strana {0} od {1}");
        h.AddHeading("Uvod").Write("Podebljan ", bold: true).Write("kurziv", italic: true, textColor: "#FF0000");
        // The two pipe rows become a table inside chapter 1, so its cell texts follow the
        // heading's text in that chapter's content.
        h.AddTableToNewParagraph(h.CreateTableFromDescription("| Naziv | Iznos |\n| Jabuke | 10 |").GetTable());
        h.AddHeading("Podaci");
        h.AddTableToNewParagraph(h.JsonToDataTable("[{\"artikal\":\"Kruške\",\"kolicina\":5}]").CreateDocumentTable().GetTable());
        h.AddImage(png, 30, 20, addToNewParagraph: true);
        var path = Path.Combine(dir, "izvestaj.docx");
        h.Save(path);

        var loaded = DocumentHelper.Load(path, h.CreateDocxLoadOptions());
        Assert.Equal("Podaci", loaded.GetHeadingByNumber(2));
        Assert.Equal(string.Join(Environment.NewLine, "Podebljan kurziv", "Naziv", "Iznos", "Jabuke", "10"), loaded.GetContentByHeadingNumber(1));
        // Each cell reads back as its text plus the paragraph end "\r\n", and row 1 holds the JSON
        // object's values.
        Assert.Equal("[\"Kruške\\r\\n\",\"5\\r\\n\"]", loaded.FindTableInChapter(2, 1).GetRowData(1));
        // Chapter 2 holds one table, so asking for a second one gives null rather than an
        // exception.
        Assert.Null(loaded.FindTableInChapter(2, 2));
        var doc = loaded.GetDocument();
        var section = doc.Sections[0];
        Assert.Equal(Orientation.Landscape, section.PageSetup.Orientation);
        Assert.True(section.PageSetup.PageWidth > section.PageSetup.PageHeight);
        var text = doc.GetChildElements(true, ElementType.Paragraph).Cast<Paragraph>().Single(p => p.Content.ToString().StartsWith("Podebljan"));
        var runs = text.Inlines.OfType<Run>().ToList();
        Assert.True(runs[0].CharacterFormat.Bold);
        Assert.True(runs[1].CharacterFormat.Italic);
        Assert.Equal(new Color(255, 0, 0), runs[1].CharacterFormat.FontColor);
        var footer = section.HeadersFooters.Single(f => f.HeaderFooterType == HeaderFooterType.FooterDefault);
        // The two placeholders of the page-number format each become a field in the first footer
        // paragraph.
        Assert.Equal(2, ((Paragraph)footer.Blocks[0]).Inlines.OfType<Field>().Count());
        var picture = (Picture)doc.GetChildElements(true, ElementType.Picture).Single();
        // Width is compared to one decimal place, so the 30 given to AddImage must survive the
        // save and load within that precision.
        Assert.Equal(30, picture.Layout.Size.Width, 1);
    }
}
