using Newtonsoft.Json;
using System.Data;
using GemBox.Document;
using GemBox.Document.Tables;

namespace csExportDocx
{
    /// <summary>
    /// Wraps one DataTable together with the DocumentHelper used to render it. Filter, sort and
    /// tab-delimited load each return a new proxy that shares the same helper; the JSON and XML
    /// loads change this instance instead.
    /// </summary>
    public class DataTableProxy
    {
        private DataTable dt;
        private DocumentHelper helper; // Reference to the DocumentHelper for document handling.

        // Private constructor to prevent instantiation without arguments
        private DataTableProxy() { }

        // Constructor to initialize the DataTableProxy with a DataTable object.
        // Takes an existing DataTable and wraps it with DataTableProxy functionality.
        public DataTableProxy(DocumentHelper _helper, DataTable table)
        {
            this.helper = _helper;
            dt = table;
        }

        // Constructor to initialize the DataTableProxy without a DataTable.
        // Initializes an empty DataTable, allows columns to be added dynamically.
        public DataTableProxy(DocumentHelper _helper)
        {
            this.helper = _helper;
            dt = new DataTable();
        }

        // Method to add a string column dynamically.
        // Allows specifying a maximum length for string values in this column.
        public void AddStringColumn(string columnName, int maxLength = -1)
        {
            DataColumn col = new DataColumn(columnName, typeof(string))
            {
                AllowDBNull = true // Allows null values in the column
            };
            if (maxLength > 0)
            {
                col.MaxLength = maxLength; // Restricts values to the specified maximum length
            }
            dt.Columns.Add(col);
        }

        // Method to add an Int32 column dynamically.
        // Creates a column that allows integer values, including null values.
        public void AddInt32Column(string columnName)
        {
            DataColumn col = new DataColumn(columnName, typeof(int))
            {
                AllowDBNull = true // Allows null values in the column
            };
            dt.Columns.Add(col);
        }

        // Method to add a decimal column dynamically.
        // Creates a column that allows decimal values, including null values.
        public void AddDecimalColumn(string columnName)
        {
            DataColumn col = new DataColumn(columnName, typeof(decimal))
            {
                AllowDBNull = true // Allows null values in the column
            };
            dt.Columns.Add(col);
        }

        // Method to add a Boolean column dynamically.
        // Creates a column for storing true/false values, including null values.
        public void AddBooleanColumn(string columnName)
        {
            DataColumn col = new DataColumn(columnName, typeof(bool))
            {
                AllowDBNull = true // Allows null values in the column
            };
            dt.Columns.Add(col);
        }

        // Method to add a DateTime column dynamically.
        // Creates a column for date and time values, allowing null values.
        public void AddDateTimeColumn(string columnName)
        {
            DataColumn col = new DataColumn(columnName, typeof(DateTime))
            {
                AllowDBNull = true // Allows null values in the column
            };
            dt.Columns.Add(col);
        }

        // Method to add a TimeSpan column dynamically.
        // Creates a column for storing time interval values, including null values.
        public void AddTimeSpanColumn(string columnName)
        {
            DataColumn col = new DataColumn(columnName, typeof(TimeSpan))
            {
                AllowDBNull = true // Allows null values in the column
            };
            dt.Columns.Add(col);
        }

        // Method to return the contained DataTable instance.
        // Useful for accessing the encapsulated DataTable directly.
        public DataTable AsDataTable()
        {
            return dt;
        }

        public DataTable GetDataTable()
        {
            return dt;
        }

        public DocumentHelper GetDocumentHelper()
        {
            return helper;
        }

        public string DataTableToJson(bool formatted)
        {
            return DocumentServices.DataTableToJson(dt, formatted);
        }

        /// <summary>
        /// Dodaje novi red u DataTable.
        /// </summary>
        /// <returns>Index dodatog reda.</returns>
        public Int32 AddRow()
        {
            DataRow row = dt.NewRow();
            dt.Rows.Add(row);
            // Rows.Add appends the row, so the index returned is Count-1 unless the table has a
            // sorted view.
            return dt.Rows.IndexOf(row);
        }

