// Stand-in for GemBox.Document's HTML format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class HtmlFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) =>
        throw new NotSupportedException("Loading HTML is not supported yet.");

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving HTML is not supported yet.");
}
