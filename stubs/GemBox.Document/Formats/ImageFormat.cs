// Stand-in for GemBox.Document's PNG page image format, written from the callers (not implemented yet).
namespace GemBox.Document;

internal static class ImageFormat
{
    internal static void Save(DocumentModel document, Stream stream, SaveOptions options) =>
        throw new NotSupportedException("Saving PNG page images is not supported yet.");
}
