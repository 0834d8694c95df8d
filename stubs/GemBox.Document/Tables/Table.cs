// Stand-in for GemBox.Document.Tables' table elements (Table, TableRow, TableCell and their
// collections), written from the callers.
namespace GemBox.Document.Tables;

public sealed class Table : Block
{
    public Table(DocumentModel document) : base(document)
    {
        Rows = new TableRowCollection(this);
        TableFormat.StyleOptions = TableStyleOptions.FirstRow | TableStyleOptions.FirstColumn | TableStyleOptions.BandedRows;
    }

    public TableRowCollection Rows { get; }
    public TableFormat TableFormat { get; private set; } = new();

    public Table Clone(bool cloneDescendants) => (Table)CloneTo(Document, cloneDescendants);

    internal override ElementType Type => ElementType.Table;
    internal override IEnumerable<Element> Children => Rows;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var t = new Table(target) { TableFormat = TableFormat.Clone() };
        t.TableFormat.Style = MapStyle(target, TableFormat.Style);
        if (deep) t.Rows.AddClonesOf(Rows, target);
        return t;
    }
}

public sealed class TableRow : Element
{
    public TableRow(DocumentModel document) : base(document) => Cells = new TableCellCollection(this);

    public TableCellCollection Cells { get; }

    internal override ElementType Type => ElementType.TableRow;
    internal override IEnumerable<Element> Children => Cells;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var r = new TableRow(target);
        if (deep) r.Cells.AddClonesOf(Cells, target);
        return r;
    }
}

public sealed class TableCell : Element
{
    public TableCell(DocumentModel document, params Block[] content) : base(document)
    {
        Blocks = new BlockCollection(this);
        foreach (var block in content) Blocks.Add(block);
    }

    public BlockCollection Blocks { get; }
    public TableCellFormat CellFormat { get; set; } = new();
    public int ColumnSpan { get; set; } = 1;
    public int RowSpan { get; set; } = 1;
    public ContentRange Content => new(this);

    internal override ElementType Type => ElementType.TableCell;
    internal override IEnumerable<Element> Children => Blocks;

    internal override Element CloneTo(DocumentModel target, bool deep)
    {
        var c = new TableCell(target) { CellFormat = CellFormat.Clone(), ColumnSpan = ColumnSpan, RowSpan = RowSpan };
        if (deep) c.Blocks.AddClonesOf(Blocks, target);
        return c;
    }
}

public sealed class TableRowCollection : ElementCollection<TableRow> { internal TableRowCollection(Element owner) : base(owner) { } }
public sealed class TableCellCollection : ElementCollection<TableCell> { internal TableCellCollection(Element owner) : base(owner) { } }
