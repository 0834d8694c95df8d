// Stand-in for GemBox.Document's licensing (ComponentInfo), written from the callers.
// Only the component's published free key is honoured; in free mode a document that is
// loaded or saved may hold at most 20 paragraphs.
namespace GemBox.Document;

public static class ComponentInfo
{
    const string FreeKey = "FREE-LIMITED-KEY";
    const int FreeParagraphLimit = 20;
    static bool licensed;

    public static void SetLicense(string key)
    {
        if (key != FreeKey) throw new ArgumentException("Invalid license key.", nameof(key));
        licensed = true;
    }

    internal static void EnsureLicensed()
    {
        if (!licensed)
            throw new InvalidOperationException("ComponentInfo.SetLicense must be called before using GemBox.Document.");
    }

    internal static void CheckFreeLimit(DocumentModel document)
    {
        if (document.GetChildElements(true, ElementType.Paragraph).Count() > FreeParagraphLimit)
            throw new InvalidOperationException($"Free version is limited to {FreeParagraphLimit} paragraphs.");
    }
}
