// Stand-in for GemBox.Document's PDF format, written from the callers. Loading hands the PDF to
// PdfPig and takes each text line (words sharing a baseline, left to right) as a paragraph; the
// first line of every page after the first starts a new page. Saving is not supported.
using UglyToad.PdfPig;

namespace GemBox.Document;

internal static class PdfFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options)
    {
        var document = new DocumentModel();
        var section = new Section(document);
        document.Sections.Add(section);
        using var pdf = PdfDocument.Open(stream);
        foreach (var page in pdf.GetPages())
        {
            var lines = page.GetWords()
                .GroupBy(w => Math.Round(w.Letters[0].StartBaseLine.Y))
                .OrderByDescending(g => g.Key)
                .Select(g => string.Join(" ", g.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text)));
            bool first = true;
            foreach (var line in lines)
            {
                var paragraph = new Paragraph(document, line);
                paragraph.ParagraphFormat.PageBreakBefore = first && page.Number > 1;
                section.Blocks.Add(paragraph);
                first = false;
            }
        }
        return document;
    }

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving PDF is not supported yet.");
}
