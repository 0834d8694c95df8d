/*
 * Exercises the helper's import of HTML, Markdown and RTF, and its export of one chapter to RTF or
 * HTML. Imported content is inspected block by block in the GemBox model, and Text flattens
 * inlines to a string. Exports are checked as text, and the RTF is also loaded back through
 * GemBox.
 */
using System.Text;
using csExportDocx;
using GemBox.Document;
using GemBox.Document.Tables;
using Xunit;

namespace csExportDocx.Tests;

public class HtmlRtfTests
{
    public HtmlRtfTests() => DocumentHelper.SetLicense("FREE-LIMITED-KEY");

    // The text of some inlines, read through a scratch paragraph.
    static string Text(IEnumerable<Inline> inlines)
    {
        var document = new DocumentModel();
        var paragraph = new Paragraph(document);
        // Inlines that belong to another document must be imported, here as deep clones, before
        // they can join this paragraph.
        foreach (var inline in inlines) paragraph.Inlines.Add(document.Import(inline, true));
        // Paragraph content ends with the paragraph break, which is trimmed so that comparisons
        // see only the runs.
        return paragraph.Content.ToString().TrimEnd('\r', '\n');
    }

    /// <summary>
    /// Three chapters, each a heading followed by one text paragraph, used by the chapter-export
    /// tests.
    /// </summary>
    static DocumentHelper ThreeChapters()
    {
        var helper = DocumentHelper.CreateDocumentModel();
        for (int i = 1; i <= 3; i++) helper.AddHeading($"Poglavlje {i}").AddTextToNewParagraph($"Tekst {i}");
        return helper;
    }

    [Fact]
    public void InsertMarkdownAsHtml_AddsHeadingListTableFormattedTextAndCode()
    {
        var helper = DocumentHelper.CreateDocumentModel();
        helper.InsertMarkdownAsHtml("# Naslov\n\n- jedan\n- dva\n\n| A | B |\n|---|---|\n| 1 | 2 |\n\n" +
            "Tekst **podebljan** i *kurziv*.\n\n```\nvar x = 1;\nvar y = 2;\n```\n");

        // Blocks are read by position: heading 0, list items 1 and 2, table 3, text 4, code 5.
        var blocks = helper.GetDocument().Sections[0].Blocks.ToList();
        var paragraphs = blocks.OfType<Paragraph>().ToList();
        Assert.Equal("Heading 1", paragraphs[0].ParagraphFormat.Style.Name);
        Assert.Equal("Naslov", Text(paragraphs[0].Inlines));
        // List items are picked out by having a list style, whatever their paragraph style.
        Assert.Equal(["jedan", "dva"], paragraphs.Where(p => p.ListFormat.Style != null).Select(p => Text(p.Inlines)));
        var table = Assert.IsType<Table>(blocks[3]);
        // Markdown tables get the same table style that the helper gives its own tables.
        Assert.Equal("VfpGridTable4Accent3", table.TableFormat.Style.Name);
        Assert.Equal(["A", "B", "1", "2"], table.Rows.SelectMany(r => r.Cells).Select(c => c.Content.ToString().TrimEnd()));
        var text = (Paragraph)blocks[4];
        Assert.Equal("Tekst podebljan i kurziv.", Text(text.Inlines));
        Assert.Equal("podebljan", Text(text.Inlines.OfType<Run>().Where(r => r.CharacterFormat.Bold)));
        Assert.Equal("kurziv", Text(text.Inlines.OfType<Run>().Where(r => r.CharacterFormat.Italic)));
        var code = (Paragraph)blocks[5];
        Assert.Equal("Code", code.ParagraphFormat.Style.Name);
        // Both code lines stay in one Code paragraph, joined by a line break instead of being
        // split into paragraphs.
        Assert.Equal("var x = 1;\nvar y = 2;", Text(code.Inlines));
    }

    [Fact]
    public void InsertMarkdownAsHtml_AppliesTheCssFileRules()
    {
        string css = Path.GetTempFileName();
        // The CSS mixes a comment, a newline and a selector list; the p rule must reach every run
        // and the strong rule only the bold word.
        File.WriteAllText(css, "/* boje */ strong { color: #FF0000; }\np, .x { font-style: italic; }");
        var helper = DocumentHelper.CreateDocumentModel();
        helper.InsertMarkdownAsHtml("Tekst **crveno**.", css);
        // The file is deleted right after the insert, so its rules must already be read by
        // InsertMarkdownAsHtml.
        File.Delete(css);

        var runs = helper.GetDocument().Sections[0].Blocks.OfType<Paragraph>().Single().Inlines.OfType<Run>().ToList();
        Assert.All(runs, r => Assert.True(r.CharacterFormat.Italic));
        Assert.Equal("crveno", Text(runs.Where(r => r.CharacterFormat.FontColor == new Color(255, 0, 0))));
    }