        public DataTable AddString(string cField, string cValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1) {
                // An index of -1 means the last row, so the normal pattern is AddRow followed by
                // the Add* calls with no index. On an empty table this gives -1 and the method
                // throws.
                rowIndex = dt.Rows.Count - 1;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                // The DataTable converts the value to the column type and throws if the value
                // cannot be converted; an unknown column name throws ArgumentException.
                dt.Rows[rowIndex][cField] = cValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        public DataTable AddDecimal(string cField, decimal nValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1) {
                rowIndex = dt.Rows.Count - 1;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                dt.Rows[rowIndex][cField] = nValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        public DataTable AddInt32(string cField, Int32 nValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1) {
                rowIndex = dt.Rows.Count - 1;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                dt.Rows[rowIndex][cField] = nValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        public DataTable AddBoolean(string cField, Boolean bValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1) {
                rowIndex = dt.Rows.Count - 1;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                dt.Rows[rowIndex][cField] = bValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        /// <summary>
        /// Dodaje vrednost koja se prosledi kao DateTime.Now ili DBNull.Value
        /// </summary>
        /// <returns></returns>
        public DataTable AddDateTime(string cField, dynamic dtValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1)
            {
                rowIndex = dt.Rows.Count - 1;
            }

            // DataRow cells cannot hold null, so null is mapped to DBNull. Any other object is
            // stored as given and converted by the column, which may throw at run time because the
            // parameter is dynamic.
            if(dtValue == null)
            {
                dtValue = DBNull.Value;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                dt.Rows[rowIndex][cField] = dtValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        public DataTable AddTimeSpan(string cField, TimeSpan tsValue, Int32 rowIndex = -1)
        {
            if (rowIndex == -1) {
                rowIndex = dt.Rows.Count - 1;
            }

            if (rowIndex >= 0 && rowIndex < dt.Rows.Count)
            {
                dt.Rows[rowIndex][cField] = tsValue;
            }
            else
            {
                throw new IndexOutOfRangeException("Indeks reda je van opsega.");
            }

            return dt;
        }

        /// <summary>
        /// Vraća broj redova u DataTable.
        /// </summary>
        /// <returns></returns>
        public int GetRowCount()
        {
            return dt.Rows.Count;
        }

        #region serijalizacija DataTable

        /// <summary>
        /// Serijalizuje DataTable u JSON format.
        /// </summary>
        /// <param name="formatted">Ako je <see langword="true"/>, formatira JSON sa praznim redovima.</param>
        /// <returns>JSON reprezentacija DataTable.</returns>
        public string AsJson(bool formatted = false)
        {
            return DocumentServices.DataTableToJson(dt, formatted);
        }

        /// <summary>
        /// Učitava DataTable sa JSON formatiranim podacima.
        /// </summary>
        /// <param name="json">JSON string koji sadrži DataTable podatke.</param>
        /// <returns>Instanca DataTable sa učitanim podacima.</returns>
        public DataTableProxy JsonToDataTable(string json)
        {
            // This replaces the wrapped table. If deserialization gives null, an empty table is
            // used so that dt is never left null. Columns added earlier through the Add*Column
            // methods are dropped.
            dt = JsonConvert.DeserializeObject<DataTable>(json) ?? new DataTable();
            return this;
        }

        /// <summary>
        /// Čuva DataTable kao CSV fajl na disku.
        /// </summary>
        /// <param name="filePath">Putanja gde će se CSV sačuvati.</param>
        public void SaveAsCsv(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            var data = dt.GetCsvString();
            DataTableExt.SaveStringBuilderData(data, filePath);
        }

        /// <summary>
        /// Čuva DataTable kao XML fajl na disku.
        /// </summary>
        /// <param name="filePath">Putanja gde će se XML sačuvati.</param>
        public void SaveAsXml(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // WriteSchema embeds the column types in the file, so reading it back with ReadXml
            // keeps the typed columns. A table without a name cannot be written, so it gets the
            // default name "tabela".
            if (string.IsNullOrEmpty(dt.TableName)) dt.TableName = "tabela";
            dt.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Čuva DataTable kao tab-separated TXT fajl na disku.
        /// </summary>
        /// <param name="dataTable">DataTable koji se čuva.</param>
        /// <param name="filePath">Putanja gde će se TXT sačuvati.</param>
        public void SaveAsTabDelimited(DataTable dataTable, string filePath)
        {
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Works on the table passed in, not on the wrapped table, and is called without the
            // '^' date format.
            var data = dataTable.GetTabDelimitedString();
            DataTableExt.SaveStringBuilderData(data, filePath);
        }

        /// <summary>
        /// Učitava DataTable iz XML fajla na disku.
        /// </summary>
        /// <param name="filePath">Putanja do XML fajla.</param>
        /// <returns>Instanca DataTable sa učitanim podacima.</returns>
        public DataTableProxy LoadFromXml(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            // Reads into the existing table. Rows are added to whatever it already holds, and if
            // the table has no columns the schema comes from the file.
            dt.ReadXml(filePath); // Učitavanje XML-a u DataTable.
            return this;
        }

        /// <summary>
        /// Učitava DataTable iz tab-separated fajla na disku.
        /// </summary>
        /// <param name="filePath">Putanja do tab-separated fajla.</param>
        /// <param name="csvShema">Shema CSV-a (koja može biti prazna).</param>
        /// <param name="tableName">Ime tabele koje se učitava.</param>
        /// <param name="isUTF8">Da li je fajl u UTF-8 formatu.</param>
        /// <returns>Nova instanca DataTableProxy sa učitanim podacima.</returns>
        public DataTableProxy LoadFromTabDelimited(string filePath, string csvShema = "", string tableName = "tabela", bool isUTF8 = false)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            var table = DataTableExt.TabDelimitedToDataTable(filePath, csvShema, tableName, isUTF8);
            // Returns a new proxy and leaves this instance's table unchanged.
            return new DataTableProxy(helper, table);
        }

        #endregion

        #region serijalizacija u dokument tabelu
        /// <summary>
        /// Kreira DOCX table od DataTable.
        /// </summary>
        /// <returns>DocumentTableProxy instanca sa popunjenom DOCX tabelom.</returns>
        public DocumentTableProxy CreateDocumentTable(int tableWidthPercentage = 100, bool haveLastRow = true, int fontSize = 10)
        {
            // Provera da li je DataTable null ili prazan
            if (dt == null || dt.Rows.Count == 0)
                throw new InvalidOperationException("DataTable is empty or null.");

            // Kreiraj DOCX tabelu sa zadatim procentom širine
            GemBox.Document.Tables.Table table = new GemBox.Document.Tables.Table(helper.GetDocument());

            // Only the width is set here; tableWidthPercentage is passed as is. The haveLastRow
            // and fontSize parameters are not used in this method.
            table.TableFormat.PreferredWidth = new GemBox.Document.Tables.TableWidth(tableWidthPercentage, GemBox.Document.Tables.TableWidthUnit.Percentage);

            // Dodaj header red sa imenima kolona
            GemBox.Document.Tables.TableRow headerRow = new GemBox.Document.Tables.TableRow(helper.GetDocument());
            foreach (DataColumn column in dt.Columns)
            {
                // Kreiraj header ćeliju
                Paragraph paragraph = new Paragraph(helper.GetDocument(), column.ColumnName);

                // Ako je kolona tipa decimal ili int, poravnaj tekst u zaglavlju desno
                if (column.DataType == typeof(decimal) || column.DataType == typeof(int))
                {
                    paragraph.ParagraphFormat.Alignment = HorizontalAlignment.Right;
                }

                TableCell headerCell = new TableCell(helper.GetDocument(), paragraph);

                // Dodaj ćeliju u red
                headerRow.Cells.Add(headerCell);
            }
            table.Rows.Add(headerRow); // Dodaj header red u DOCX tabelu

            // Dodaj redove iz DataTable u DOCX tabelu
            foreach (DataRow row in dt.Rows)
            {
                GemBox.Document.Tables.TableRow tableRow = new GemBox.Document.Tables.TableRow(helper.GetDocument());

                // Dodaj ćelije sa podacima za svaku kolonu
                foreach (DataColumn column in dt.Columns)
                {
                    GemBox.Document.Tables.TableCell cell = new TableCell(helper.GetDocument());
                    string cellValue = row[column].ToString();
                    // Only non-null DateTime values use helper.DateFormat. DBNull renders as an
                    // empty string, and DateOnly or TimeSpan values use their default ToString.
                    if (column.DataType == typeof(DateTime) && row[column] != DBNull.Value)
                    {
                        cellValue = ((DateTime)row[column]).ToString(helper.DateFormat);
                    }

                    Paragraph paragraph = new Paragraph(helper.GetDocument(), cellValue); // Sadržaj ćelije

                    // Postavi poravnanje za određene tipove podataka
                    if (column.DataType == typeof(decimal) || column.DataType == typeof(int))
                    {
                        paragraph.ParagraphFormat.Alignment = HorizontalAlignment.Right; // Decimalci su poravnati desno
                    }
                    else if (column.DataType == typeof(bool))
                    {
                        paragraph.ParagraphFormat.Alignment = HorizontalAlignment.Center; // Booleani su poravnati u centar
                    }
                    else
                    {
                        paragraph.ParagraphFormat.Alignment = HorizontalAlignment.Left; // Stringovi i ostali tipovi su poravnati levo
                    }

                    cell.Blocks.Add(paragraph);

                    // Dodaj ćeliju u red
                    tableRow.Cells.Add(cell);
                }

                // Dodaj red u DOCX tabelu
                table.Rows.Add(tableRow);
            }

            // Vrati instancu DocumentTableProxy koja sadrži kreiranu DOCX tabelu
            return new DocumentTableProxy(helper, table);
        }


        #endregion

        #region CRUD metode
        /// <summary>
        /// Briše kolonu iz DataTable.
        /// </summary>
        /// <param name="columnName">Naziv kolone za brisanje.</param>
        public void RemoveColumn(string columnName)
        {
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            dt.Columns.Remove(columnName);
        }

        /// <summary>
        /// Briše red iz DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda za brisanje.</param>
        public void RemoveRow(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            dt.Rows.RemoveAt(rowIndex);
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa string u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (string) za ažuriranje.</param>
        public void UpdateStringCell(int rowIndex, string columnName, string value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa Int32 u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (Int32) za ažuriranje.</param>
        public void UpdateInt32Cell(int rowIndex, string columnName, int value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa decimal u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (decimal) za ažuriranje.</param>
        public void UpdateDecimalCell(int rowIndex, string columnName, decimal value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa boolean u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (boolean) za ažuriranje.</param>
        public void UpdateBooleanCell(int rowIndex, string columnName, bool value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa DateTime u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (DateTime) za ažuriranje.</param>
        public void UpdateDateTimeCell(int rowIndex, string columnName, DateTime value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Ažurira vrednost u koloni tipa TimeSpan u DataTable.
        /// </summary>
        /// <param name="rowIndex">Index reda koji će biti ažuriran.</param>
        /// <param name="columnName">Naziv kolone koja će biti ažurirana.</param>
        /// <param name="value">Nova vrednost (TimeSpan) za ažuriranje.</param>
        public void UpdateTimeSpanCell(int rowIndex, string columnName, TimeSpan value)
        {
            // Provera validnosti indeksa reda
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "Indeks reda je van opsega.");

            // Provera da li kolona postoji u DataTable
            if (!dt.Columns.Contains(columnName))
                throw new ArgumentException($"Kolona sa nazivom '{columnName}' ne postoji.");

            // Ažuriranje vrednosti u datom redu i koloni
            dt.Rows[rowIndex][columnName] = value;
        }

        /// <summary>
        /// Metoda za filtriranje redova DataTable na osnovu izraza.
        /// </summary>
        /// <param name="filterExpression">Izraz za filtriranje redova (primer: "Age > 25 AND Name LIKE '%John%'")</param>
        /// <returns>Instanca DataTableProxy koja sadrži samo filtrirane redove.</returns>
        /// <exception cref="ArgumentException">Vraća grešku ako izraz nije validan.</exception>
        public DataTableProxy FilterRows(string filterExpression)
        {
            // Filtriraj redove DataTable-a na osnovu prosleđenog izraza
            DataRow[] filteredRows = dt.Select(filterExpression);

            // Kreiraj novu DataTable sa istom strukturom
            DataTable filteredTable = dt.Clone();

            // Dodaj filtrirane redove u novu DataTable
            foreach (var row in filteredRows)
            {
                filteredTable.ImportRow(row);
            }

            // Vrati novu instancu DataTableProxy sa filtriranim podacima
            return new DataTableProxy(this.helper, filteredTable);
        }


        /// <summary>
        /// Metoda za sortiranje redova u DataTable-u na osnovu izraza.
        /// </summary>
        /// <param name="sortExpression">Izraz za sortiranje redova (primer: "Name ASC, Age DESC")</param>
        /// <returns>Instanca DataTableProxy koja sadrži sortirane redove.</returns>
        /// <exception cref="ArgumentException">Vraća grešku ako izraz nije validan.</exception>
        public DataTableProxy SortRows(string sortExpression)
        {
            // Kreiraj novi DataView iz postojećeg DataTable-a
            DataView view = new DataView(this.dt);

            // Postavi sortiranje na DataView
            view.Sort = sortExpression;

            // Kreiraj novi DataTable sa sortiranim redovima koristeći ToTable()
            DataTable sortedTable = view.ToTable();

            // Vrati novu instancu DataTableProxy sa sortiranim podacima
            return new DataTableProxy(this.helper, sortedTable);
        }
        #endregion
    }
}
