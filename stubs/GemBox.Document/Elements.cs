// Stand-in for GemBox.Document's element tree (Element, collections, Section, HeaderFooter,
// Block, Paragraph), written from the callers. Each element knows its Document and Parent;
// a block also knows the collection it sits in.
using System.Collections;

namespace GemBox.Document;

public abstract class Element
{
    internal Element(DocumentModel document) => Document = document;

    public DocumentModel Document { get; }
    public Element Parent { get; internal set; }
    internal object Collection { get; set; }

    /// <summary>
    /// This is internal here. GemBox exposes an element's kind as the public ElementType property.
    /// </summary>
    internal abstract ElementType Type { get; }
    internal virtual IEnumerable<Element> Children => [];

    // All descendants, depth first, in document order.
    internal IEnumerable<Element> Descendants() =>
        Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));

    // Plain text as ContentRange.ToString gives it.
    internal virtual string GetText() => string.Concat(Children.Select(c => c.GetText()));

    /// <summary>
    /// Copies are made only through DocumentModel.Import and DocumentModel.Clone in this stub.
    /// GemBox elements also have a public Clone(bool) for copies within one document.
    /// </summary>
    internal abstract Element CloneTo(DocumentModel target, bool deep);

    // A style used in another document is taken over (by name) into the target.
    internal T MapStyle<T>(DocumentModel target, T style) where T : Style =>
        style == null || target == Document ? style : (T)target.Styles.Import(style);
}

public class ElementCollection<T> : IEnumerable<T> where T : Element
{
    readonly List<T> items = new();
    readonly Element owner;

    internal ElementCollection(Element owner) => this.owner = owner;

    public int Count => items.Count;
    public T this[int index] => items[index];

    public void Add(T item) => Insert(items.Count, item);

    public void Insert(int index, T item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // As in GemBox, an element of another document has to be imported first.
        if (owner != null && item.Document != owner.Document)
            throw new InvalidOperationException("The element belongs to another document; use DocumentModel.Import.");
        items.Insert(index, item);
        item.Parent = owner;
        item.Collection = this;
    }

    public void RemoveAt(int index)
    {
        Detach(items[index]);
        items.RemoveAt(index);
    }

    public bool Remove(T item)
    {
        if (!items.Remove(item)) return false;
        Detach(item);
        return true;
    }

    public void Clear()
    {
        foreach (var item in items) Detach(item);
        items.Clear();
    }

    public bool Contains(T item) => items.Contains(item);
    public int IndexOf(T item) => items.IndexOf(item);

    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    static void Detach(T item)
    {
        item.Parent = null;
        item.Collection = null;
    }

    internal void AddClonesOf(IEnumerable<T> source, DocumentModel target)
    {
        foreach (var item in source) Add((T)item.CloneTo(target, true));
    }
}

public sealed class SectionCollection : ElementCollection<Section> { internal SectionCollection() : base(null) { } }
public sealed class BlockCollection : ElementCollection<Block> { internal BlockCollection(Element owner) : base(owner) { } }
public sealed class InlineCollection : ElementCollection<Inline> { internal InlineCollection(Element owner) : base(owner) { } }
public sealed class HeaderFooterCollection : ElementCollection<HeaderFooter>
{
    internal HeaderFooterCollection(Element owner) : base(owner) { }

    // A section has one header or footer of each type: as in GemBox, adding a second one (or the
    // one already there) throws.
    public new void Add(HeaderFooter item)
    {
        if (this.Any(h => h.HeaderFooterType == item.HeaderFooterType))
            throw new InvalidOperationException($"The section already has a {item.HeaderFooterType} header or footer.");
        base.Add(item);
    }
}

public sealed class Section : Element
{
    public Section(DocumentModel document) : base(document)
    {
        Blocks = new BlockCollection(this);
        HeadersFooters = new HeaderFooterCollection(this);
    }

    public BlockCollection Blocks { get; }
    public HeaderFooterCollection HeadersFooters { get; }
    public PageSetup PageSetup { get; private set; } = new();

    internal override ElementType Type => ElementType.Section;
    // Headers and footers come first, so text under the last heading ends with the body.
    internal override IEnumerable<Element> Children => HeadersFooters.Cast<Element>().Concat(Blocks);

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var s = new Section(target) { PageSetup = PageSetup.Clone() };
        if (deep)
        {
            s.HeadersFooters.AddClonesOf(HeadersFooters, target);
            s.Blocks.AddClonesOf(Blocks, target);
        }
        return s;
    }
}

public sealed class PageSetup
{
    PaperType paperType = PaperType.A4;
    Orientation orientation = Orientation.Portrait;

    // Page width and height in points, for the paper type and orientation.
    public double PageWidth { get; set; } = 595.3;
    public double PageHeight { get; set; } = 841.9;
    public PageMargins PageMargins { get; private set; } = new();
    public TextColumnCollection TextColumns { get; set; } = new(1);

