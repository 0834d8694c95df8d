// Stand-in for GemBox.Document's styles (Style, ParagraphStyle, StyleCollection), written from
// the callers. Styles are kept in a list in the order added and found by their current name
// (ignoring case, as Word does), so renaming a style renames its entry.
using System.Collections;

namespace GemBox.Document;

public abstract class Style
{
    internal Style(string name) => Name = name;

    public string Name { get; set; }
    public Style BaseStyle { get; set; }

    internal abstract Style CloneStyle();

    public static Style CreateStyle(StyleTemplateType template, DocumentModel document) =>
        StyleCollection.Create(template, document);
}

public sealed class ParagraphStyle : Style
{
    public ParagraphStyle(string name) : base(name) { }

    public ParagraphFormat ParagraphFormat { get; set; } = new();
    public CharacterFormat CharacterFormat { get; set; } = new();
    public ListFormat ListFormat { get; private set; } = new();

    internal override Style CloneStyle() => new ParagraphStyle(Name)
    {
        BaseStyle = BaseStyle,
        ParagraphFormat = ParagraphFormat.Clone(),
        CharacterFormat = CharacterFormat.Clone(),
        ListFormat = ListFormat.Clone()
    };
}

public sealed class StyleCollection : IEnumerable<Style>
{
    readonly List<Style> styles = new();
    readonly DocumentModel document;

    internal StyleCollection(DocumentModel document) => this.document = document;

    public Style this[string name] => styles.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    public bool Contains(string name) => this[name] != null;

    public void Add(Style style)
    {
        ArgumentNullException.ThrowIfNull(style);
        if (Contains(style.Name)) throw new ArgumentException($"Style '{style.Name}' already exists.", nameof(style));
        styles.Add(style);
    }

    public Style GetOrAdd(StyleTemplateType template)
    {
        var existing = this[NameOf(template)];
        if (existing != null) return existing;
        var style = Create(template, document);
        Add(style);
        return style;
    }

    public IEnumerator<Style> GetEnumerator() => styles.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // A style from another document: the same-named style here, or a copy added here.
    internal Style Import(Style style)
    {
        if (styles.Contains(style)) return style;
        var existing = this[style.Name];
        if (existing != null && existing.GetType() == style.GetType()) return existing;
        var copy = style.CloneStyle();
        if (copy.BaseStyle != null) copy.BaseStyle = Import(copy.BaseStyle);
        Add(copy);
        return copy;
    }

    /// <summary>
    /// Only Normal, Title, Heading 1 to 9, List Number and List Continue are known here, and any
    /// other template throws. GemBox.Document can create every StyleTemplateType.
    /// </summary>
    static string NameOf(StyleTemplateType t) => t switch
    {
        >= StyleTemplateType.Heading1 and <= StyleTemplateType.Heading9 => $"Heading {t - StyleTemplateType.Heading1 + 1}",
        StyleTemplateType.ListNumber => "List Number",
        StyleTemplateType.ListContinue => "List Continue",
        StyleTemplateType.Normal or StyleTemplateType.Title => t.ToString(),
        _ => throw new ArgumentOutOfRangeException(nameof(t))
    };

    // A built-in paragraph style with Word's usual look, based on Normal.
    internal static ParagraphStyle Create(StyleTemplateType template, DocumentModel document)
    {
        var style = new ParagraphStyle(NameOf(template));
        var pf = style.ParagraphFormat;
        var cf = style.CharacterFormat;
        if (template == StyleTemplateType.Normal)
        {
            cf.FontName = "Calibri";
            cf.Size = 11;
            pf.SpaceAfter = 8;
            pf.LineSpacing = 1.08;
            pf.LineSpacingRule = LineSpacingRule.Multiple;
            return style;
        }
        style.BaseStyle = document.Styles.GetOrAdd(StyleTemplateType.Normal);
        if (template is >= StyleTemplateType.Heading1 and <= StyleTemplateType.Heading9)
        {
            int level = template - StyleTemplateType.Heading1;
            cf.Bold = true;
            cf.Size = level switch { 0 => 16, 1 => 13, 2 => 12, _ => 11 };
            pf.SpaceBefore = level == 0 ? 12 : 2;
            pf.SpaceAfter = 0;
            pf.KeepWithNext = true;
            pf.KeepLinesTogether = true;
            pf.OutlineLevel = level;
        }
        else if (template == StyleTemplateType.Title)
        {
            cf.Size = 28;
            pf.SpaceAfter = 0;
        }
        else
        {
            // List Number and List Continue get only an 18-point left indent here. This stub
            // attaches none of the list numbering that GemBox.Document's built-in List Number
            // style carries.
            pf.LeftIndentation = 18;
        }
        return style;
    }
}