    [Fact]
    public void AddHtmlToNewParagraph_GivesCurrentStyleAndKeepsAlignmentBreaksAndLinks()
    {
        // The style is set before the insert, and the paragraph made from the HTML must take that
        // style.
        var helper = DocumentHelper.CreateDocumentModel().SetCurrentStyleByName("Citat", true);
        helper.AddHtmlToNewParagraph("<div style=\"text-align:center\">Prvi<br>drugi <a href=\"https://x.rs\">link</a></div>");

        var paragraph = helper.GetDocument().Sections[0].Blocks.OfType<Paragraph>().Single();
        Assert.Equal("Citat", paragraph.ParagraphFormat.Style.Name);
        Assert.Equal(HorizontalAlignment.Center, paragraph.ParagraphFormat.Alignment);
        // The br tag becomes a line break inside the single paragraph, and the anchor stays a
        // Hyperlink as the last inline.
        Assert.Equal("Prvi\ndrugi link", Text(paragraph.Inlines));
        Assert.IsType<Hyperlink>(paragraph.Inlines.Last());
    }

    [Fact]
    public void AddRtfTextToNewParagraph_AddsTextWithBoldRuns()
    {
        var helper = DocumentHelper.CreateDocumentModel();
        // The \'e8 escape is read under the declared code page 1250 and must give the accented
        // letter in the expected text; \b and \b0 bracket the bold run.
        helper.AddRtfTextToNewParagraph(@"{\rtf1\ansi\ansicpg1250\deff0{\fonttbl{\f0 Arial;}}\pard Obi\'e8no \b podebljano\b0  kraj\par}");

        var paragraph = helper.GetDocument().Sections[0].Blocks.OfType<Paragraph>().Single();
        Assert.Equal("Obično podebljano kraj", Text(paragraph.Inlines));
        Assert.Equal("podebljano", Text(paragraph.Inlines.OfType<Run>().Where(r => r.CharacterFormat.Bold)));
    }

    [Fact]
    public void ExportHeadingContentToRtf_HoldsOnlyTheChosenChapter()
    {
        var rtf = ThreeChapters().ExportHeadingContentToRtf(2);

        Assert.StartsWith(@"{\rtf1", rtf);
        // The chapter heading keeps its outline level in the RTF output.
        Assert.Contains(@"\outlinelevel0", rtf);
        // The string is turned into UTF-8 bytes only to hand GemBox a stream.
        var back = DocumentModel.Load(new MemoryStream(Encoding.UTF8.GetBytes(rtf)), new RtfLoadOptions());
        // Empty paragraphs are dropped, so only the chapter's heading and its text must remain.
        var texts = back.Sections[0].Blocks.OfType<Paragraph>().Select(p => p.Content.ToString().TrimEnd()).Where(t => t != "");
        Assert.Equal(["Poglavlje 2", "Tekst 2"], texts);
    }

    [Fact]
    public void ExportHeadingContentToHtml_HoldsOnlyTheChosenChapter()
    {
        var html = ThreeChapters().ExportHeadingContentToHtml(2);

        Assert.Matches("<h1[^>]*>Poglavlje 2</h1>", html);
        Assert.Contains(">Tekst 2</p>", html);
        // No "1<" or "3<" means no text from chapters 1 or 3 ends right before a tag.
        Assert.DoesNotContain("1<", html);
        Assert.DoesNotContain("3<", html);
    }

    [Fact]
    public void ExportHeadingContent_StopsAtTheNextChapterInALaterSection()
    {
        // Chapter 1 lies in section 1, chapter 2's heading in section 2 and its text in section 3;
        // the export of chapter 1 must stop at that heading even though sections follow it.
        var helper = DocumentHelper.CreateDocumentModel();
        helper.AddHeading("Prvo").AddTextToNewParagraph("Tekst prvog poglavlja.").AddNewSection();
        helper.AddHeading("Drugo").AddNewSection().AddTextToNewParagraph("Tekst u trećoj sekciji, drugo poglavlje.");

        var html = helper.ExportHeadingContentToHtml(1);
        Assert.Contains("Tekst prvog poglavlja.", html);
        Assert.DoesNotContain("drugo poglavlje", html);
        // The RTF export must keep the same chapter boundary.
        Assert.DoesNotContain("drugo poglavlje", helper.ExportHeadingContentToRtf(1));
    }
}
