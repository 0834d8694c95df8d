// Stand-in for GemBox.Document's content ranges, written from the callers. A range is either
// the whole content of an element (a paragraph, a table cell) or a span of a paragraph's text,
// given by character offsets into the text of its inlines. Loading text into a range splits
// the runs at its ends, removes the inlines inside and puts one run with the new text there.
namespace GemBox.Document;

public sealed class ContentRange
{
    readonly Element owner;
    readonly int start, end; // offsets into the paragraph's text; end < 0: the whole element

    internal ContentRange(Element owner, int start = 0, int end = -1)
    {
        this.owner = owner;
        this.start = start;
        this.end = end;
    }

    // The whole content of a paragraph ends with its paragraph break ("\r\n").
    public override string ToString() =>
        end < 0 ? owner.GetText() : ((Paragraph)owner).InlineText[start..end];

    public ContentPosition Start =>
        new(owner as Paragraph ?? owner.Descendants().OfType<Paragraph>().FirstOrDefault(), end < 0 ? 0 : start);

    // Every occurrence of the text (case-sensitive), in document order.
    public IEnumerable<ContentRange> Find(string text)
    {
        var found = new List<ContentRange>();
        if (string.IsNullOrEmpty(text)) return found;
        var paragraphs = owner is Paragraph p ? [p] : owner.Descendants().OfType<Paragraph>();
        foreach (var paragraph in paragraphs)
        {
            string s = paragraph.InlineText;
            int from = paragraph == owner && end >= 0 ? start : 0, to = paragraph == owner && end >= 0 ? end : s.Length;
            for (int i = s.IndexOf(text, from, StringComparison.Ordinal); i >= 0 && i + text.Length <= to;
                 i = s.IndexOf(text, i + text.Length, StringComparison.Ordinal))
                found.Add(new ContentRange(paragraph, i, i + text.Length));
        }
        return found;
    }

    // Replaces the range's content with the text and gives the range of the new text.
    public ContentRange LoadText(string text)
    {
        switch (owner)
        {
            case Paragraph p:
                return p.Replace(end < 0 ? 0 : start, end < 0 ? p.InlineText.Length : end, text);
            case Tables.TableCell cell:
                cell.Blocks.Clear();
                var paragraph = new Paragraph(cell.Document, text);
                cell.Blocks.Add(paragraph);
                return paragraph.Content;
            default:
                throw new NotSupportedException();
        }
    }
}

public sealed class ContentPosition
{
    readonly Paragraph paragraph;
    readonly int offset;

    internal ContentPosition(Paragraph paragraph, int offset)
    {
        this.paragraph = paragraph;
        this.offset = offset;
    }

    // Inserts the text at the position.
    public ContentRange LoadText(string text) =>
        (paragraph ?? throw new InvalidOperationException("No paragraph to insert text into.")).Replace(offset, offset, text);
}
