// Stand-in for GemBox.Document's borders of tables and cells, written from the callers.
// Each side keeps the last border set on it.
namespace GemBox.Document;

internal readonly record struct Border(BorderStyle Style, Color Color, double Width);

public sealed class Borders
{
    readonly Dictionary<MultipleBorderTypes, Border> sides = new();

    public void SetBorders(MultipleBorderTypes borderTypes, BorderStyle style, Color color, double width)
    {
        foreach (MultipleBorderTypes side in Enum.GetValues<MultipleBorderTypes>())
            if (side != 0 && (side & (side - 1)) == 0 && borderTypes.HasFlag(side))
                sides[side] = new Border(style, color, width);
    }

    // The border of one side (Left, Right, Top, Bottom, InsideHorizontal, InsideVertical), if set.
    internal Border? this[MultipleBorderTypes side] => sides.TryGetValue(side, out var b) ? b : null;

    internal Borders Clone()
    {
        var c = new Borders();
        foreach (var kv in sides) c.sides[kv.Key] = kv.Value;
        return c;
    }
}
