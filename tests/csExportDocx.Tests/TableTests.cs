/*
 * Tests DocumentTableProxy, the helper's table wrapper, through a range of operations. It builds
 * tables from pipe descriptions or from row and column counts, and reads cells back as JSON string
 * arrays. It also edits rows, columns and merges, searches and sorts, and styles and inserts
 * tables. Cell text read back carries the paragraph's trailing "\r\n", while a cell with no
 * paragraph reads as "".
 */
using GemBox.Document;
using GemBox.Document.Tables;
using Newtonsoft.Json;
using Xunit;

namespace csExportDocx.Tests;

// Tables built and edited through DocumentHelper and DocumentTableProxy, as FoxPro does.
public class TableTests
{
    static string[] Row(DocumentTableProxy p, int row) => JsonConvert.DeserializeObject<string[]>(p.GetRowData(row));
    static string[] Column(DocumentTableProxy p, int column) => JsonConvert.DeserializeObject<string[]>(p.GetColumnData(column));
    /// <summary>
    /// The cast assumes the cell's first block is a paragraph.
    /// </summary>
    static Paragraph Cell(DocumentTableProxy p, int row, int cell) => (Paragraph)p.GetRow(row).Cells[cell].Blocks[0];

    [Fact]
    public void Description_round_trips_to_description_and_VFP_script()
    {
        var h = DocumentModelTests.NewDoc();
        // The blank line between rows and the CRLF ending are both accepted, and three rows
        // result.
        var p = h.CreateTableFromDescription("| Naziv | Iznos |\n\n| it's (merged 2 cells) |\r\n| a | Cell 2 |");

        var nl = Environment.NewLine;
        // Rows come back numbered from 1, with the merge marker kept in the merged row.
        Assert.Equal($"Row 1: | Naziv | Iznos |{nl}Row 2: | it's (merged 2 cells) |{nl}Row 3: | a | Cell 2 |{nl}", p.GetTableDescription());
        var total = h.CreateTableFromDescription("| Total (merged 2 cells) | 3.50 |");
        Assert.Equal($"Row 1: | Total (merged 2 cells) | 3.50 |{nl}", total.GetTableDescription());
        var format = p.GetTable().TableFormat;
        // The default table format is a grid style with no style options and a width of 90
        // percent.
        Assert.Equal(("VfpGridTable4Accent3", TableStyleOptions.None, new TableWidth(90, TableWidthUnit.Percentage)),
            (format.Style.Name, format.StyleOptions, format.PreferredWidth));

        var script = p.GenerateVfpScriptForTable();
        // The script opens with the 3 rows and 2 columns, and zero-based indexes follow.
        Assert.StartsWith("oDocTable = oHelper.CreateTableWithRowsAndColumns(3, 2)", script);
        // The merged row becomes a MergeCells call over row 1, columns 0 to 1.
        Assert.Contains("oDocTable.MergeCells(1, 0, 1, 1)", script);
        // An apostrophe cannot sit inside the quoted literal, so it is spliced in with CHR(39).
        Assert.Contains("oDocTable.SetCellAsString(1, 0, 'it' + CHR(39) + 's')", script);
        // Empty cells still get an explicit empty assignment.
        Assert.Contains("oDocTable.SetCellAsString(2, 1, '')", script);
        // The cell absorbed by the merge gets no assignment at all.
        Assert.DoesNotContain("SetCellAsString(1, 1,", script);
    }

    [Fact]
    public void Cells_are_set_and_read_as_json()
    {
        var h = DocumentModelTests.NewDoc();
        var p = h.CreateTableWithRowsAndColumns(3, 3);
        // Setters return the proxy, so they chain.
        p.SetCellAsString(0, 0, "Ime").SetCellAsInt(0, 1, 7).SetCellAsDecimal(0, 2, 2m)
         .SetCellAsBool(1, 0, true).SetCellAsDateTime(1, 1, new DateTime(2024, 3, 2), "dd.MM.yyyy");

        // Integer and decimal become plain text (2m reads as "2"), each ending in the paragraph
        // break.
        Assert.Equal(new[] { "Ime\r\n", "7\r\n", "2\r\n" }, Row(p, 0));
        // Booleans read as "True", and the untouched cell (2, 0) still has its empty paragraph.
        Assert.Equal(new[] { "Ime\r\n", "True\r\n", "\r\n" }, Column(p, 0));
        Assert.Equal("02.03.2024\r\n", p.GetCellData(1, 1));
        // Number cells are right-aligned, while text cells keep the TableNormal style.
        Assert.Equal(HorizontalAlignment.Right, Cell(p, 0, 1).ParagraphFormat.Alignment);
        Assert.Equal("TableNormal", Cell(p, 0, 0).ParagraphFormat.Style.Name);
        // Column 3 is past the last of three columns.
        Assert.Throws<ArgumentOutOfRangeException>(() => p.SetCellAsString(0, 3, "x"));
    }

