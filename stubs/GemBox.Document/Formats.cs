// Stand-in for GemBox.Document's formats (Color, CharacterFormat, ParagraphFormat, ListFormat),
// written from the callers. A format keeps only the values set on it, so a value left unset can
// later be taken from the style (IsSet tells which).
using System.Runtime.CompilerServices;

namespace GemBox.Document;

public readonly record struct Color
{
    public Color(int r, int g, int b) { R = (byte)r; G = (byte)g; B = (byte)b; IsEmpty = false; }

    internal byte R { get; }
    internal byte G { get; }
    internal byte B { get; }
    internal bool IsEmpty { get; init; }

    public static Color White => new(255, 255, 255);
    public static Color Black => new(0, 0, 0);
    public static Color Empty => new() { IsEmpty = true };
}

// The values set on one format, by property name.
internal sealed class FormatValues
{
    readonly Dictionary<string, object> values = new();

    public T Get<T>(T fallback, [CallerMemberName] string name = null) =>
        values.TryGetValue(name, out var v) ? (T)v : fallback;

    public void Set<T>(T value, [CallerMemberName] string name = null) => values[name] = value;

    public bool IsSet(string name) => values.ContainsKey(name);

    public FormatValues Clone()
    {
        var copy = new FormatValues();
        foreach (var kv in values) copy.values[kv.Key] = kv.Value;
        return copy;
    }
}

public sealed class CharacterFormat
{
    /// <summary>
    /// Only these eight character properties exist here. GemBox's CharacterFormat has more, such as
    /// Subscript, Superscript and AllCaps.
    /// </summary>
    internal FormatValues V = new();

    public string FontName { get => V.Get("Calibri"); set => V.Set(value); }
    public double Size { get => V.Get(11d); set => V.Set(value); }
    public bool Bold { get => V.Get(false); set => V.Set(value); }
    public bool Italic { get => V.Get(false); set => V.Set(value); }
    public UnderlineType UnderlineStyle { get => V.Get(UnderlineType.None); set => V.Set(value); }
    public bool Strikethrough { get => V.Get(false); set => V.Set(value); }
    public Color FontColor { get => V.Get(Color.Empty); set => V.Set(value); }
    public Color HighlightColor { get => V.Get(Color.Empty); set => V.Set(value); }

    public CharacterFormat Clone() => new() { V = V.Clone() };
}

public sealed class ParagraphFormat
{
    internal FormatValues V = new();

    public ParagraphStyle Style { get => V.Get<ParagraphStyle>(null); set => V.Set(value); }
    public HorizontalAlignment Alignment { get => V.Get(HorizontalAlignment.Left); set => V.Set(value); }
    public double LeftIndentation { get => V.Get(0d); set => V.Set(value); }
    public double RightIndentation { get => V.Get(0d); set => V.Set(value); }
    public double SpecialIndentation { get => V.Get(0d); set => V.Set(value); }
    public double SpaceBefore { get => V.Get(0d); set => V.Set(value); }
    public double SpaceAfter { get => V.Get(0d); set => V.Set(value); }
    public double LineSpacing { get => V.Get(1d); set => V.Set(value); }
    public LineSpacingRule LineSpacingRule { get => V.Get(LineSpacingRule.Multiple); set => V.Set(value); }
    public bool NoSpaceBetweenParagraphsOfSameStyle { get => V.Get(false); set => V.Set(value); }
    public bool KeepWithNext { get => V.Get(false); set => V.Set(value); }
    public bool KeepLinesTogether { get => V.Get(false); set => V.Set(value); }
    public bool PageBreakBefore { get => V.Get(false); set => V.Set(value); }
    public bool MirrorIndents { get => V.Get(false); set => V.Set(value); }
    public int OutlineLevel { get => V.Get(9); set => V.Set(value); }
    public Color BackgroundColor { get => V.Get(Color.Empty); set => V.Set(value); }

    public ParagraphFormat Clone() => new() { V = V.Clone() };
}

public sealed class ListStyle
{
    /// <summary>
    /// This stub's ListStyle only records its template. GemBox builds the list's level formats from
    /// the template.
    /// </summary>
    public ListStyle(ListTemplateType template) => Template = template;

    internal ListTemplateType Template { get; }
}

public sealed class ListFormat
{
    public ListStyle Style { get; set; }
    public int ListLevelNumber { get; set; }

    public void ClearFormatting() { Style = null; ListLevelNumber = 0; }

    internal ListFormat Clone() => new() { Style = Style, ListLevelNumber = ListLevelNumber };
}
