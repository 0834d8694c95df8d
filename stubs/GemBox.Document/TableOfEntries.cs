// Stand-in for GemBox.Document's table of contents (TableOfEntries), written from the callers.
// Its entries are paragraphs kept in Entries; Update (re)builds them from the headings: one
// paragraph per "Heading N" paragraph of the document, indented by its level, holding the
// heading's text, a tab and the page number the paginator gives it.
namespace GemBox.Document;

public sealed class TableOfEntries : Block
{
    public TableOfEntries(DocumentModel document, FieldType fieldType) : base(document)
    {
        FieldType = fieldType;
        Entries = new BlockCollection(this);
    }

    internal FieldType FieldType { get; }
    internal BlockCollection Entries { get; }

    public void Update()
    {
        Entries.Clear();
        var pages = Document.GetPaginator(new PaginatorOptions()).Pages;
        foreach (var heading in Document.GetChildElements(true, ElementType.Paragraph).Cast<Paragraph>().ToList())
        {
            var name = heading.ParagraphFormat.Style?.Name ?? "";
            if (!name.StartsWith("Heading ", StringComparison.OrdinalIgnoreCase) ||
                !int.TryParse(name[8..], out int level) || level is < 1 or > 9) continue;
            var page = pages.FirstOrDefault(p => p.GetElementLayout(heading) != null);
            var entry = new Paragraph(Document, $"{heading.InlineText}\t{page?.Number}");
            entry.ParagraphFormat.LeftIndentation = (level - 1) * 11;
            Entries.Add(entry);
        }
    }

    internal override ElementType Type => ElementType.TableOfEntries;
    internal override IEnumerable<Element> Children => Entries;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var t = new TableOfEntries(target, FieldType);
        if (deep) t.Entries.AddClonesOf(Entries, target);
        return t;
    }
}
