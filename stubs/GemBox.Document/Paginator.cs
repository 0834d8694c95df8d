// Stand-in for GemBox.Document's paginator (pages of a laid-out document), written from the
// callers.
namespace GemBox.Document;

public sealed class PaginatorOptions
{
    public bool UpdateFields { get; init; }
}

public sealed class DocumentModelPaginator
{
    internal DocumentModelPaginator(IReadOnlyList<DocumentModelPage> pages) => Pages = pages;

    public IReadOnlyList<DocumentModelPage> Pages { get; }
}

public sealed class DocumentModelPage
{
    // Layout of each element placed on this page.
    internal Dictionary<Element, object> Layouts { get; } = new();

    public object GetElementLayout(Element element) => Layouts.GetValueOrDefault(element);
}

public sealed partial class DocumentModel
{
    public DocumentModelPaginator GetPaginator(PaginatorOptions options) =>
        throw new NotSupportedException("Pagination is not supported yet.");
}
