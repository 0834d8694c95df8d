// Stand-in for GemBox.Document's plain-text format, written from the callers. Loading takes each
// line of the text (UTF-8 unless a byte order mark says otherwise) as a paragraph. Saving is not
// supported.
namespace GemBox.Document;

internal static class TxtFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options)
    {
        var document = new DocumentModel();
        var section = new Section(document);
        document.Sections.Add(section);
        using var reader = new StreamReader(stream, leaveOpen: true);
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            section.Blocks.Add(new Paragraph(document, line));
        return document;
    }

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving plain-text is not supported yet.");
}
