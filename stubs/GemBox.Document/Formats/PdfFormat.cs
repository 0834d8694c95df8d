// Stand-in for GemBox.Document's PDF format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class PdfFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) =>
        throw new NotSupportedException("Loading PDF is not supported yet.");

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving PDF is not supported yet.");
}