    [Fact]
    public void Rows_columns_and_merges()
    {
        var h = DocumentModelTests.NewDoc();
        var p = h.CreateTableWithRowsAndColumns(2, 3);
        p.AddRowToTable("[\"a\",\"b\"]");
        // Two values went into a three-column table, so the third cell has no paragraph and reads
        // "".
        Assert.Equal(new[] { "a\r\n", "b\r\n", "" }, Row(p, 2));
        Assert.Equal("[\"h1\\r\\n\",\"h2\\r\\n\"]", p.InsertRow(0, "[\"h1\",\"h2\"]"));
        p.UpdateRowInTable(0, "[\"H1\",\"H2\",\"H3\"]");
        Assert.Equal(new[] { "H1\r\n", "H2\r\n", "H3\r\n" }, Row(p, 0));
        p.AddMultipleRows("[[\"x\"],[\"y\",\"z\"]]");
        // 2 created, 1 added, 1 inserted and 2 from AddMultipleRows make 6.
        Assert.Equal(6, p.GetRowCount());
        // The shorter JSON row still yields three cells, the missing one empty.
        Assert.Equal(new[] { "y\r\n", "z\r\n", "" }, Row(p, 5));

        // Deleting row 3 and column 2 leaves 5 rows of 2 cells, and ClearRowContent leaves row 4's
        // cells with no paragraph.
        p.DeleteRow(3).DeleteColumn(2).ClearRowContent(4);
        Assert.Equal(5, p.GetRowCount());
        Assert.Equal(new[] { "", "" }, Row(p, 4));
        // Row 5 is past the end of 5 rows, and this call throws ArgumentException, not
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => p.DeleteRow(5));

