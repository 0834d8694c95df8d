/*
 * Wraps one GemBox table together with the DocumentHelper that owns its document, and exposes
 * chainable operations on it. These operations build and style rows, cells and columns, read cell
 * text back as strings or JSON, and emit a script that rebuilds the table. Most setters return
 * this so calls can be chained, and the cell-building helpers return the row. Every method works
 * on the shared table field, and document-level objects come from helper.GetDocument(). The three
 * grid styles and the TableNormal paragraph style are created once per document and found again by
 * name. That means the first call's font size sticks for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GemBox.Document;
using Markdig;
using GemBox.Document.Tables;
using System.Drawing;
using Newtonsoft.Json;
using GemBox.Document.Drawing;
using Table = GemBox.Document.Tables.Table;
using Section = GemBox.Document.Section;
using Paragraph = GemBox.Document.Paragraph;
using Color = GemBox.Document.Color;
using Size = GemBox.Document.Size;


namespace csExportDocx;

/// <summary>
/// Callers get an instance from the public constructor or from CloneTableProxy; the table and
/// helper fields are set once there and never reassigned.
/// </summary>
public class DocumentTableProxy
{
    /// <summary>
    /// The wrapped table, which every method reads or changes in place; a null here makes every
    /// member except SetTablePreferredWidth fail on first access.
    /// </summary>
    Table table;
    /// <summary>
    /// Supplies the DocumentModel for new paragraphs, runs, pictures and styles, the fallback date
    /// format, and the call that places the table in the document.
    /// </summary>
    DocumentHelper helper;


    /// <summary>
    /// Private, so outside code cannot build a proxy whose table and helper stay null.
    /// </summary>
    DocumentTableProxy()
    {
    }

    public DocumentTableProxy(DocumentHelper _helper, Table _table)
    {
        table = _table;
        helper = _helper;
    }

    public Table GetTable()
    {
        return table;
    }

    public DocumentHelper GetDocumentHelper()
    {
        return helper;
    }

    /// <summary>
    /// Returns the document's paragraph style named TableNormal, creating it only when none exists.
    /// Because an existing style is returned untouched, fontSize only counts on the first call for
    /// a document. For example, a first call with 12 followed by a call with 9 still yields the
    /// 12-point style.
    /// </summary>
    public static ParagraphStyle CreateTableNormalParagraphStyle(DocumentModel documentModel, int fontSize = 10)
    {
        var existingStyle = documentModel.Styles.OfType<ParagraphStyle>()
            .FirstOrDefault(s => s.Name == "TableNormal");

        if (existingStyle != null)
        {
            return existingStyle;
        }

        // The style starts as Calibri with no space before or after, then takes the requested size
        // and an indentation of 1 on each side so text does not touch the cell borders.
        var paragraphStyle = new ParagraphStyle("TableNormal")
        {
            CharacterFormat = new CharacterFormat { FontName = "Calibri" },
            ParagraphFormat = new ParagraphFormat { SpaceBefore = 0, SpaceAfter = 0 }
        };
        paragraphStyle.ParagraphFormat.SpaceAfter = 0;
        paragraphStyle.CharacterFormat.Size = fontSize;
        paragraphStyle.ParagraphFormat.LeftIndentation = 1;
        paragraphStyle.ParagraphFormat.RightIndentation = 1;

        // Registering the style in the document is what lets the same name be found again by the
        // lookup above.
        documentModel.Styles.Add(paragraphStyle);

        return paragraphStyle;
    }

    /// <summary>
    /// Builds or reuses a blue grid table style named VfpGridTable4Accent5 for the given document.
    /// As with the other two grid styles, a style that already exists by that name is returned
    /// unchanged, so fontSize and colours only apply when it is first created.
    /// </summary>
    public static TableStyle VfpGridTable4Accent5Style(DocumentModel documentModel, int fontSize = 10)
    {
        if (documentModel == null)
            throw new ArgumentNullException(nameof(documentModel));

        var existingStyle = documentModel.Styles.OfType<TableStyle>()
            .FirstOrDefault(s => s.Name == "VfpGridTable4Accent5");

        if (existingStyle != null)
        {
            return existingStyle;
        }

        var tableStyle = new TableStyle("VfpGridTable4Accent5");

        var borderColor = new Color(91, 155, 213);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        tableStyle.TableFormat.Alignment = HorizontalAlignment.Left;

        // These defaults reach every cell paragraph that does not override them, matching the
        // spacing and indentation of TableNormal.
        tableStyle.ParagraphFormat.SpaceAfter = 0;
        tableStyle.CharacterFormat.Size = fontSize;
        tableStyle.ParagraphFormat.LeftIndentation = 1;
        tableStyle.ParagraphFormat.RightIndentation = 1;


        // The header-row format makes text bold and white on a fill of the border colour. Whether
        // it shows depends on the table's FirstRow style option; see UpdateTableStyleOptions.
        var firstRow = tableStyle.ConditionalFormats[TableStyleFormatType.FirstRow];
        firstRow.CharacterFormat.Bold = true;
        firstRow.CharacterFormat.FontColor = Color.White;
        firstRow.CellFormat.BackgroundColor = new Color(91, 155, 213); // #5B9BD5
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        // LastRow
        var lastRow = tableStyle.ConditionalFormats[TableStyleFormatType.LastRow];
        // The last row is bolded and framed like the rest, then its top edge is set again as a
        // double line. That later call replaces the single top border set just before, marking a
        // totals row off from the body.
        lastRow.CharacterFormat.Bold = true;
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Top, BorderStyle.Double, borderColor, 0.25);


        // The first and last columns only add bold text on top of the same borders; their
        // visibility is controlled by the FirstColumn and LastColumn style options.
        var firstColumn = tableStyle.ConditionalFormats[TableStyleFormatType.FirstColumn];
        firstColumn.CharacterFormat.Bold = true;
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        var lastColumn = tableStyle.ConditionalFormats[TableStyleFormatType.LastColumn];
        lastColumn.CharacterFormat.Bold = true;
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        documentModel.Styles.Add(tableStyle);

        // FirstRowBand1Horizontal
        var oddRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.OddRowStripe];
        // Banded rows alternate a light blue fill with white when the table's banding option is
        // on.
        oddRowStripe.CellFormat.BackgroundColor = new Color(221, 235, 247);

        // FirstRowBand2Horizontal
        var evenRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.EvenRowStripe];
        evenRowStripe.CellFormat.BackgroundColor = Color.White;

        return tableStyle;
    }

    /// <summary>
    /// Same construction as the Accent5 style, in orange, under the name VfpGridTable4Accent2; an
    /// existing style of that name is returned unchanged.
    /// </summary>
    public static TableStyle VfpGridTable4Accent2Style(DocumentModel documentModel, int fontSize = 10)
    {
        if (documentModel == null)
            throw new ArgumentNullException(nameof(documentModel));

        var existingStyle = documentModel.Styles.OfType<TableStyle>()
            .FirstOrDefault(s => s.Name == "VfpGridTable4Accent2");

        if (existingStyle != null)
        {
            return existingStyle;
        }

        var tableStyle = new TableStyle("VfpGridTable4Accent2");

        // This colour serves both as the border colour and, below, as the header fill.
        var borderColor = new Color(237, 125, 49);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        tableStyle.TableFormat.Alignment = HorizontalAlignment.Left;

        tableStyle.ParagraphFormat.SpaceAfter = 0;
        tableStyle.CharacterFormat.Size = fontSize;
        tableStyle.ParagraphFormat.LeftIndentation = 1;
        tableStyle.ParagraphFormat.RightIndentation = 1;


        // FirstRow
        var firstRow = tableStyle.ConditionalFormats[TableStyleFormatType.FirstRow];
        firstRow.CharacterFormat.Bold = true;
        firstRow.CharacterFormat.FontColor = Color.White;
        firstRow.CellFormat.BackgroundColor = new Color(237, 125, 49); // #ED7D31
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        // LastRow
        var lastRow = tableStyle.ConditionalFormats[TableStyleFormatType.LastRow];
        // The double top border set last overrides the single top border from the call before it.
        lastRow.CharacterFormat.Bold = true;
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Top, BorderStyle.Double, borderColor, 0.25);


        var firstColumn = tableStyle.ConditionalFormats[TableStyleFormatType.FirstColumn];
        firstColumn.CharacterFormat.Bold = true;
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        var lastColumn = tableStyle.ConditionalFormats[TableStyleFormatType.LastColumn];
        lastColumn.CharacterFormat.Bold = true;
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        documentModel.Styles.Add(tableStyle);

        // FirstRowBand1Horizontal
        var oddRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.OddRowStripe];
        // The odd stripe uses a pale orange tint, and the even stripe stays white.
        oddRowStripe.CellFormat.BackgroundColor = new Color(251, 229, 214);

        // FirstRowBand2Horizontal
        var evenRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.EvenRowStripe];
        evenRowStripe.CellFormat.BackgroundColor = Color.White;

        return tableStyle;
    }


    /// <summary>
    /// Grey variant named VfpGridTable4Accent3. Unlike the other two, its header cells use a darker
    /// grey for their borders than for their fill, so the header grid stays visible against the
    /// fill.
    /// </summary>
    public static TableStyle VfpGridTable4Accent3Style(DocumentModel documentModel, int fontSize = 10)
    {
        if (documentModel == null)
            throw new ArgumentNullException(nameof(documentModel));

        var existingStyle = documentModel.Styles.OfType<TableStyle>()
            .FirstOrDefault(s => s.Name == "VfpGridTable4Accent3");

        if (existingStyle != null)
        {
            return existingStyle;
        }

        var tableStyle = new TableStyle("VfpGridTable4Accent3");

        var borderColor = new Color(165, 165, 165);
        var firstRowBorderColor = new Color(128, 128, 128);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        tableStyle.TableFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        tableStyle.TableFormat.Alignment = HorizontalAlignment.Left;

        tableStyle.ParagraphFormat.SpaceAfter = 0;
        tableStyle.CharacterFormat.Size = fontSize;
        tableStyle.ParagraphFormat.LeftIndentation = 1;
        tableStyle.ParagraphFormat.RightIndentation = 1;


        // FirstRow header
        var firstRow = tableStyle.ConditionalFormats[TableStyleFormatType.FirstRow];
        firstRow.CharacterFormat.Bold = true;
        firstRow.CharacterFormat.FontColor = Color.White;
        // The general border grey doubles as the header background, while the header's own borders
        // below use firstRowBorderColor.
        firstRow.CellFormat.BackgroundColor = borderColor; // #a5a5a5
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, firstRowBorderColor, 0.25);
        firstRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single,
            firstRowBorderColor, 0.25);

        // LastRow
        var lastRow = tableStyle.ConditionalFormats[TableStyleFormatType.LastRow];
        lastRow.CharacterFormat.Bold = true;
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);
        // As in the other styles, this double top line replaces the single top border of the last
        // row.
        lastRow.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Top, BorderStyle.Double, borderColor, 0.25);


        var firstColumn = tableStyle.ConditionalFormats[TableStyleFormatType.FirstColumn];
        firstColumn.CharacterFormat.Bold = true;
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        firstColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        var lastColumn = tableStyle.ConditionalFormats[TableStyleFormatType.LastColumn];
        lastColumn.CharacterFormat.Bold = true;
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.Outside, BorderStyle.Single, borderColor, 0.25);
        lastColumn.CellFormat.Borders.SetBorders(
            MultipleBorderTypes.InsideHorizontal | MultipleBorderTypes.InsideVertical, BorderStyle.Single, borderColor,
            0.25);

        documentModel.Styles.Add(tableStyle);

        // FirstRowBand1Horizontal
        var oddRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.OddRowStripe];
        // The odd stripe uses a light grey, and the even stripe stays white.
        oddRowStripe.CellFormat.BackgroundColor = new Color(237, 237, 237);

        // FirstRowBand2Horizontal
        var evenRowStripe = tableStyle.ConditionalFormats[TableStyleFormatType.EvenRowStripe];
        evenRowStripe.CellFormat.BackgroundColor = Color.White;

        return tableStyle;
    }

    /// <summary>
    /// Instance shortcut that creates or fetches the grey style in this proxy's document, so a
    /// caller can pass the result straight to SetTableStyle.
    /// </summary>
    public TableStyle GetVfpGridTable4Accent3Style(int fontSize)
    {
        return VfpGridTable4Accent3Style(helper.GetDocument(), fontSize);
    }

    public TableStyle GetVfpGridTable4Accent2Style(int fontSize)
    {
        return VfpGridTable4Accent2Style(helper.GetDocument(), fontSize);
    }

    public TableStyle GetVfpGridTable4Accent5Style(int fontSize)
    {
        return VfpGridTable4Accent5Style(helper.GetDocument(), fontSize);
    }


    /// <summary>
    /// Assigns a style from one of the factories above. Which of its conditional formats appear is
    /// governed separately by TableFormat.StyleOptions.
    /// </summary>
    public DocumentTableProxy SetTableStyle(TableStyle tableStyle)
    {
        table.TableFormat.Style = tableStyle;
        return this;
    }

    /// <summary>
    /// Sets the same preferred width on the cell at columnIndex in every row, skipping rows too
    /// short to have that column. A width of -1 selects automatic sizing, a width of 25 with
    /// isPercentage true means 25 percent, and with false it means 25 points.
    /// </summary>
    public DocumentTableProxy SetColumnPreferredWidth(int columnIndex, double preferredWidth = -1,
        bool isPercentage = true)
    {
        foreach (TableRow row in table.Rows)
        {
            if (columnIndex < row.Cells.Count)
            {
                TableCell cell = row.Cells[columnIndex];
                if (preferredWidth == -1)
                {
                    cell.CellFormat.PreferredWidth = new TableWidth(preferredWidth, TableWidthUnit.Auto);
                }
                else if (isPercentage)
                {
                    cell.CellFormat.PreferredWidth = new TableWidth(preferredWidth, TableWidthUnit.Percentage);
                }
                else
                {
                    cell.CellFormat.PreferredWidth = new TableWidth(preferredWidth, TableWidthUnit.Points);
                }
            }
        }

        return this;
    }

    /// <summary>
    /// Applies per-column settings to the cell at columnIndex of each row that is long enough. Each
    /// such cell gets the TableNormal style on its first paragraph and centred vertical alignment.
    /// Its runs are bolded or unbolded to match isBold, so the default false clears existing bold.
    /// A cellWidthPercentage of 0 or less leaves the width alone, and an alignment of -1 leaves the
    /// horizontal alignment alone.
    /// </summary>
    public DocumentTableProxy SetColumnProps(int columnIndex, int alignment = -1, int cellWidthPercentage = 0,
        bool isBold = false)
    {
        // Created before the loop so every touched cell shares one style object; the size 10 only
        // counts if TableNormal did not exist yet.
        ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

        // Iterate through all rows in the table
        foreach (TableRow row in table.Rows)
        {
            // Check if the column index is valid for the current row
            if (columnIndex < row.Cells.Count)
            {
                TableCell cell = row.Cells[columnIndex];

                if (cellWidthPercentage > 0)
                    cell.CellFormat.PreferredWidth =
                        new TableWidth(cellWidthPercentage, TableWidthUnit.Percentage);

                // An empty cell gets a styled paragraph first, so the Blocks[0] access below
                // always finds a block.
                if (cell.Blocks.Count == 0)
                {
                    // The cell is empty, add a new paragraph
                    Paragraph newParagraph = new Paragraph(helper.GetDocument());
                    newParagraph.ParagraphFormat.Style = normalParagraphStyle;
                    cell.Blocks.Add(newParagraph);
                }

                // The first block must be a Paragraph; if a cell starts with another block type,
                // such as a nested table, this cast throws InvalidCastException.
                var paragraph = (Paragraph)cell.Blocks[0];
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

                foreach (var inline in paragraph.Inlines)
                {
                    if (inline is Run run)
                    {
                        run.CharacterFormat.Bold = isBold;
                    }
                }

                // Alignment is applied last so the direct paragraph alignment sits on top of the
                // style just assigned.
                if (alignment == -1)
                {
                    continue;
                }

                // Cast the alignment integer to the HorizontalAlignment enum
                HorizontalAlignment horizontalAlignment = (HorizontalAlignment)alignment;
                paragraph.ParagraphFormat.Alignment = horizontalAlignment;
            }
        }

        return this;
    }

    /// <summary>
    /// Expects a JSON array of ColumnProps objects and calls SetColumnProps once per entry in array
    /// order. Because isBold is not passed, each listed column has bold cleared from its existing
    /// runs. A JSON literal null deserialises to null, and the loop then throws
    /// NullReferenceException.
    /// </summary>
    public DocumentTableProxy SetColumnsPropsFromJson(string jsonColumnProps)
    {
        List<ColumnProps> columnPropsList =
            JsonConvert.DeserializeObject<List<ColumnProps>>(jsonColumnProps);

        foreach (var columnProps in columnPropsList)
        {
            SetColumnProps(columnProps.ColumnIndex, columnProps.Alignment, columnProps.CellWidthPercentage);
        }

        return this;
    }

    /// <summary>
    /// Sets horizontal and vertical alignment for a single cell, with both alignments passed as raw
    /// bytes and cast to the GemBox enums. Unlike SetColumnProps, indexes are validated and throw
    /// ArgumentOutOfRangeException. The TableNormal style is created or fetched before validation,
    /// so even a call that throws can leave that style added to the document.
    /// </summary>
    public DocumentTableProxy SetCellAlignment(int rowIndex, int cellIndex, byte horizontalAlignmentByte,
        byte verticalAlignmentByte = (byte)GemBox.Document.VerticalAlignment.Center)
    {
        HorizontalAlignment horizontalAlignment = (HorizontalAlignment)horizontalAlignmentByte;
        VerticalAlignment verticalAlignment = (VerticalAlignment)verticalAlignmentByte;

        ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");

        TableRow row = table.Rows[rowIndex];

        if (cellIndex < 0 || cellIndex >= row.Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");

        TableCell cell = row.Cells[cellIndex];

        // Same empty-cell guard as in SetColumnProps, and the same requirement that the first
        // block is a Paragraph.
        if (cell.Blocks.Count == 0)
        {
            Paragraph newParagraph = new Paragraph(helper.GetDocument());
            newParagraph.ParagraphFormat.Style = normalParagraphStyle;
            cell.Blocks.Add(newParagraph);
        }

        var paragraph = (Paragraph)cell.Blocks[0];
        paragraph.ParagraphFormat.Style = normalParagraphStyle;
        paragraph.ParagraphFormat.Alignment = horizontalAlignment;
        cell.CellFormat.VerticalAlignment = verticalAlignment;

        return this;
    }

    /// <summary>
    /// Merges a horizontal run of cells in one row into startCell and returns it. Only the index
    /// order is checked; an index outside the row makes the indexer throw.
    /// </summary>
    public TableCell MergeCellsInRow(int rowIndex, int startCellIndex, int endCellIndex)
    {
        if (startCellIndex > endCellIndex)
        {
            throw new ArgumentException("Start cell index cannot be greater than end cell index.");
        }

        var row = table.Rows[rowIndex];
        TableCell startCell = row.Cells[startCellIndex];
        TableCell endCell = row.Cells[endCellIndex];

        // For example, start 1 and end 3 give a ColumnSpan of 3.
        startCell.ColumnSpan = endCellIndex - startCellIndex + 1;

        // The loop deletes end - start cells, always at index start + 1, because each removal
        // shifts the next cell left. With start 1 and end 3 it removes index 2 twice, and the text
        // of the removed cells is lost.
        for (int i = startCellIndex + 1; i <= endCellIndex; i++)
        {
            row.Cells.RemoveAt(startCellIndex + 1);
        }

        return startCell;
    }

    /// <summary>
    /// Removes one row by index. Unlike the other row checks in this class, an out-of-range index
    /// raises ArgumentException rather than ArgumentOutOfRangeException.
    /// </summary>
    public DocumentTableProxy DeleteRow(int rowIndex)
    {
        if (rowIndex >= 0 && rowIndex < table.Rows.Count)
        {
            table.Rows.RemoveAt(rowIndex);
        }
        else
        {
            throw new ArgumentException("Indeks reda je van opsega.");
        }

        return this;
    }

    /// <summary>
    /// Replaces the text of a row's cells, in order, from a JSON array of strings. Each existing
    /// cell is cleared and refilled with a single TableNormal paragraph. Cells past the end of the
    /// array keep their old content. Values past the end of the row are appended as new cells that
    /// copy the format of the row's current last cell.
    /// </summary>
    public TableRow UpdateRowInTable(int rowIndex, string jsonCellValues)
    {
        if (string.IsNullOrEmpty(jsonCellValues))
            throw new ArgumentException("JSON string cannot be null or empty", nameof(jsonCellValues));

        var cellValuesInfoArray = JsonConvert.DeserializeObject<string[]>(jsonCellValues);

        // An empty array such as [] is rejected here as well as null input, so at least one cell
        // is always written.
        if (cellValuesInfoArray == null || cellValuesInfoArray.Length == 0)
            throw new ArgumentException("Invalid JSON data", nameof(jsonCellValues));

        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Nevažeći indeks reda.");

        ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

        TableRow row = table.Rows[rowIndex];

        for (int i = 0; i < cellValuesInfoArray.Length; i++)
        {
            if (i < row.Cells.Count)
            {
                TableCell cell = row.Cells[i];
                cell.Blocks.Clear();
                Paragraph paragraph = new Paragraph(table.Document, cellValuesInfoArray[i]);
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                cell.Blocks.Add(paragraph);
            }
            else
            {
                TableCell newCell = new TableCell(table.Document);
                Paragraph paragraph = new Paragraph(table.Document, cellValuesInfoArray[i]);
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                newCell.Blocks.Add(paragraph);

                // For example, a 3-cell row given 5 values overwrites cells 0 to 2 and appends two
                // cells. The first new cell clones cell 2's format, and the second clones that new
                // cell's format, since it has become the last cell.
                if (row.Cells.Count > 0)
                {
                    TableCell lastCell = row.Cells[row.Cells.Count - 1];
                    newCell.CellFormat = lastCell.CellFormat.Clone();
                }

                row.Cells.Add(newCell);
            }
        }

        return row;
    }


    /// <summary>
    /// Adds a row, or with modifyRow rewrites the last one, from a JSON array of strings. New rows
    /// copy the cell formats, but not the text, of a template row counted back from the end. For
    /// example, with 5 rows and styleOffset 1 the template is row 3, and with styleOffset 0 it is
    /// the current last row.
    /// </summary>
    public TableRow AddRowToTable(string jsonCellValues, bool modifyRow = false, int styleOffset = 0)
    {
        ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

        var cellValuesInfoArray = JsonConvert.DeserializeObject<List<string>>(jsonCellValues);
        int defaultStyleIndex = table.Rows.Count - 1 - styleOffset;
        // The template index is checked even when modifyRow is set. An empty table always fails
        // here, and so does a styleOffset that reaches past row 0.
        if (defaultStyleIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(styleOffset), "styleOffset rezultira nevalidnim indeksom reda.");
        }

        if (modifyRow && table.Rows.Count > 0)
        {
            TableRow rowToModify = table.Rows[table.Rows.Count - 1];

            // Only the first min(values, cells) cells are rewritten; extra values are dropped and
            // later cells keep their text.
            for (int i = 0; i < cellValuesInfoArray.Count && i < rowToModify.Cells.Count; i++)
            {
                rowToModify.Cells[i].Blocks.Clear();
                Paragraph paragraph = new Paragraph(table.Document, cellValuesInfoArray[i]);
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                rowToModify.Cells[i].Blocks.Add(paragraph);
            }

            return rowToModify;
        }
        else
        {
            TableRow newRow = new TableRow(table.Document);

            TableRow sourceRow = table.Rows[defaultStyleIndex];
            // The new row gets exactly as many cells as the template row. Cell formats are cloned
            // so later changes to one row do not alter the other.
            foreach (TableCell sourceCell in sourceRow.Cells)
            {
                TableCell newCell = new TableCell(table.Document);
                newCell.CellFormat = sourceCell.CellFormat.Clone();
                newRow.Cells.Add(newCell);
            }

            // When there are fewer values than cells, the trailing cells get no paragraph at all
            // and stay without blocks.
            for (int i = 0; i < cellValuesInfoArray.Count && i < newRow.Cells.Count; i++)
            {
                Paragraph paragraph = new Paragraph(table.Document, cellValuesInfoArray[i]);
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                newRow.Cells[i].Blocks.Add(paragraph);
            }

            table.Rows.Add(newRow);
            return newRow;
        }
    }

    /// <summary>
    /// Sets the whole table's preferred width: -1 means automatic, and otherwise the value is a
    /// percentage or a size in points, as in SetColumnPreferredWidth.
    /// </summary>
    public DocumentTableProxy SetTablePreferredWidth(double preferredWidth, bool isPercentage = true)
    {
        if (table == null)
            throw new InvalidOperationException("No table found in the document.");

        if (preferredWidth == -1)
        {
            table.TableFormat.PreferredWidth = new TableWidth(0, TableWidthUnit.Auto);
        }
        else if (isPercentage)
        {
            table.TableFormat.PreferredWidth = new TableWidth(preferredWidth, TableWidthUnit.Percentage);
        }
        else
        {
            table.TableFormat.PreferredWidth = new TableWidth(preferredWidth, TableWidthUnit.Points);
        }

        return this;
    }

    /// <summary>
    /// Turns named TableStyleOptions on when include is true and off when it is false. Names come
    /// as a comma-separated list, trimmed and parsed by Enum.TryParse; that parse is case-sensitive
    /// and also accepts numeric strings. For example, (false, "FirstColumn, BandedRows") clears
    /// both flags.
    /// </summary>
    public DocumentTableProxy UpdateTableStyleOptions(bool include, string options)
    {
        string[] optionArray = options.Split(',');

        foreach (var option in optionArray)
        {
            if (Enum.TryParse(option.Trim(), out TableStyleOptions tableStyleOption))
            {
                if (include)
                {
                    // Flags are combined bitwise, so options not named in the list keep their
                    // current state.
                    table.TableFormat.StyleOptions |= tableStyleOption;
                }
                else
                {
                    table.TableFormat.StyleOptions &= ~tableStyleOption;
                }
            }
            else
            {
                // Any unparsable name, including the empty string that results from an empty
                // options argument, throws. Names earlier in the list have already been applied by
                // then.
                throw new ArgumentException($"Invalid style option: {option}");
            }
        }

        return this;
    }

    /// <summary>
    /// Appends a row with no cells, ready for the CreateCellAs* methods. The TableNormal call only
    /// ensures the style exists in the document; the row itself gets no style.
    /// </summary>
    public TableRow AddEmptyRow()
    {
        TableRow row = new TableRow(table.Document);
        ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);
        table.Rows.Add(row);

        return row;
    }

    /// <summary>
    /// Appends a vertically centred cell with the given text to the end of the row and returns that
    /// row for chaining. These CreateCellAs* cells take no TableNormal style, unlike cells filled
    /// through SetColumnProps or AddRowToTable.
    /// </summary>
    public TableRow CreateCellAsString(TableRow row, string value, HorizontalAlignment alignment = HorizontalAlignment.Left)
    {
        TableCell cell = new TableCell(table.Document);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

        Paragraph paragraph = new Paragraph(table.Document, value);
        paragraph.ParagraphFormat.Alignment = alignment;
        cell.Blocks.Add(paragraph);
        row.Cells.Add(cell);
        return row;
    }

    /// <summary>
    /// Integers default to right alignment and are written with ToString, which uses the current
    /// culture.
    /// </summary>
    public TableRow CreateCellAsInt(TableRow row, int value, HorizontalAlignment alignment = HorizontalAlignment.Right)
    {
        TableCell cell = new TableCell(table.Document);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

        Paragraph paragraph = new Paragraph(table.Document, value.ToString());
        paragraph.ParagraphFormat.Alignment = alignment;
        cell.Blocks.Add(paragraph);
        row.Cells.Add(cell);
        return row;
    }

    public TableRow CreateCellAsDecimal(TableRow row, decimal value, HorizontalAlignment alignment = HorizontalAlignment.Right)
    {
        TableCell cell = new TableCell(table.Document);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

        // The F2 format always gives two decimals in the current culture, for example 3.14159
        // becomes 3.14, or 3,14 where a comma is the decimal separator.
        Paragraph paragraph = new Paragraph(table.Document, value.ToString("F2"));
        paragraph.ParagraphFormat.Alignment = alignment;
        cell.Blocks.Add(paragraph);
        row.Cells.Add(cell);
        return row;
    }

    public TableRow CreateCellAsDateTime(TableRow row, DateTime value, HorizontalAlignment alignment = HorizontalAlignment.Center)
    {
        TableCell cell = new TableCell(table.Document);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;
        // A fixed year-month-day pattern, independent of helper.DateFormat and of the dd-MM-yyyy
        // default used by SetCellAsDateTime.
        string fmt = "yyyy-MM-dd";
        Paragraph paragraph = new Paragraph(table.Document, value.ToString(fmt));
        paragraph.ParagraphFormat.Alignment = alignment;
        cell.Blocks.Add(paragraph);

        row.Cells.Add(cell);
        return row;
    }

    public TableRow CreateCellAsBool(TableRow row, bool value, HorizontalAlignment alignment = HorizontalAlignment.Center)
    {
        TableCell cell = new TableCell(table.Document);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

        // The literal strings match what bool.ToString returns, so these cells read the same as
        // cells written by SetCellAsBool.
        Paragraph paragraph = new Paragraph(table.Document, value ? "True" : "False");
        paragraph.ParagraphFormat.Alignment = alignment;

        cell.Blocks.Add(paragraph);
        row.Cells.Add(cell);
        return row;
    }


    /// <summary>
    /// Merges a rectangle of cells into its top-left cell by setting ColumnSpan and RowSpan and
    /// removing the cells it covers. Only the start row's length is checked against endCellIndex; a
    /// shorter row in the range makes the removal below throw.
    /// </summary>
    public DocumentTableProxy MergeCells(int startRowIndex, int startCellIndex, int endRowIndex, int endCellIndex)
    {
        if (startRowIndex > endRowIndex) throw new ArgumentException("Start row index cannot be greater than end row index.");
        if (startCellIndex > endCellIndex) throw new ArgumentException("Start cell index cannot be greater than end cell index.");

        if (startRowIndex < 0 || startRowIndex >= table.Rows.Count || endRowIndex < 0 || endRowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException("Row index is out of range.");

        if (startCellIndex < 0 || endCellIndex >= table.Rows[startRowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException("Cell index is out of range.");

        // In every row of the range, the cells right of startCellIndex up to endCellIndex are
        // deleted. Only the top row's start cell receives the ColumnSpan.
        for (int rowIdx = startRowIndex; rowIdx <= endRowIndex; rowIdx++)
        {
            var row = table.Rows[rowIdx];
            TableCell startCell = row.Cells[startCellIndex];

            if (rowIdx == startRowIndex)
            {
                startCell.ColumnSpan = endCellIndex - startCellIndex + 1;
            }

            for (int cellIdx = startCellIndex + 1; cellIdx <= endCellIndex; cellIdx++)
            {
                row.Cells.RemoveAt(startCellIndex + 1);
            }
        }

        TableRow topRow = table.Rows[startRowIndex];
        TableCell mainStartCell = topRow.Cells[startCellIndex];
        mainStartCell.RowSpan = endRowIndex - startRowIndex + 1;

        // After the top-left cell receives the RowSpan, each lower row also loses its cell at
        // startCellIndex. For example, merging (0,0) to (1,1) in a 3-column table leaves row 0 as
        // [span cell, third cell] and row 1 with only its third cell.
        for (int rowIdx = startRowIndex + 1; rowIdx <= endRowIndex; rowIdx++)
        {
            var row = table.Rows[rowIdx];
            row.Cells.RemoveAt(startCellIndex);
        }

        return this;
    }

    /// <summary>
    /// Restyles one cell. It sets TableNormal on the cell's first paragraph, sets or clears bold on
    /// that paragraph's runs, sets its alignment, and fills the cell background. The defaults apply
    /// a white background and alignment value 0 on every call, so they overwrite earlier settings
    /// unless the caller passes the values it wants.
    /// </summary>
    public DocumentTableProxy SetCellStyle(int rowIndex, int cellIndex, bool isBold = false, int alignment = 0,
        string backgroundColor = "#FFFFFF")
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");

        var cell = table.Rows[rowIndex].Cells[cellIndex];
        // If the cell holds no paragraph, a fresh one is used and then added at the end of the
        // cell below. An existing paragraph is changed in place.
        var paragraph = cell.Blocks.OfType<Paragraph>().FirstOrDefault() ?? new Paragraph(helper.GetDocument());
        var normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

        paragraph.ParagraphFormat.Style = normalParagraphStyle;

        foreach (var inline in paragraph.Inlines)
        {
            if (inline is Run run)
            {
                run.CharacterFormat.Bold = isBold;
            }
        }

        paragraph.ParagraphFormat.Alignment = (HorizontalAlignment)alignment;

        ColorConverter colorConverter = new ColorConverter();
        // ColorConverter accepts names such as Red as well as hex strings such as #FF8800. Only
        // red, green and blue carry over to the GemBox colour, so any alpha is dropped. An unknown
        // string makes the converter throw.
        var convertedColor = (System.Drawing.Color)colorConverter.ConvertFromString(backgroundColor);
        cell.CellFormat.BackgroundColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);

        if (!cell.Blocks.Contains(paragraph))
        {
            cell.Blocks.Add(paragraph);
        }


        return this;
    }

    /// <summary>
    /// Applies row-wide formatting to every cell's first paragraph. Bold is always set to isBold.
    /// Alignment -1, or an empty background or font colour, leaves that setting unchanged, and
    /// vertical alignment is always centred.
    /// </summary>
    public DocumentTableProxy SetRowStyle(int rowIndex, bool isBold = false, int alignment = -1,
        string backgroundColor = "", string fontColor = "")
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");

        var row = table.Rows[rowIndex];
        foreach (var cell in row.Cells)
        {
            var paragraph = cell.Blocks.OfType<Paragraph>().FirstOrDefault() ?? new Paragraph(helper.GetDocument());
            ParagraphStyle normalParagraphStyle = CreateTableNormalParagraphStyle(helper.GetDocument(), 10);

            paragraph.ParagraphFormat.Style = normalParagraphStyle;

            foreach (var inline in paragraph.Inlines)
            {
                if (inline is Run run)
                {
                    run.CharacterFormat.Bold = isBold;
                }
            }

            if (alignment > -1)
            {
                HorizontalAlignment horizontalAlignment = (HorizontalAlignment)alignment;
                paragraph.ParagraphFormat.Alignment = horizontalAlignment;
            }

            cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;

            if (!string.IsNullOrEmpty(backgroundColor))
            {
                ColorConverter colorConverter = new ColorConverter();
                var convertedColor = (System.Drawing.Color)colorConverter.ConvertFromString(backgroundColor);
                cell.CellFormat.BackgroundColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);
            }

            if (!string.IsNullOrEmpty(fontColor))
            {
                ColorConverter colorConverter = new ColorConverter();
                var convertedColor = (System.Drawing.Color)colorConverter.ConvertFromString(fontColor);
                // Font colour goes on the existing runs only, so text added to the row later will
                // not carry it.
                foreach (var run in paragraph.Inlines.OfType<Run>())
                {
                    run.CharacterFormat.FontColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);
                }
            }

            if (!cell.Blocks.Contains(paragraph))
            {
                cell.Blocks.Add(paragraph);
            }
        }

        return this;
    }

    /// <summary>
    /// Removes all blocks from each cell of the row but keeps the cells and their cell formats, so
    /// the row's shape and fills survive.
    /// </summary>
    public DocumentTableProxy ClearRowContent(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je nevalidan.");
        }

        var row = table.Rows[rowIndex];

        foreach (var cell in row.Cells)
        {
            cell.Blocks.Clear();
        }

        return this;
    }

    /// <summary>
    /// Replaces a cell's content with one paragraph of text while keeping the first paragraph's
    /// formatting, including its style and alignment. Character formatting of the old runs is not
    /// carried over. Alignment -1 keeps the cloned alignment, and any other value overrides it. The
    /// cell is always vertically centred.
    /// </summary>
    public DocumentTableProxy SetCellAsString(int rowIndex, int cellIndex, string value, int alignment = -1)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je nevalidan.");
        }

        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Indeks ćelije je nevalidan.");
        }

        var cell = table.Rows[rowIndex].Cells[cellIndex];
        // The format is cloned before the Clear below, because after clearing the old paragraph is
        // no longer part of the cell.
        var paragraphFormat = cell.Blocks.OfType<Paragraph>().FirstOrDefault()?.ParagraphFormat.Clone();

        cell.Blocks.Clear();
        var paragraph = new Paragraph(table.Document, value);

        if (paragraphFormat != null)
        {
            paragraph.ParagraphFormat = paragraphFormat;
        }

        if (alignment > -1)
        {
            // The value passes through a byte before the enum cast, so only its low 8 bits count.
            var byteValue = (byte)alignment;
            paragraph.ParagraphFormat.Alignment = (HorizontalAlignment)byteValue;
        }

        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;
        cell.Blocks.Add(paragraph);


        return this;
    }


    /// <summary>
    /// Like SetCellAsString, but it takes a row object, such as one returned by AddEmptyRow or
    /// GetRow, instead of a row index. It builds a plain paragraph with one run, so no earlier
    /// paragraph format or TableNormal style is kept.
    /// </summary>
    public DocumentTableProxy SetRowCellAsString(TableRow row, int cellIndex, string value, int alignment = -1)
    {
        if (row == null)
        {
            throw new ArgumentNullException(nameof(row));
        }

        if (cellIndex < 0 || cellIndex >= row.Cells.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(cellIndex));
        }

        var cell = row.Cells[cellIndex];

        cell.Blocks.Clear();
        Paragraph paragraph = new Paragraph(helper.GetDocument());
        Run run = new Run(helper.GetDocument(), value);

        if (alignment != -1)
        {
            paragraph.ParagraphFormat.Alignment = (HorizontalAlignment)alignment;
        }

        paragraph.Inlines.Add(run);
        cell.CellFormat.VerticalAlignment = VerticalAlignment.Center;
        cell.Blocks.Add(paragraph);

        return this;
    }

    /// <summary>
    /// Integer and decimal setters default to right alignment and write value.ToString in the
    /// current culture. The decimal form keeps the value's own scale, for example 2.50m prints as
    /// 2.50, unlike the fixed two decimals of CreateCellAsDecimal.
    /// </summary>
    public DocumentTableProxy SetCellAsInt(int rowIndex, int cellIndex, int value, int alignment = (int)HorizontalAlignment.Right)
    {
        SetCellAsString(rowIndex, cellIndex, value.ToString(), alignment);
        return this;
    }

    public DocumentTableProxy SetRowCellAsInt(TableRow row, int cellIndex, int value, int alignment = (int)HorizontalAlignment.Right)
    {
        SetRowCellAsString(row, cellIndex, value.ToString(), alignment);
        return this;
    }

    public DocumentTableProxy SetCellAsDecimal(int rowIndex, int cellIndex, decimal value, int alignment = (int)HorizontalAlignment.Right)
    {
        SetCellAsString(rowIndex, cellIndex, value.ToString(), alignment);
        return this;
    }

    public DocumentTableProxy SetRowCellAsDecimal(TableRow row, int cellIndex, decimal value, int alignment = (int)HorizontalAlignment.Right)
    {
        SetRowCellAsString(row, cellIndex, value.ToString(), alignment);
        return this;
    }

    /// <summary>
    /// A null or empty dateFormat falls back to helper.DateFormat; otherwise the given pattern,
    /// dd-MM-yyyy by default, formats the value.
    /// </summary>
    public DocumentTableProxy SetCellAsDateTime(int rowIndex, int cellIndex, DateTime value, string dateFormat = "dd-MM-yyyy", int alignment = -1)
    {
        if (string.IsNullOrEmpty(dateFormat))
        {
            dateFormat = this.helper.DateFormat;
        }

        SetCellAsString(rowIndex, cellIndex, value.ToString(dateFormat), alignment);
        return this;
    }

    public DocumentTableProxy SetRowCellAsDateTime(TableRow row, int cellIndex, DateTime value, string dateFormat = "dd-MM-yyyy", int alignment = -1)
    {
        if (string.IsNullOrEmpty(dateFormat))
        {
            dateFormat = this.helper.DateFormat;
        }

        SetRowCellAsString(row, cellIndex, value.ToString(dateFormat), alignment);
        return this;
    }

    /// <summary>
    /// Writes True or False and passes -1, so the cell keeps its existing alignment.
    /// </summary>
    public DocumentTableProxy SetCellAsBool(int rowIndex, int cellIndex, bool value)
    {
        SetCellAsString(rowIndex, cellIndex, value.ToString(), -1);
        return this;
    }

    public DocumentTableProxy SetRowCellAsBool(TableRow row, int cellIndex, bool value)
    {
        SetRowCellAsString(row, cellIndex, value.ToString(), -1);
        return this;
    }

    public int GetRowCount()
    {
        return table.Rows.Count;
    }

    /// <summary>
    /// A cell merged with ColumnSpan counts once here, so the result is the number of cell objects,
    /// not grid columns.
    /// </summary>
    public int GetCellCountInRow(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda nije validan.");
        }

        return table.Rows[rowIndex].Cells.Count;
    }

    public TableRow GetRow(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");
        }

        return table.Rows[rowIndex];
    }

    /// <summary>
    /// Places an image file in a cell. If both width and height are positive they are used as the
    /// size. If only one is positive, it replaces that dimension of the picture's initial layout
    /// and the other dimension stays as the picture was created. If neither is positive, the
    /// initial size is kept.
    /// </summary>
    public DocumentTableProxy AddImageToCell(int rowIndex, int cellIndex, string imagePath, double width = -1, double height = -1, bool addToNewParagraph = false)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");
        if (string.IsNullOrEmpty(imagePath))
            throw new ArgumentNullException(nameof(imagePath));

        var cell = table.Rows[rowIndex].Cells[cellIndex];

        var picture = new Picture(helper.GetDocument(), imagePath);

        if (width > 0 && height > 0)
        {
            picture.Layout = new InlineLayout(new Size(width, height));

        }
        else if (width > 0)
        {
            picture.Layout = new InlineLayout(new Size(width, picture.Layout.Size.Height));
        }
        else if (height > 0)
        {
            picture.Layout = new InlineLayout(new Size(picture.Layout.Size.Width, height));
        }

        // With addToNewParagraph, all existing cell content is replaced by a paragraph holding
        // only the picture. Otherwise the picture is appended inline to the last paragraph, and
        // one is created if the cell has none.
        if (addToNewParagraph)
        {
            var paragraph = new Paragraph(helper.GetDocument());
            paragraph.Inlines.Add(picture);
            cell.Blocks.Clear();
            cell.Blocks.Add(paragraph);
        }
        else
        {
            var lastParagraph = cell.Blocks.OfType<Paragraph>().LastOrDefault();
            if (lastParagraph == null)
            {
                lastParagraph = new Paragraph(helper.GetDocument());
                cell.Blocks.Add(lastParagraph);
            }
            lastParagraph.Inlines.Add(picture);
        }

        return this;
    }

    /// <summary>
    /// Returns the cell's text from its content range. This text can end with paragraph break
    /// characters, which is why FindCellByContent and GetTableDescription trim \r and \n.
    /// </summary>
    public string GetCellData(int rowIndex, int cellIndex)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");
        var cell = table.Rows[rowIndex].Cells[cellIndex];
        return cell.Content.ToString();
    }

    /// <summary>
    /// Serialises each cell's text in the row as a JSON array of strings, in the same format that
    /// InsertRow and UpdateRowInTable accept.
    /// </summary>
    public string GetRowData(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        var row = table.Rows[rowIndex];
        return JsonConvert.SerializeObject(row.Cells.Select(cell => cell.Content.ToString()).ToList());
    }

    /// <summary>
    /// Bounds are checked against row 0 only, so every row must have more than columnIndex cells or
    /// the indexer throws; an empty table fails at Rows[0].
    /// </summary>
    public string GetColumnData(int columnIndex)
    {
        if (columnIndex < 0 || columnIndex >= table.Rows[0].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(columnIndex), "Invalid column index.");
        var column = table.Rows.Select(row => row.Cells[columnIndex].Content.ToString()).ToList();
        return JsonConvert.SerializeObject(column);
    }

    /// <summary>
    /// Inserts a row at rowIndex, where an index equal to the row count appends at the end. The row
    /// gets one plain cell per JSON value, with no copied formatting and no TableNormal style. The
    /// method returns the new row's text as JSON, which lets the caller confirm what was written.
    /// </summary>
    public string InsertRow(int rowIndex, string jsonCellValues)
    {
        if (rowIndex < 0 || rowIndex > table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");

        if (string.IsNullOrEmpty(jsonCellValues))
            throw new ArgumentException("JSON string cannot be null or empty", nameof(jsonCellValues));

        var cellValues = JsonConvert.DeserializeObject<List<string>>(jsonCellValues);

        if (cellValues == null || cellValues.Count == 0)
            throw new ArgumentException("Invalid JSON data", nameof(jsonCellValues));

        TableRow newRow = new TableRow(table.Document);
        foreach (var cellValue in cellValues)
        {
            TableCell newCell = new TableCell(table.Document);
            newCell.Blocks.Add(new Paragraph(table.Document, cellValue));
            newRow.Cells.Add(newCell);
        }

        table.Rows.Insert(rowIndex, newRow);

        var updatedRowValues = JsonConvert.SerializeObject(newRow.Cells.Select(cell => cell.Content.ToString()).ToList());

        return updatedRowValues;
    }

    /// <summary>
    /// Removes the cell at columnIndex from every row, with bounds checked against row 0 as in
    /// GetColumnData.
    /// </summary>
    public DocumentTableProxy DeleteColumn(int columnIndex)
    {
        if (columnIndex < 0 || columnIndex >= table.Rows[0].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(columnIndex), "Invalid column index.");

        foreach (var row in table.Rows)
        {
            row.Cells.RemoveAt(columnIndex);
        }

        return this;
    }

    /// <summary>
    /// Searches row by row, left to right, and reports the first cell whose text, with trailing \r
    /// and \n trimmed, equals content. Matching is ordinal and ignores case unless isCaseSensitive
    /// is set. When nothing matches, both indexes come back as -1 with a false result.
    /// </summary>
    public bool FindCellByContent(string content, out int rowIndex, out int cellIndex, bool isCaseSensitive = false)
    {
        for (var rowIdx = 0; rowIdx < table.Rows.Count; rowIdx++)
        {
            for (var cellIdx = 0; cellIdx < table.Rows[rowIdx].Cells.Count; cellIdx++)
            {
                var cellContent = table.Rows[rowIdx].Cells[cellIdx].Content.ToString().TrimEnd('\r', '\n');

                if (isCaseSensitive)
                {
                    if (cellContent == content)
                    {
                        rowIndex = rowIdx;
                        cellIndex = cellIdx;
                        return true;
                    }
                }
                else
                {
                    if (string.Equals(cellContent, content, StringComparison.OrdinalIgnoreCase))
                    {
                        rowIndex = rowIdx;
                        cellIndex = cellIdx;
                        return true;
                    }
                }
            }
        }

        rowIndex = -1;
        cellIndex = -1;
        return false;
    }

    /// <summary>
    /// Sets the outer borders of the cell at columnIndex in each row long enough to have it.
    /// borderStyle is parsed without regard to case, so single maps to BorderStyle.Single. An
    /// unknown style name or colour throws before any cell changes.
    /// </summary>
    public DocumentTableProxy SetColumnBorders(int columnIndex, string borderStyle, string borderColor, double borderWidth)
    {
        var style = (BorderStyle)Enum.Parse(typeof(BorderStyle), borderStyle, true);
        ColorConverter colorConverter = new ColorConverter();
        var convertedColor = (System.Drawing.Color)colorConverter.ConvertFromString(borderColor);
        var color = new Color(convertedColor.R, convertedColor.G, convertedColor.B);

        foreach (var row in table.Rows)
        {
            if (columnIndex < row.Cells.Count)
            {
                var cell = row.Cells[columnIndex];
                cell.CellFormat.Borders.SetBorders(
                    MultipleBorderTypes.Outside, style, color, borderWidth);
            }
        }
        return this;
    }

    /// <summary>
    /// Takes a JSON array of string arrays and adds each one through AddRowToTable with default
    /// arguments. Each new row therefore copies the formats of whatever row is last at that moment,
    /// and the table must already have at least one row.
    /// </summary>
    public DocumentTableProxy AddMultipleRows(string jsonRows)
    {
        var rows = JsonConvert.DeserializeObject<List<List<string>>>(jsonRows);

        if (rows == null || rows.Count == 0)
            throw new ArgumentException("Invalid JSON data", nameof(jsonRows));

        foreach (var rowValues in rows)
        {
            var jsonCellValues = JsonConvert.SerializeObject(rowValues);
            AddRowToTable(jsonCellValues);
        }

        return this;
    }

    /// <summary>
    /// Rewrites only the first case-insensitive match, keeping its paragraph format. If no cell
    /// matches, nothing happens and no error is raised.
    /// </summary>
    public DocumentTableProxy UpdateCellByContent(string currentContent, string newContent)
    {
        if (FindCellByContent(currentContent, out int rowIndex, out int cellIndex))
        {
            SetCellAsString(rowIndex, cellIndex, newContent);
        }

        return this;
    }

    /// <summary>
    /// Reorders all rows, header included, by the text in one column using the default
    /// culture-aware string order. Numbers therefore sort as text, for example 10 before 9. Every
    /// row must have that column. Descending order reverses the stable ascending result, so rows
    /// with equal keys also swap their relative order.
    /// </summary>
    public DocumentTableProxy SortRowsByColumn(int columnIndex, bool ascending = true)
    {
        var rowsList = table.Rows.OrderBy(row => row.Cells[columnIndex].Content.ToString()).ToList();

        if (!ascending)
        {
            rowsList.Reverse();
        }

        // Rows are taken out and added back in the sorted sequence, since the collection is
        // rebuilt rather than sorted in place.
        table.Rows.Clear();
        foreach (var row in rowsList)
        {
            table.Rows.Add(row);
        }

        return this;
    }

    /// <summary>
    /// Sets only the cell fill, parsing the colour string with ColorConverter as SetCellStyle does.
    /// </summary>
    public DocumentTableProxy SetCellBackgroundColor(int rowIndex, int cellIndex, string backgroundColor)
    {

        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");

        var cell = table.Rows[rowIndex].Cells[cellIndex];
        ColorConverter colorConverter = new ColorConverter();
        var convertedColor = (System.Drawing.Color)colorConverter.ConvertFromString(backgroundColor);
        cell.CellFormat.BackgroundColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);

        return this;
    }

    /// <summary>
    /// Changes the font of the runs in the cell's first paragraph only. A cell without a paragraph
    /// just gains an empty one, which has no runs and so shows no visible change.
    /// </summary>
    public DocumentTableProxy SetCellFont(int rowIndex, int cellIndex, string fontName, double fontSize)
    {
        if (rowIndex < 0 || rowIndex >= table.Rows.Count)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Invalid row index.");
        if (cellIndex < 0 || cellIndex >= table.Rows[rowIndex].Cells.Count)
            throw new ArgumentOutOfRangeException(nameof(cellIndex), "Invalid cell index.");

        var cell = table.Rows[rowIndex].Cells[cellIndex];
        var paragraph = cell.Blocks.OfType<Paragraph>().FirstOrDefault() ?? new Paragraph(helper.GetDocument());

        foreach (var run in paragraph.Inlines.OfType<Run>())
        {
            run.CharacterFormat.FontName = fontName;
            run.CharacterFormat.Size = fontSize;
        }

        if (!cell.Blocks.Contains(paragraph))
        {
            cell.Blocks.Add(paragraph);
        }

        return this;
    }

    /// <summary>
    /// Hands the table to the helper to be placed in the document under an optional naslov, passing
    /// 0 as the third argument, and returns the proxy the helper returns.
    /// </summary>
    public DocumentTableProxy AddTableToNewParagraph(string naslov = "")
    {
        if (helper.GetDocument() == null)
            throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        return helper.AddTableToNewParagraph(table, naslov, 0);
    }

    /// <summary>
    /// Builds a plain-text outline with one line per row, such as Row 1: | Name | Cell 2 |. Empty
    /// cells are shown by their 1-based position, line breaks are removed from cell text, and
    /// horizontally merged cells are noted with their span.
    /// </summary>
    public string GetTableDescription()
    {
        StringBuilder description = new StringBuilder();

        for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
        {
            var row = table.Rows[rowIndex];
            description.Append($"Row {rowIndex + 1}: |");

            for (int cellIndex = 0; cellIndex < row.Cells.Count; cellIndex++)
            {
                var cell = row.Cells[cellIndex];
                string cellContent = cell.Content.ToString().TrimEnd('\r', '\n');
                cellContent = cellContent.Replace("\r", "").Replace("\n", "").Replace("\v", "");

                if (string.IsNullOrEmpty(cellContent))
                {
                    cellContent = $"Cell {cellIndex + 1}";
                }

                if (cell.ColumnSpan > 1)
                {
                    description.Append($" {cellContent} (merged {cell.ColumnSpan} cells) |");
                }
                else
                {
                    description.Append($" {cellContent} |");
                }
            }

            description.AppendLine();
        }

        return description.ToString();
    }

    /// <summary>
    /// Generates a script that rebuilds this table through oHelper and oDocTable calls. The script
    /// creates a grid of row count by widest row, replays merges, gives every column centred
    /// alignment and 33 percent width, and writes each cell's text. It then sets the style options
    /// and adds the table to the document. An empty table makes Max throw.
    /// </summary>
    public string GenerateVfpScriptForTable()
    {
        StringBuilder script = new StringBuilder();

        var rowCount = table.Rows.Count;
        var colCount = table.Rows.Max(row => row.Cells.Count);

        script.AppendLine($"oDocTable = oHelper.CreateTableWithRowsAndColumns({rowCount}, {colCount})");

        foreach (var row in table.Rows)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.ColumnSpan > 1 || cell.RowSpan > 1)
                {
                    // Merge positions use the cell's index in the row's cell list. After earlier
                    // merges have removed cells, this index can differ from the grid column.
                    var startRow = table.Rows.IndexOf(row);
                    var startCol = row.Cells.IndexOf(cell);
                    var endRow = startRow + cell.RowSpan - 1;
                    var endCol = startCol + cell.ColumnSpan - 1;
                    script.AppendLine($"oDocTable.MergeCells({startRow}, {startCol}, {endRow}, {endCol})");
                }
            }
        }

        for (var col = 0; col < colCount; col++)
        {
            script.AppendLine($"oDocTable.SetColumnProps({col}, {(byte)HorizontalAlignment.Center},33)");
        }

        for (var rowIdx = 0; rowIdx < rowCount; rowIdx++)
        {
            // Every row is walked to the widest row's cell count. GetCellData throws for cells a
            // short row lacks, and the catch skips those cells instead of stopping the script.
            for (var cellIdx = 0; cellIdx < colCount; cellIdx++)
            {
                try
                {
                    string cellContent = this.GetCellData(rowIdx, cellIdx);
                    cellContent = cellContent.Replace("\r", "").Replace("\n", "").Replace("\u000B", "");
                    // Single quotes would end the script's quoted string, so each one is emitted
                    // as a concatenated CHR(39). For example, O'Neil becomes 'O' + CHR(39) +
                    // 'Neil'.
                    cellContent = cellContent.Replace("'", "' + CHR(39) + '");

                    script.AppendLine($"oDocTable.SetCellAsString({rowIdx}, {cellIdx}, '{cellContent}')");
                }
                catch (Exception)
                {
                    // Ignore exceptions
                }
            }
        }

        // These two calls mirror UpdateTableStyleOptions: first and banded styling off, header row
        // on. The options are passed as the comma-separated names that method parses.
        script.AppendLine($"oDocTable.UpdateTableStyleOptions(.F., 'FirstColumn, BandedRows')");
        script.AppendLine($"oDocTable.UpdateTableStyleOptions(.T., 'FirstRow')");

        script.AppendLine($"oDocTable = oHelper.AddTableToNewParagraph(oDocTable.GetTable(), ' ')");
        return script.ToString();
    }

    /// <summary>
    /// The integer is cast unchecked to HorizontalAlignment and set on the table as a whole, not on
    /// cell paragraphs.
    /// </summary>
    public DocumentTableProxy SetTableAlignment(int alignment = (int)HorizontalAlignment.Left)
    {
        var horizontalAlignment = (HorizontalAlignment)alignment;
        this.GetTable().TableFormat.Alignment = horizontalAlignment;
        return this;
    }

    /// <summary>
    /// Returns a new proxy over a copy of the table that shares this proxy's helper. The copy is
    /// not placed anywhere in the document until it is added, for example through
    /// AddTableToNewParagraph.
    /// </summary>
    public DocumentTableProxy CloneTableProxy(bool cloneDescendants = true)
    {
        var clonedTable = this.table.Clone(cloneDescendants);
        var clonedTableProxy = new DocumentTableProxy(this.helper, clonedTable);
        return clonedTableProxy;
    }
}
