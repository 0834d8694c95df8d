// Stand-in for GemBox.Document's paginator (pages of a laid-out document), written from the
// callers. Laying out is a renderer's work, so pages break only where the document says so:
// at a page break, before a paragraph with PageBreakBefore and at each new section. A page
// knows the elements on it; headers and footers are on every page of their section. With
// UpdateFields, PAGE fields get the number of the (first) page they are on and NUMPAGES fields
// the page count.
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
    internal DocumentModelPage(PageSetup pageSetup, int number)
    {
        PageSetup = pageSetup;
        Number = number;
    }

    internal PageSetup PageSetup { get; }
    internal int Number { get; }

    // Layout of each element placed on this page (here only the page it is on).
    internal Dictionary<Element, object> Layouts { get; } = new();

    public object GetElementLayout(Element element) => Layouts.GetValueOrDefault(element);
}

public sealed partial class DocumentModel
{
    public DocumentModelPaginator GetPaginator(PaginatorOptions options)
    {
        var pages = new List<DocumentModelPage>();
        foreach (var section in Sections)
        {
            int first = pages.Count;
            var page = NewPage(pages, section);
            foreach (var block in section.Blocks)
            {
                if (block is Paragraph { ParagraphFormat.PageBreakBefore: true } && page.Layouts.Count > 0)
                    page = NewPage(pages, section);
                page.Layouts[block] = page;
                foreach (var element in block.Descendants())
                {
                    page.Layouts[element] = page;
                    if (element is SpecialCharacter { CharacterType: SpecialCharacterType.PageBreak })
                        page = NewPage(pages, section);
                }
            }
            foreach (var p in pages.Skip(first))
                foreach (var element in section.HeadersFooters.SelectMany(h => new Element[] { h }.Concat(h.Descendants())))
                    p.Layouts.TryAdd(element, p);
        }
        if (options.UpdateFields)
            foreach (var field in GetChildElements(true, ElementType.Field).Cast<Field>())
            {
                var number = field.FieldType == FieldType.NumPages ? pages.Count
                    : pages.FirstOrDefault(p => p.Layouts.ContainsKey(field))?.Number;
                if (number != null) field.Result = number.ToString();
            }
        return new DocumentModelPaginator(pages);
    }

    static DocumentModelPage NewPage(List<DocumentModelPage> pages, Section section)
    {
        var page = new DocumentModelPage(section.PageSetup, pages.Count + 1);
        pages.Add(page);
        return page;
    }
}
