// Stand-in for GemBox.Document.Tables' table formats and table styles (TableFormat,
// TableCellFormat, TableWidth, TableStyle with conditional formats, table enums), written from
// the callers.
namespace GemBox.Document.Tables;

public enum TableWidthUnit { Auto, Points, Percentage }

[Flags]
public enum TableStyleOptions
{
    None = 0, FirstRow = 1, LastRow = 2, FirstColumn = 4, LastColumn = 8, BandedRows = 16, BandedColumns = 32
}

public enum TableStyleFormatType { FirstRow, LastRow, FirstColumn, LastColumn, OddRowStripe, EvenRowStripe }

// With Auto the value is not used.
public readonly record struct TableWidth
{
    public TableWidth(double value, TableWidthUnit unit) { Value = value; Unit = unit; }

    internal double Value { get; }
    internal TableWidthUnit Unit { get; }
}

public sealed class TableFormat
{
    public TableWidth PreferredWidth { get; set; } = new(0, TableWidthUnit.Auto);
    public HorizontalAlignment Alignment { get; set; }
    public TableStyle Style { get; set; }
    public TableStyleOptions StyleOptions { get; set; }
    public Borders Borders { get; private set; } = new();

    internal TableFormat Clone()
    {
        var c = (TableFormat)MemberwiseClone();
        c.Borders = Borders.Clone();
        return c;
    }
}

public sealed class TableCellFormat
{
    public TableWidth PreferredWidth { get; set; } = new(0, TableWidthUnit.Auto);
    public VerticalAlignment VerticalAlignment { get; set; }
    public Color BackgroundColor { get; set; } = Color.Empty;
    public Borders Borders { get; private set; } = new();

    public TableCellFormat Clone()
    {
        var c = (TableCellFormat)MemberwiseClone();
        c.Borders = Borders.Clone();
        return c;
    }
}

public sealed class TableStyle : Style
{
    public TableStyle(string name) : base(name) { }

    public TableFormat TableFormat { get; private set; } = new();
    public ParagraphFormat ParagraphFormat { get; private set; } = new();
    public CharacterFormat CharacterFormat { get; private set; } = new();
    public TableConditionalFormatCollection ConditionalFormats { get; private set; } = new();

    internal override Style CloneStyle() => new TableStyle(Name)
    {
        BaseStyle = BaseStyle,
        TableFormat = TableFormat.Clone(),
        ParagraphFormat = ParagraphFormat.Clone(),
        CharacterFormat = CharacterFormat.Clone(),
        ConditionalFormats = ConditionalFormats.Clone()
    };
}

// Formats a table style applies to some rows or columns (first row, stripes ...), made on first use.
public sealed class TableConditionalFormatCollection
{
    readonly Dictionary<TableStyleFormatType, TableConditionalFormat> formats = new();

    public TableConditionalFormat this[TableStyleFormatType type] =>
        formats.TryGetValue(type, out var f) ? f : formats[type] = new TableConditionalFormat();

    internal IEnumerable<KeyValuePair<TableStyleFormatType, TableConditionalFormat>> Defined => formats;

    internal TableConditionalFormatCollection Clone()
    {
        var c = new TableConditionalFormatCollection();
        foreach (var (type, f) in formats)
            c.formats[type] = new TableConditionalFormat { CharacterFormat = f.CharacterFormat.Clone(), CellFormat = f.CellFormat.Clone() };
        return c;
    }
}

public sealed class TableConditionalFormat
{
    public CharacterFormat CharacterFormat { get; internal set; } = new();
    public TableCellFormat CellFormat { get; internal set; } = new();
}
