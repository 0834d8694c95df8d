// Stand-in for GemBox.Document's plain-text format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class TxtFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) =>
        throw new NotSupportedException("Loading plain-text is not supported yet.");

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving plain-text is not supported yet.");
}
