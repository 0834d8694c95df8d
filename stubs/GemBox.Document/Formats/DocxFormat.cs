// Stand-in for GemBox.Document's DOCX format, written from the callers: DocxWriter and
// DocxReader hand the work to DocumentFormat.OpenXml.
namespace GemBox.Document;

internal static class DocxFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) => DocxReader.Load(stream);

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) => DocxWriter.Save(document, stream);
}
