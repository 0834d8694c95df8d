// Stand-in for GemBox.Document's table of contents (TableOfEntries), written from the callers.
// Its entries are paragraphs kept in Entries; Update (re)builds them from the headings.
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

    public void Update() => throw new NotSupportedException("Updating a table of contents is not supported yet.");

    internal override ElementType Type => ElementType.TableOfEntries;
    internal override IEnumerable<Element> Children => Entries;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var t = new TableOfEntries(target, FieldType);
        if (deep) t.Entries.AddClonesOf(Entries, target);
        return t;
    }
}