        var merged = p.MergeCellsInRow(0, 0, 1);
        // Merging columns 0 and 1 of row 0 leaves one cell spanning two.
        Assert.Equal((2, 1), (merged.ColumnSpan, p.GetCellCountInRow(0)));
        // Rows 1 and 2, columns 0 and 1, become one cell spanning 2 by 2, held in row 1.
        p.MergeCells(1, 0, 2, 1);
        var top = p.GetRow(1).Cells[0];
        Assert.Equal((2, 2), (top.ColumnSpan, top.RowSpan));
        // Row 2 lost both its cells to the vertical merge, so its count is 0.
        Assert.Equal(new[] { 1, 1, 0 }, new[] { 0, 1, 2 }.Select(p.GetCellCountInRow));
    }

    [Fact]
    public void Cells_are_found_updated_and_rows_sorted()
    {
        var h = DocumentModelTests.NewDoc();
        var p = h.CreateEmptyTable(80);
        foreach (var (name, value) in new[] { ("Jabuka", 10), ("banana", 9), ("Šljiva", 100) })
            p.CreateCellAsInt(p.CreateCellAsString(p.AddEmptyRow(), name), value);
        // With no format given, the date reads as "2024-03-02" in the column check below.
        p.CreateCellAsBool(p.CreateCellAsDateTime(p.AddEmptyRow(), new DateTime(2024, 3, 2)), true);
        Assert.Equal(new TableWidth(80, TableWidthUnit.Percentage), p.GetTable().TableFormat.PreferredWidth);

        // The search ignores case by default and reports zero-based row and cell.
        Assert.True(p.FindCellByContent("BANANA", out int row, out int cell));
        Assert.Equal((1, 0), (row, cell));
        // With true as the third argument the case must match, and a miss sets both outputs to -1.
        Assert.False(p.FindCellByContent("BANANA", out row, out cell, true));
        Assert.Equal((-1, -1), (row, cell));

        p.UpdateCellByContent("banana", "Kruška").SortRowsByColumn(0);
        // The ascending sort on column 0 puts the date text first and the replaced "Kruška"
        // between "Jabuka" and "Šljiva".
        Assert.Equal(new[] { "2024-03-02", "Jabuka", "Kruška", "Šljiva" }, Column(p, 0).Select(s => s.TrimEnd()));
        p.SortRowsByColumn(1, false);
        // The descending sort compares text, not numbers: "9" ranks above "100" and "10", and
        // "True" above them all.
        Assert.Equal(new[] { "True", "9", "100", "10" }, Column(p, 1).Select(s => s.TrimEnd()));
    }

    [Fact]
    public void Styles_props_and_AddTableToNewParagraph()
    {
        var h = DocumentModelTests.NewDoc();
        var p = h.CreateTableWithRowsAndColumns(2, 2);
        var table = p.GetTable();
        // Options are parsed from comma-separated enum names.
        p.UpdateTableStyleOptions(true, "FirstRow, BandedRows");
        Assert.Equal(TableStyleOptions.FirstRow | TableStyleOptions.BandedRows, table.TableFormat.StyleOptions);
        // Names are case-sensitive, so "firstrow" is refused.
        Assert.Throws<ArgumentException>(() => p.UpdateTableStyleOptions(true, "firstrow"));

        var style = p.GetVfpGridTable4Accent5Style(10);
        // The style is created once, and a second call with another argument returns the same
        // instance.
        Assert.Same(style, p.GetVfpGridTable4Accent5Style(12));
        p.SetTableStyle(style);
        // The style is registered in the document under its name.
        Assert.Same(style, h.GetDocument().Styles["VfpGridTable4Accent5"]);
        Assert.Equal(new Color(221, 235, 247), style.ConditionalFormats[TableStyleFormatType.OddRowStripe].CellFormat.BackgroundColor);

        p.SetCellAsString(0, 0, "A").SetCellAsString(1, 0, "b").SetCellAsString(1, 1, "c");
        // Per the assertions, alignment 1 centres and 2 right-aligns; the row's font colour is
        // given by name.
        p.SetCellStyle(0, 0, true, 1, "#FFFF00").SetRowStyle(1, false, 2, "#00FF00", "Red");
        Assert.True(Cell(p, 0, 0).Inlines.OfType<Run>().Single().CharacterFormat.Bold);
        Assert.Equal((HorizontalAlignment.Center, new Color(255, 255, 0)), (Cell(p, 0, 0).ParagraphFormat.Alignment, table.Rows[0].Cells[0].CellFormat.BackgroundColor));
        Assert.Equal((HorizontalAlignment.Right, new Color(0, 255, 0), new Color(255, 0, 0)),
            (Cell(p, 1, 1).ParagraphFormat.Alignment, table.Rows[1].Cells[1].CellFormat.BackgroundColor, Cell(p, 1, 1).Inlines.OfType<Run>().Single().CharacterFormat.FontColor));

        // Column 1 gets 30 percent width, vertical centring and bold, and the JSON entry gives
        // column 0 a width of 40 percent and centring.
        p.SetColumnProps(1, 2, 30, true).SetColumnsPropsFromJson("[{\"ColumnIndex\":0,\"Alignment\":1,\"CellWidthPercentage\":40}]");
        Assert.Equal((new TableWidth(30, TableWidthUnit.Percentage), VerticalAlignment.Center, true),
            (table.Rows[0].Cells[1].CellFormat.PreferredWidth, table.Rows[0].Cells[1].CellFormat.VerticalAlignment, Cell(p, 1, 1).Inlines.OfType<Run>().Single().CharacterFormat.Bold));
        // The JSON entry gives no bold, and cell (0, 0), bolded earlier, is no longer bold.
        Assert.Equal((new TableWidth(40, TableWidthUnit.Percentage), HorizontalAlignment.Center, false),
            (table.Rows[1].Cells[0].CellFormat.PreferredWidth, Cell(p, 1, 0).ParagraphFormat.Alignment, Cell(p, 0, 0).Inlines.OfType<Run>().Single().CharacterFormat.Bold));

        p.SetColumnBorders(0, "double", "#000000", 1).SetCellBackgroundColor(1, 1, "#0000FF").SetCellFont(1, 0, "Arial", 9);
        // An unknown border style name throws.
        Assert.Throws<ArgumentException>(() => p.SetColumnBorders(0, "wavy", "#000000", 1));
        Assert.Equal(new Color(0, 0, 255), table.Rows[1].Cells[1].CellFormat.BackgroundColor);
        Assert.Equal(("Arial", 9d), (Cell(p, 1, 0).Inlines.OfType<Run>().Single().CharacterFormat.FontName, Cell(p, 1, 0).Inlines.OfType<Run>().Single().CharacterFormat.Size));
        p.SetTablePreferredWidth(-1).SetColumnPreferredWidth(1, 100, false).SetTableAlignment(2);
        // A negative width switches the table to auto width.
        Assert.Equal(new TableWidth(0, TableWidthUnit.Auto), table.TableFormat.PreferredWidth);
        // With false, the column width is in points instead of percent.
        Assert.Equal(new TableWidth(100, TableWidthUnit.Points), table.Rows[1].Cells[1].CellFormat.PreferredWidth);

        var copy = p.CloneTableProxy();
        Assert.NotSame(table, copy.GetTable());
        // The clone is a separate table with the same description.
        Assert.Equal(p.GetTableDescription(), copy.GetTableDescription());

        h.WriteLine("Tekst");
        // The table is copied, not moved, to the end of the document, with a caption paragraph
        // placed just before it.
        var added = p.AddTableToNewParagraph("Tabela 1");
        var blocks = h.GetSectionByNumber(1).Blocks;
        Assert.Same(added.GetTable(), blocks[^1]);
        Assert.NotSame(table, added.GetTable());
        Assert.Same(style, added.GetTable().TableFormat.Style);
        // The add call sets its own alignment: left by default despite SetTableAlignment(2), and
        // centred when 1 is passed below.
        Assert.Equal(HorizontalAlignment.Left, added.GetTable().TableFormat.Alignment);
        var caption = (Paragraph)blocks[^2];
        Assert.Equal("Tabela 1\r\n", caption.Content.ToString());
        // The caption uses the NaslovTabele style, which is italic with 10 of space before.
        Assert.Equal(("NaslovTabele", true, 10d), (caption.ParagraphFormat.Style.Name, caption.ParagraphFormat.Style.CharacterFormat.Italic, caption.ParagraphFormat.Style.ParagraphFormat.SpaceBefore));
        Assert.Equal(HorizontalAlignment.Center, h.AddTableToNewParagraph(table, "", 1).GetTable().TableFormat.Alignment);
    }
}