    public PaperType PaperType
    {
        get => paperType;
        set
        {
            var (w, h) = value switch
            {
                PaperType.Letter => (612, 792),
                PaperType.Legal => (612, 1008),
                PaperType.Executive => (522, 756),
                PaperType.A3 => (841.9, 1190.55),
                PaperType.A4 => (595.3, 841.9),
                PaperType.A5 => (419.55, 595.3),
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
            paperType = value;
            (PageWidth, PageHeight) = orientation == Orientation.Landscape ? (h, w) : (w, h);
        }
    }

    public Orientation Orientation
    {
        get => orientation;
        set
        {
            if ((value == Orientation.Landscape) != (PageWidth > PageHeight))
                (PageWidth, PageHeight) = (PageHeight, PageWidth);
            orientation = value;
        }
    }

    internal PageSetup Clone()
    {
        var c = (PageSetup)MemberwiseClone();
        c.PageMargins = PageMargins.Clone();
        return c;
    }
}

public sealed class PageMargins
{
    public double Top { get; set; } = 72;
    public double Bottom { get; set; } = 72;
    public double Left { get; set; } = 72;
    public double Right { get; set; } = 72;

    internal PageMargins Clone() => (PageMargins)MemberwiseClone();
}

public sealed class TextColumnCollection
{
    public TextColumnCollection(int columnCount)
    {
        if (columnCount < 1) throw new ArgumentOutOfRangeException(nameof(columnCount));
        Count = columnCount;
    }

    internal int Count { get; }
}

public sealed class HeaderFooter : Element
{
    public HeaderFooter(DocumentModel document, HeaderFooterType headerFooterType) : base(document)
    {
        HeaderFooterType = headerFooterType;
        Blocks = new BlockCollection(this);
    }

    public HeaderFooterType HeaderFooterType { get; }
    public BlockCollection Blocks { get; }

    internal override ElementType Type => ElementType.HeaderFooter;
    internal override IEnumerable<Element> Children => Blocks;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var h = new HeaderFooter(target, HeaderFooterType);
        if (deep) h.Blocks.AddClonesOf(Blocks, target);
        return h;
    }
}

public abstract class Block : Element
{
    internal Block(DocumentModel document) : base(document) { }

    public BlockCollection ParentCollection => Collection as BlockCollection;
}

public sealed class Paragraph : Block
{
    public Paragraph(DocumentModel document) : base(document) => Inlines = new InlineCollection(this);

    public Paragraph(DocumentModel document, string text) : this(document)
    {
        if (!string.IsNullOrEmpty(text)) Inlines.Add(new Run(document, text));
    }

    public InlineCollection Inlines { get; }
    public ParagraphFormat ParagraphFormat { get; set; } = new();
    public CharacterFormat CharacterFormatForParagraphMark { get; private set; } = new();
    public ListFormat ListFormat { get; private set; } = new();
    public ContentRange Content => new(this);

    internal override ElementType Type => ElementType.Paragraph;
    internal override IEnumerable<Element> Children => Inlines;
    internal override string GetText() => InlineText + "\r\n";
    internal string InlineText => base.GetText();

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var p = new Paragraph(target)
        {
            ParagraphFormat = ParagraphFormat.Clone(),
            CharacterFormatForParagraphMark = CharacterFormatForParagraphMark.Clone(),
            ListFormat = ListFormat.Clone()
        };
        p.ParagraphFormat.Style = MapStyle(target, ParagraphFormat.Style);
        if (deep) p.Inlines.AddClonesOf(Inlines, target);
        return p;
    }

    // Replaces the text between two offsets of InlineText; the new run takes the format of the
    // first run it replaces (or of a neighbouring run).
    internal ContentRange Replace(int start, int end, string text)
    {
        int first = SplitAt(start), last = SplitAt(end);
        var format = (Inlines.Skip(first).FirstOrDefault() as Run ?? Inlines.Take(first).LastOrDefault() as Run)?.CharacterFormat;
        for (int i = last - 1; i >= first; i--) Inlines.RemoveAt(i);
        if (!string.IsNullOrEmpty(text))
            Inlines.Insert(first, new Run(Document, text) { CharacterFormat = format?.Clone() ?? new CharacterFormat() });
        return new ContentRange(this, start, start + (text?.Length ?? 0));
    }

    // Index of the inline that starts at the offset, splitting a run if the offset falls inside it.
    int SplitAt(int offset)
    {
        int pos = 0;
        for (int i = 0; i < Inlines.Count; i++)
        {
            var inline = Inlines[i];
            int len = inline.GetText().Length;
            if (offset <= pos) return i;
            if (offset < pos + len)
            {
                if (inline is not Run run) return i;
                int k = offset - pos;
                Inlines.Insert(i + 1, new Run(Document, run.Text[k..]) { CharacterFormat = run.CharacterFormat.Clone() });
                run.Text = run.Text[..k];
                return i + 1;
            }
            pos += len;
        }
        return Inlines.Count;
    }
}
