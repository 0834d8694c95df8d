// Stand-in for GemBox.Document's RTF format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class RtfFormat
{
    internal static DocumentModel Load(Stream stream, LoadOptions options) =>
        throw new NotSupportedException("Loading RTF is not supported yet.");

    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving RTF is not supported yet.");
}
