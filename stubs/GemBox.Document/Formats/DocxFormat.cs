// Stand-in for GemBox.Document's DOCX format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class DocxFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) =>
        throw new NotSupportedException("Loading DOCX is not supported yet.");

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving DOCX is not supported yet.");
}
