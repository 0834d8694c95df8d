/*
 * Tests DataTableProxy, the table wrapper that DocumentHelper creates, together with the static
 * helpers in DocumentServices and DataTableExt. The tests cover typed column and cell edits, JSON,
 * CSV, XML and tab-delimited round trips, filtering and sorting, conversion to a document table,
 * and field-name cleanup. Each test makes a fresh helper through NewHelper, which sets the license
 * before CreateDocumentModel. Artikli builds the shared two-row sample: one column name holds a
 * space and a diacritic, and one value holds a comma, the very cases the exporters rewrite.
 * Temporary files get unique names in the temp folder and are deleted once a test's asserts have
 * passed.
 */
using System.Data;
using System.Globalization;
using System.Text;
using csExportDocx;
using GemBox.Document;
using GemBox.Document.Tables;
using Xunit;

public class DataTableTests
{
    static DocumentHelper NewHelper()
    {
        DocumentHelper.SetLicense("FREE-LIMITED-KEY");
        return DocumentHelper.CreateDocumentModel();
    }

    /// <summary>
    /// A new GUID name on every call, so files from different tests never share a path.
    /// </summary>
    static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);

    static DataTableProxy Artikli(DocumentHelper h)
    {
        var p = new DataTableProxy(h, new DataTable("artikli"));
        p.AddStringColumn("Šifra artikla");
        p.AddDecimalColumn("cena");
        p.AddRow(); p.AddString("Šifra artikla", "Kafa, crna"); p.AddDecimal("cena", 1.5m);
        p.AddRow(); p.AddString("Šifra artikla", "Čaj"); p.AddDecimal("cena", 0.5m);
        return p;
    }

    [Fact]
    public void Proxy_ColumnsRowsUpdatesAndRemovals()
    {
        var p = NewHelper().CreateDataTable();
        p.AddStringColumn("naziv", 5); p.AddInt32Column("kol"); p.AddDecimalColumn("cena");
        p.AddBooleanColumn("aktivan"); p.AddDateTimeColumn("datum"); p.AddTimeSpanColumn("trajanje");
        Assert.Throws<IndexOutOfRangeException>(() => p.AddString("naziv", "x")); // no rows yet
        // AddRow returns the index of the row it adds: 0 here and 1 for the next call.
        Assert.Equal(0, p.AddRow());
        p.AddString("naziv", "Kafa"); p.AddInt32("kol", 2); p.AddDecimal("cena", 1.5m);
        // A null DateTime is accepted as a cell value.
        p.AddBoolean("aktivan", true); p.AddDateTime("datum", null); p.AddTimeSpan("trajanje", TimeSpan.FromMinutes(5));
        Assert.Equal(1, p.AddRow());
        // The limit holds on the second row too: predugo has 7 characters against the column's 5.
        Assert.Throws<ArgumentException>(() => p.AddString("naziv", "predugo")); // MaxLength 5

        var d = new DateTime(2024, 3, 1);
        p.UpdateStringCell(1, "naziv", "Čaj"); p.UpdateInt32Cell(1, "kol", 3); p.UpdateDecimalCell(1, "cena", 2m);
        p.UpdateBooleanCell(1, "aktivan", false); p.UpdateDateTimeCell(1, "datum", d); p.UpdateTimeSpanCell(1, "trajanje", TimeSpan.Zero);
        // Updates address a row by index and a column by name: an unknown name throws
        // ArgumentException, and row 2, past the two existing rows, throws
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => p.UpdateStringCell(0, "nema", "x"));
        Assert.Throws<ArgumentOutOfRangeException>(() => p.UpdateDecimalCell(2, "cena", 1m));
        var dt = p.AsDataTable();
        // ItemArray shows each cell stored with its column's type: int, decimal, bool, DateTime
        // and TimeSpan.
        Assert.Equal(new object[] { "Čaj", 3, 2m, false, d, TimeSpan.Zero }, dt.Rows[1].ItemArray);

        // Once row 0 is removed, the old row 1 is the only one, so index 1 is out of range;
        // removing the same column twice throws.
        p.RemoveRow(0);
        Assert.Equal(1, p.GetRowCount());
        Assert.Throws<ArgumentOutOfRangeException>(() => p.RemoveRow(1));
        p.RemoveColumn("trajanje");
        Assert.Throws<ArgumentException>(() => p.RemoveColumn("trajanje"));
    }

    [Fact]
    public void Json_RoundTrip()
    {
        var h = NewHelper();
        string json = Artikli(h).AsJson();
        // AsJson writes an array of row objects keyed by the column names as given, with the space
        // and diacritic kept and decimals written as JSON numbers.
        Assert.Equal("[{\"Šifra artikla\":\"Kafa, crna\",\"cena\":1.5},{\"Šifra artikla\":\"Čaj\",\"cena\":0.5}]", json);
        var p = h.CreateDataTable();
        p.AddInt32Column("staro");
        // JsonToDataTable returns the same proxy and replaces its columns, so the earlier staro
        // column is gone.
        Assert.Same(p, p.JsonToDataTable(json));
        Assert.Equal(new[] { "Šifra artikla", "cena" }, p.AsDataTable().Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // The static DocumentServices pair gives back the same text when indenting is off; passing
        // true adds line breaks.
        Assert.Equal(json, DocumentServices.DataTableToJson(DocumentServices.JsonToDataTable(h, json).AsDataTable(), false));
        Assert.Contains(Environment.NewLine, p.DataTableToJson(true));
        // JSON null yields a table with no columns instead of an error.
        Assert.Empty(h.JsonToDataTable("null").AsDataTable().Columns);
    }

    [Fact]
    public void Files_CsvAndXml()
    {
        var h = NewHelper();
        var p = Artikli(h);
        string csv = TempFile(".csv"), xml = TempFile(".xml");
        p.SaveAsCsv(csv);
        // CSV header names lose their diacritics and have spaces turned into underscores (Šifra
        // artikla → Sifra_artikla). A comma inside a value becomes a semicolon, so the row keeps
        // two fields, while Č in a value is kept.
        Assert.Equal(new[] { "Sifra_artikla,cena", "Kafa; crna,1.5", "Čaj,0.5" }, File.ReadAllLines(csv));
        p.SaveAsXml(xml);
        // XML keeps the schema: cena comes back as decimal, and the column is still reachable
        // under its original name.
        var loaded = new DataTableProxy(h, new DataTable()).LoadFromXml(xml).AsDataTable();
        Assert.Equal(typeof(decimal), loaded.Columns["cena"].DataType);
        Assert.Equal("Čaj", loaded.Rows[1]["Šifra artikla"]);
        // A table built from JSON also saves to XML and loads back the same values.
        var unnamed = h.JsonToDataTable(p.AsJson());
        unnamed.SaveAsXml(xml);
        Assert.Equal("Čaj", h.CreateDataTable().LoadFromXml(xml).AsDataTable().Rows[1]["Šifra artikla"]);
        File.Delete(csv); File.Delete(xml);
    }

    [Fact]
    public void Files_TabDelimitedWithMiniSchemaAndCodePage1250()
    {
        // Sets the invariant culture, so the date and number parses below run under the same
        // culture on every machine; it stays set for the rest of the thread.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var h = NewHelper();
        string path = TempFile(".txt");
        // Written in code page 1250, which the first load below reads correctly without isUTF8, Š
        // and Đ included.
        File.WriteAllText(path, "D1\tamount\tnaziv\r\n6.5.2022.\t1,5\tŠljiva\r\n2022-05-07\t2\tĐak\r\n2022-05-08\t\tSok\r\n",
            CodePagesEncodingProvider.Instance.GetEncoding(1250));
        // The mini schema types d1 as date and amount as decimal. The header D1 matches d1, and
        // naziv, which is absent from the schema, stays text. Both 6.5.2022. and the ISO form
        // become DateOnly, 1,5 reads as 1.5, and an empty amount becomes DBNull.
        var dt = h.CreateDataTable().LoadFromTabDelimited(path, "d1:date,amount:decimal").AsDataTable();
        Assert.Equal(new object[] { new DateOnly(2022, 5, 6), 1.5m, "Šljiva" }, dt.Rows[0].ItemArray);
        Assert.Equal(new object[] { new DateOnly(2022, 5, 7), 2m, "Đak" }, dt.Rows[1].ItemArray);
        Assert.Equal(new object[] { new DateOnly(2022, 5, 8), DBNull.Value, "Sok" }, dt.Rows[2].ItemArray);

        var p = Artikli(h);
        // Saving and reloading with only cena typed brings the header back lower-cased
        // (sifra_artikla); the comma in Kafa, crna survives here, unlike in CSV.
        p.SaveAsTabDelimited(p.AsDataTable(), path);
        var back = p.LoadFromTabDelimited(path, "cena:decimal", "t", isUTF8: true).AsDataTable();
        Assert.Equal(new[] { "sifra_artikla", "cena" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new object[] { "Kafa, crna", 1.5m }, back.Rows[0].ItemArray);

        File.WriteAllText(path, "id\tnaziv\taktivan\r\n1\tKafa\ttrue\r\n2\tČaj\t\r\n\tSok\tfalse\r\n");
        // A plain-text file read as UTF-8; the int and boolean columns turn empty cells into
        // DBNull.
        var typed = h.CreateDataTable().LoadFromTabDelimited(path, "id:int,naziv:string,aktivan:boolean", isUTF8: true).AsDataTable();
        Assert.Equal(new object[] { 1, "Kafa", true }, typed.Rows[0].ItemArray);
        Assert.Equal(new object[] { 2, "Čaj", DBNull.Value }, typed.Rows[1].ItemArray);
        Assert.Equal(new object[] { DBNull.Value, "Sok", false }, typed.Rows[2].ItemArray);
        File.Delete(path);
    }

    [Fact]
    public void FilterAndSort_ReturnNewProxies()
    {
        var p = Artikli(NewHelper());
        // FilterRows and SortRows return new proxies; p itself still has Kafa, crna first, so
        // sorting did not reorder the source.
        var f = p.FilterRows("cena > 1");
        Assert.Equal("Kafa, crna", Assert.Single(f.AsDataTable().Rows.Cast<DataRow>())[0]);
        var s = p.SortRows("cena ASC");
        Assert.Equal("Čaj", s.AsDataTable().Rows[0][0]);
        Assert.Equal("Kafa, crna", p.AsDataTable().Rows[0][0]);
    }

    [Fact]
    public void CreateDocumentTable_HeaderRowsAndAlignment()
    {
        var h = NewHelper();
        // A table with no columns cannot become a document table.
        Assert.Throws<InvalidOperationException>(() => h.CreateDataTable().CreateDocumentTable());
        var p = Artikli(h);
        p.AddBooleanColumn("ok"); p.AddDateTimeColumn("datum");
        p.UpdateDateTimeCell(0, "datum", new DateTime(2024, 3, 1));
        // 80 is read as a percentage of the width.
        Table t = p.CreateDocumentTable(80).GetTable();
        Assert.Equal(new TableWidth(80, TableWidthUnit.Percentage), t.TableFormat.PreferredWidth);
        // One header row plus the two data rows.
        Assert.Equal(3, t.Rows.Count);
        Paragraph Par(int r, int c) => (Paragraph)t.Rows[r].Cells[c].Blocks[0];
        // The decimal column's header is right-aligned. The DateTime cell is written
        // day-month-year (1 March 2024 → 01-03-2024), the unset DateTime in the second data row
        // prints empty, and the boolean column is centred.
        Assert.Equal("cena\r\n", Par(0, 1).Content.ToString());
        Assert.Equal(HorizontalAlignment.Right, Par(0, 1).ParagraphFormat.Alignment);
        Assert.Equal("01-03-2024\r\n", Par(1, 3).Content.ToString());
        Assert.Equal("\r\n", Par(2, 3).Content.ToString());
        Assert.Equal(HorizontalAlignment.Center, Par(1, 2).ParagraphFormat.Alignment);
    }

    /// <summary>
    /// Kol is nullable, so ToDataTable has to store a null.
    /// </summary>
    record Stavka(string Naziv, int? Kol);

    [Fact]
    public void DataTableExt_Conversions()
    {
        string path = TempFile(".xml");
        File.WriteAllText(path, "<artikli><stavka><sifra>Šifra</sifra><kol>3</kol></stavka><stavka><sifra>B</sifra><kol>4</kol></stavka></artikli>",
            CodePagesEncodingProvider.Instance.GetEncoding(1250));
        // Reads the XML with code page 1250; kol is inferred as a non-text column.
        var ds = DataTableExt.XmlFileToDataSet(path, "1250");
        Assert.Equal("Šifra", ds.Tables["stavka"].Rows[0]["sifra"]);
        Assert.NotEqual(typeof(string), ds.Tables["stavka"].Columns["kol"].DataType);
        // Empty XML text gives null instead of a DataSet.
        Assert.Null(DataTableExt.XmlStringToDataSet(""));
        File.WriteAllText(path, "<a><s><x>1</x></s><t><y>2</y></t></a>");
        string nl = Environment.NewLine;
        // Returns one string per table, a header line and then value lines, each line starting
        // with a tab.
        Assert.Equal(new[] { "\tx" + nl + "\t1" + nl, "\ty" + nl + "\t2" + nl }, DataTableExt.XmlFileToTabDelimited(path));
        File.Delete(path);

        // Column types come from the record's properties, with int? stored as int and DBNull for
        // null; ToDictionary maps the first column to the second.
        var t = new[] { new Stavka("Kafa", 2), new Stavka("Čaj", null) }.ToDataTable("stavke");
        Assert.Equal(typeof(int), t.Columns["Kol"].DataType);
        Assert.Equal(DBNull.Value, t.Rows[1]["Kol"]);
        Assert.Equal(2, t.ToDictionary()["Kafa"]);

        var dt = new DataTable();
        dt.Columns.Add(" Šifra artikla"); dt.Columns.Add("Cena (din)"); dt.Columns.Add("datum", typeof(DateTime));
        dt.Rows.Add("a\tb", "1,5", new DateTime(2022, 5, 6, 10, 30, 0));
        dt.Rows.Add("\"Kafa\"" + nl + "crna", "2", DBNull.Value);
        // In the tab string, names are cleaned (leading space dropped, Š to S, space and
        // parentheses to underscores). A tab in a value becomes the text \t and a line break the
        // text \r\n, a DateTime gets a ^ prefix and ISO form, and DBNull is written empty.
        Assert.Equal("Sifra_artikla\tCena__din_\tdatum" + nl + "a\\tb\t1,5\t^2022-05-06T10:30:00" + nl + "\"Kafa\"\\r\\ncrna\t2\t", dt.GetTabDelimitedString(true).ToString());
        // In CSV, a tab stays and 1,5 becomes 1;5. A value with quotes or a line break is wrapped
        // in quotes, with its inner quotes doubled and the line break kept.
        Assert.Equal("Sifra_artikla,Cena__din_,datum" + nl + "a\tb,1;5,^2022-05-06T10:30:00" + nl + "\"\"\"Kafa\"\"" + nl + "crna\",2,", dt.GetCsvString(true).ToString());
        // The first argument is the character to replace: a,b becomes a_b.
        Assert.Equal("a_b", DataTableExt.GetValidFieldName(",", "a,b"));
    }

    [Fact]
    public void DocumentServices_SchemaColorAndMonospace()
    {
        var h = NewHelper();
        // Names are trimmed and lower-cased, and type names match in any case. Here date gives
        // DateTime, not the DateOnly of the tab loader, and the unknown type falls back to string.
        // An entry with no type throws IndexOutOfRangeException.
        var dt = h.CreateDataTableFromMiniSchema("Amount : Decimal,d:date,n:int32,x:nepoznat").AsDataTable();
        Assert.Equal(new[] { typeof(decimal), typeof(DateTime), typeof(int), typeof(string) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
        Assert.Equal("amount", dt.Columns[0].ColumnName);
        Assert.Throws<IndexOutOfRangeException>(() => h.CreateDataTableFromMiniSchema("bezTipa"));

        // The leading byte 80 is dropped; FF0000 gives red 255.
        Assert.Equal(new GemBox.Document.Color(255, 0, 0), DocumentServices.ColorFromHext("#80FF0000"));

        var doc = h.GetDocument();
        var par = new Paragraph(doc, "tekst");
        // A paragraph counts as monospace as soon as one run uses such a font, here consolas named
        // in lower case; a null paragraph throws.
        Assert.False(DocumentServices.IsParagraphFontMonospace(par));
        par.Inlines.Add(new Run(doc, "kod") { CharacterFormat = { FontName = "consolas" } });
        Assert.True(DocumentServices.IsParagraphFontMonospace(par));
        Assert.Throws<ArgumentNullException>(() => DocumentServices.IsParagraphFontMonospace(null));
    }
}
