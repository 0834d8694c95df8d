/*
 * Moves tabular data between DataTable/DataSet objects and text: XML into DataSets, tables out as
 * tab-delimited or CSV text, tab-delimited files back into typed tables, and object lists into
 * tables. Both writers clean header names through GetValidFieldName and escape or replace cell
 * text so each row stays on one line under a single header line. SaveStringBuilderData writes
 * either writer's output to disk. TabDelimitedToDataTable reads the first line as headers and can
 * take a "name:type" schema string that picks column types and how each cell is parsed. When no
 * schema entry matches, a column holds the raw string.
 */
using GemBox.Document;
using System.Data;
using System.Text;
using System.ComponentModel;
using Newtonsoft.Json;
using VfpLibrary.Extensions.Strings;


namespace csExportDocx
{
    public static class DataTableExt
    {
        /// <summary>
        /// Reads the whole file as text using the named encoding, then hands it to
        /// XmlStringToDataSet, so an empty file gives null rather than an empty DataSet.
        /// </summary>
        public static DataSet XmlFileToDataSet(string xmlFile, string encoding = "UTF8")
        {
            string str = xmlFile.FileToStr(encoding);
            return XmlStringToDataSet(str);
        }

        /// <summary>
        /// Column 0 supplies the keys and must be a string column, or Field&lt;string&gt; throws an
        /// InvalidCastException. Column 1 supplies the values. Enumerable.ToDictionary throws on a
        /// duplicate key or a null key.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this DataTable dt)
        {
            return dt.AsEnumerable().ToDictionary<DataRow, string, object>(row => row.Field<string>(0), row => row.Field<object>(1));
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise the DataSet's tables, columns and types
        /// are inferred from the XML itself.
        /// </summary>
        public static DataSet XmlStringToDataSet(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;

            using (MemoryStream stream = new MemoryStream(4096))
            {
                byte[] xmlBytes = Encoding.UTF8.GetBytes(xml);
                stream.Write(xmlBytes, 0, xmlBytes.Length);
                // The stream must be rewound after writing, or ReadXml would start at the end and
                // find no content.
                stream.Position = 0;
                DataSet ds = new DataSet();
                ds.ReadXml(stream, XmlReadMode.InferTypedSchema);
                return ds;
            }
        }

        /// <summary>
        /// Returns one string per table in the file. Each header and data line starts with a tab,
        /// because every column is written as tab plus value; columns A and B give the header line
        /// "\tA\tB".
        /// </summary>
        public static List<string> XmlFileToTabDelimited(string xmlFile)
        {
            List<string> result = new List<string>();

            var ds = new DataSet();
            ds.ReadXml(xmlFile, XmlReadMode.InferTypedSchema);

            foreach (DataTable dt in ds.Tables)
            {
                var res = new StringBuilder();
                for (var i = 0; i < dt.Columns.Count; i++)
                    res.Append("\t" + dt.Columns[i].ColumnName);
                res.AppendLine();
                foreach (DataRow dr in dt.AsEnumerable())
                {
                    for (var i = 0; i < dt.Columns.Count; i++)
                    {
                        // A DBNull cell prints as empty text.
                        res.Append("\t" + dr[i]?.ToString());
                    }
                    res.AppendLine();
                }

                result.Add(res.ToString());
            }
            return result;
        }

        /// <summary>
        /// Builds a header line and then one line per row, tab-separated, with no tab after the
        /// last column. When VFPDate is true, DateTime cells are written as '^' followed by
        /// year-month-day, a literal 'T', and 24-hour time.
        /// </summary>
        public static StringBuilder GetTabDelimitedString(this DataTable dtData, bool VFPDate = false)
        {
            StringBuilder sb = new StringBuilder();
            string tab = '\t'.ToString();

            //header
            for (int i = 0; i < dtData.Columns.Count; i++)
            {
                string header = dtData.Columns[i].ColumnName;
                // Header text is cleaned so a column name cannot inject a tab or a line break into
                // the header line.
                header = GetValidFieldName(tab, header);
                if (i == dtData.Columns.Count - 1)
                    sb.Append(header);
                else
                    sb.Append(header + tab);
            }

            sb.Append(System.Environment.NewLine);

            //content
            for (int j = 0; j < dtData.Rows.Count; j++)
            {
                for (int k = 0; k < dtData.Columns.Count; k++)
                {
                    string item = dtData.Rows[j][k].ToString();
                    Type tp = dtData.Columns[k].DataType;

                    if (VFPDate)
                    {
                        // The check matches the full type name, which reads "System.DateTime". A
                        // DBNull value stays the empty text, like other nulls.
                        if ((tp.ToString().ToLower() == "system.datetime" || tp.ToString().ToLower() == "datetime") && dtData.Rows[j][k] != DBNull.Value)
                        {
                            item = ((DateTime)dtData.Rows[j][k]).ToString("^yyyy-MM-ddTHH:mm:ss");
                        }
                    }
                    // The full Environment.NewLine pair is replaced first, so on Windows a CRLF
                    // becomes one "\r\n" escape instead of two separate escapes. Any lone '\n' or
                    // '\r' left over is then escaped on its own.
                    item = item.Replace(Environment.NewLine, "\\r\\n");
                    item = item.Replace("\n", "\\n");
                    item = item.Replace("\r", "\\r");
                    item = item.Replace("\t", "\\t");

                    if (k == dtData.Columns.Count - 1)
                        sb.Append(item.Replace(tab, ";"));
                    else
                        sb.Append(item.Replace(tab, ";") + tab);
                }
                // No line break follows the last row. SaveStringBuilderData's WriteLine adds the
                // final terminator.
                if (j != dtData.Rows.Count - 1)
                    sb.Append(System.Environment.NewLine);
            }

            return sb;

        }

        /// <summary>
        /// Trims the name and replaces the delimiter with ';'. It then turns line breaks, tabs,
        /// spaces, quotes, backslashes and the listed punctuation into '_', and maps the listed
        /// accented letters to plain ones through ChrTran. Line breaks are also handled for an
        /// empty or null delimiter.
        /// </summary>
        public static string GetValidFieldName(string dlm, string fldname)
        {
            fldname = fldname.Trim();

            if (!string.IsNullOrEmpty(dlm))
            {
                fldname = fldname.Replace(dlm, ";");
            }
            fldname = fldname.Replace(Environment.NewLine, "_");
            fldname = fldname.Replace("\n", "_");
            fldname = fldname.Replace("\r", " ");
            fldname = fldname.Replace("\t", "_");
            fldname = fldname.Replace('\r', '_');
            fldname = fldname.Replace(' ', '_');
            fldname = fldname.ChrTran("-ŠĐČĆŽšđčćž", "_SDCCZsdccz");
            fldname = fldname.ChrTran("!@#$%^&*()+-={}:|<>?;',./", "_________________________");
            fldname = fldname.Replace('"', '_');
            fldname = fldname.Replace("\\", "_");

            return fldname;
        }

        /// <summary>
        /// Works like GetTabDelimitedString with ',' as the separator, but without escaping. Values
        /// holding quotes or line breaks are quoted instead, and the ',' to ';' replacement happens
        /// after quoting.
        /// </summary>
        public static StringBuilder GetCsvString(this DataTable dtData, bool VFPDate = false)
        {
            StringBuilder sb = new StringBuilder();

            //header
            for (int i = 0; i < dtData.Columns.Count; i++)
            {
                string header = dtData.Columns[i].ColumnName;
                header = GetValidFieldName(",", header);

                if (i == dtData.Columns.Count - 1)
                    sb.Append(header);
                else
                    sb.Append(header + ",");
            }

            sb.Append(System.Environment.NewLine);


            //content
            for (int j = 0; j < dtData.Rows.Count; j++)
            {
                for (int k = 0; k < dtData.Columns.Count; k++)
                {
                    string item = dtData.Rows[j][k].ToString();
                    Type tp = dtData.Columns[k].DataType;

                    if (VFPDate)
                    {
                        if ((tp.ToString().ToLower() == "system.datetime" || tp.ToString().ToLower() == "datetime") && dtData.Rows[j][k] != DBNull.Value)
                        {
                            item = ((DateTime)dtData.Rows[j][k]).ToString("^yyyy-MM-ddTHH:mm:ss");
                        }
                    }

                    // Commas in values become ';'. A value holding a quote or a line break is
                    // quoted, with its quotes doubled, so it stays one CSV field.
                    if (item.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
                        item = "\"" + item.Replace("\"", "\"\"") + "\"";
                    if (k == dtData.Columns.Count - 1)
                        sb.Append(item.Replace(",", ";"));
                    else
                        sb.Append(item.Replace(",", ";") + ",");
                }
                // As in the tab writer, the last row has no trailing line break.
                if (j != dtData.Rows.Count - 1)
                    sb.Append(System.Environment.NewLine);
            }

            return sb;
        }

        /// <summary>
        /// Reads a tab-delimited file whose first line holds the headers. With the default isUTF8
        /// false, text is decoded as Windows code page 1250. Column names are lowercased. The
        /// optional schema has the form "field:type,..." and is matched to headers without regard
        /// to case; a header missing from the schema gives a string column that stores raw text.
        /// </summary>
        public static DataTable TabDelimitedToDataTable(string filename, string csvShema = "", string tableName = "tabela", bool isUTF8 = false)
        {

            List<TFieldType> tfList = null;
            if (!string.IsNullOrEmpty(csvShema))
            {
                // "id:int,name:string,d1:date,d2:datetime,d3:int,d4:decimal"

                var entries = csvShema.Split(',');
                // Each schema entry is split at ':' and both parts are lowercased and trimmed, so
                // "Id : INT" matches a header "id" with type "int". An entry without ':' makes
                // x[1] throw IndexOutOfRangeException when the list is built.
                var fieldTypes = entries?.Select(x => x.Split(':'))?.Select(x => new TFieldType() { field = x[0].ToLower().Trim(), datatype = x[1].ToLower().Trim() });
                if (fieldTypes != null)
                {
                    tfList = fieldTypes.ToList();
                }
            }

            // CodePagesEncodingProvider supplies code page 1250 directly, so this works without
            // registering the provider globally.
            Encoding enc = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1250);
            if (isUTF8)
            {
                enc = Encoding.UTF8;
            }
            DataTable dt = new DataTable(tableName);

            using (StreamReader readerStat = new StreamReader(filename, enc))
            {
                // Header names are split exactly on tabs and are not trimmed, so a schema field
                // only matches a header with no surrounding spaces.
                string[] headers = readerStat.ReadLine().Split('\t');
                foreach (string header in headers)
                {
                    // The lookup lowercases the header but does not trim it, while schema fields
                    // are trimmed; "id " in the file will not match "id" in the schema.
                    string hdr = tfList?.Find(x => x.field.Equals(header.ToLower()))?.datatype.ToLower();
                    if (!string.IsNullOrEmpty(hdr))
                    {
                        if (hdr.Equals("string") || hdr.Equals("text"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(string));
                        }
                        if (hdr.Equals("int32") || hdr.Equals("int") || hdr.Equals("integer"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(int));
                        }
                        else if (hdr.Equals("date"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(DateOnly));
                        }
                        else if (hdr.Equals("datetime"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(DateTime));
                        }
                        else if (hdr.Equals("boolean") || hdr.Equals("logical"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(bool));
                        }
                        else if (hdr.Equals("decimal") || hdr.Equals("double") || hdr.Equals("number"))
                        {
                            dt.Columns.Add(header.ToLower(), typeof(decimal));
                        }

                    }
                    else
                    {
                        dt.Columns.Add(header.ToLower());
                    }
                }

                while (!readerStat.EndOfStream)
                {
                    // Each data line must have at least as many tab-separated fields as there are
                    // headers, or rows[i] throws IndexOutOfRangeException. Extra fields are
                    // ignored.
                    string[] rows = readerStat.ReadLine().Split('\t');
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < headers.Length; i++)
                    {
                        // Columns were added under lowercased names but are addressed here by the
                        // original header. DataColumnCollection falls back to a case-insensitive
                        // match, so "ID" still finds column "id".
                        var fldName = headers[i];
                        string hdr = tfList?.Find(x => x.field.Equals(fldName.ToLower()))?.datatype.ToLower();
                        if (!string.IsNullOrEmpty(hdr))
                        {
                            if (hdr.Equals("int32") || hdr.Equals("int") || hdr.Equals("integer"))
                            {
                                // A blank integer cell is stored as DBNull, as in the date columns.
                                dr[fldName] = string.IsNullOrWhiteSpace(rows[i]) ? DBNull.Value : (object)int.Parse(rows[i]);
                            }
                            else if (hdr.Equals("decimal") || hdr.Equals("double") || hdr.Equals("number"))
                            {
                                var tempNumber = rows[i];
                                // Parsing "3.3" with the current culture shows the decimal
                                // separator. If it yields 3.3M, '.' is the separator, so commas in
                                // the cell are changed to dots; otherwise dots are changed to
                                // commas. Either way "1,5" and "1.5" both read as 1.5.
                                var dVal = Convert.ToDecimal("3.3");
                                if (string.IsNullOrWhiteSpace(tempNumber))
                                {
                                    dr[fldName] = DBNull.Value;
                                }
                                else if (dVal == 3.3M)
                                {
                                    dr[fldName] = Convert.ToDecimal(tempNumber.Replace(",", "."));
                                }
                                else
                                {
                                    dr[fldName] = Convert.ToDecimal(tempNumber.Replace(".", ","));
                                }
                            }
                            else if (hdr.Equals("string") || hdr.Equals("text"))
                            {
                                dr[fldName] = rows[i];
                            }
                            else if (hdr.Equals("boolean") || hdr.Equals("logical"))
                            {
                                // bool.Parse accepts only "true" or "false" (any case, surrounding
                                // whitespace allowed). Empty text gives DBNull, and anything else,
                                // including "1" or whitespace only, throws FormatException.
                                dr[fldName] = string.IsNullOrEmpty(rows[i]) ? DBNull.Value : (object)bool.Parse(rows[i]);
                            }
                            else if (hdr.Equals("date"))
                            {
                                // Cells shorter than seven characters after trimming count as
                                // empty and are stored as DBNull, not parsed.
                                if (string.IsNullOrEmpty(rows[i]) || rows[i].Trim().Length < 7)
                                {
                                    dr[fldName] = DBNull.Value;
                                }
                                else
                                {
                                    string drow = rows[i];
                                    if (drow.EndsWith('.')) { drow = drow.Substring(0, drow.Length - 1); }// delete . (6.5.2022.)
                                    try
                                    {
                                        // The formats are tried in order, each failure falling
                                        // through to the next. If the last format (d/M/yyyy) also
                                        // fails, its FormatException escapes and aborts the whole
                                        // load. With a null provider the current culture is used,
                                        // and '/' in a format stands for that culture's date
                                        // separator.
                                        dr[fldName] = DateOnly.ParseExact(drow, "dd/MM/yyyy", null);
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            dr[fldName] = DateOnly.ParseExact(drow, "yyyy-MM-dd", null);
                                        }
                                        catch (Exception)
                                        {
                                            try
                                            {
                                                dr[fldName] = DateOnly.ParseExact(drow, "dd.MM.yyyy", null);
                                            }
                                            catch (Exception)
                                            {
                                                try
                                                {
                                                    dr[fldName] = DateOnly.ParseExact(drow, "d.M.yyyy", null);
                                                }
                                                catch (Exception)
                                                {
                                                    dr[fldName] = DateOnly.ParseExact(drow, "d/M/yyyy", null);
                                                }
                                            }
                                        }
                                    }
                                    
                                }

                            }
                            else if(hdr.Equals("datetime")) {

                                // Same emptiness rule as date columns. Each format has no time
                                // part, so a cell holding a time of day matches none of them and
                                // the final ParseExact throws.
                                if (string.IsNullOrEmpty(rows[i]) || rows[i].Trim().Length < 7)
                                {
                                    dr[fldName] = DBNull.Value;
                                }
                                else
                                {
                                    string drow = rows[i];
                                    if (drow.EndsWith('.')) { drow = drow.Substring(0, drow.Length - 1); }// delete . (6.5.2022.)

                                    try
                                    {
                                        // The datetime order differs from the date branch:
                                        // d/M/yyyy is tried second and yyyy-MM-dd last.
                                        dr[fldName] = DateTime.ParseExact(drow, "dd/MM/yyyy", null);
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            dr[fldName] = DateTime.ParseExact(drow, "d/M/yyyy", null);
                                        }
                                        catch (Exception)
                                        {
                                            try
                                            {
                                                dr[fldName] = DateTime.ParseExact(drow, "dd.MM.yyyy", null);
                                            }
                                            catch (Exception)
                                            {
                                                try
                                                {
                                                    dr[fldName] = DateTime.ParseExact(drow, "d.M.yyyy", null);
                                                }
                                                catch (Exception)
                                                {
                                                    dr[fldName] = DateTime.ParseExact(drow, "yyyy-MM-dd", null);
                                                }
                                            }
                                        }
                                    }
                                }

                            }


                        }
                        else
                        {
                            // Cells of columns without a schema entry go in unchanged, as strings.
                            dr[fldName] = rows[i];
                        }
                    }
                    dt.Rows.Add(dr);
                }

                return dt;
            }
        }


        /// <summary>
        /// StreamWriter(path) creates or overwrites the file and writes UTF-8. WriteLine appends a
        /// line terminator after the builder's content, which ends the last row.
        /// </summary>
        public static void SaveStringBuilderData(StringBuilder data, string filePath)
        {
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                sw.WriteLine(data);
            }
        }

        /// <summary>
        /// Converts a generic IEnumerable to a DataTable.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="data">The collection to convert.</param>
        /// <param name="name">The name of the resulting DataTable.</param>
        /// <returns>A DataTable populated with properties and values of the types in the collection.</returns>
        public static DataTable ToDataTable<T>(this IEnumerable<T> data, string name)
        {
            // TypeDescriptor lists the public properties of T, and each one becomes a column of
            // the same name.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable(name);

            // Add columns based on the properties of type T
            foreach (PropertyDescriptor prop in properties)
                table.Columns.Add(
                    prop.Name,
                    Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType
                );

            // Add rows to the DataTable
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;

                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Holds one parsed schema entry; both values are stored lowercased and trimmed.
        /// </summary>
        internal class TFieldType
        {
            public string field { get; set; }
            public string datatype { get; set; }
        }

    }

}
