/*
 * Static helpers that turn JSON into a DataTable and back, build an empty DataTable from a compact
 * "name:type" schema string, test whether a paragraph uses a monospace font, and convert hex
 * strings to GemBox colours. Both DataTable builders wrap the finished table in a DataTableProxy
 * together with the caller's DocumentHelper. The methods share no state, so they can be called in
 * any order.
 */
using GemBox.Document;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace csExportDocx
{
    public static class DocumentServices
    {

        /// <summary>
        /// Enrich DataTable from JSON string
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static DataTableProxy JsonToDataTable( DocumentHelper _helper, string json)
        {
            // If the JSON is the literal null, the deserializer returns null, so an empty table is
            // used instead and the proxy never wraps null.
            var dt = JsonConvert.DeserializeObject<DataTable>(json) ?? new DataTable();
            return new DataTableProxy(_helper, dt);
        }

        public static string DataTableToJson(DataTable dt, bool formatted)
        {
            // Indented output puts each row and field on its own line, while None gives a single
            // compact line.
            var settings = new JsonSerializerSettings
            {
                Formatting = formatted ? Newtonsoft.Json.Formatting.Indented:Newtonsoft.Json.Formatting.None
            };
            return JsonConvert.SerializeObject(dt, settings);
        }

        public static DataTableProxy CreateDataTableFromMiniSchema(DocumentHelper _helper, string cSchema)
        {
            var dt = new DataTable();
            // Each comma-separated entry must contain a colon, or x[1] throws; for example
            // "Name:String, Age:Int32" becomes fields "name" and "age" with types "string" and
            // "int32", so column names always end up lower-case.
            var schema = cSchema.Split(',').Select(x=>x.Split(':')).Select(x=> new { field= x[0].ToLower().Trim(), datatype= x[1].ToLower().Trim() }).ToList();

            foreach (var s in schema)
            {
                try
                {
                    // An unrecognised type name gets a string column, as in the fallback below.
                    if (s.datatype.Equals("int32")) dt.Columns.Add(s.field, typeof(System.Int32)).AllowDBNull = true;
                    else if (s.datatype.Equals("boolean")) dt.Columns.Add(s.field, typeof(System.Boolean)).AllowDBNull = true;
                    else if (s.datatype.Equals("datetime")) dt.Columns.Add(s.field, typeof(System.DateTime)).AllowDBNull = true;
                    else if (s.datatype.Equals("decimal")) dt.Columns.Add(s.field, typeof(System.Decimal)).AllowDBNull = true;
                    else if (s.datatype.Equals("timespan")) dt.Columns.Add(s.field, typeof(System.TimeSpan)).AllowDBNull = true;
                    else if (s.datatype.Equals("string")) dt.Columns.Add(s.field, typeof(System.String)).AllowDBNull = true;

                    // additional web types
                    else if (s.datatype.Equals("date")) dt.Columns.Add(s.field, typeof(System.DateTime)).AllowDBNull = true;
                    else dt.Columns.Add(s.field, typeof(System.String)).AllowDBNull = true;
                }
                catch (Exception)
                {
                    dt.Columns.Add(s.field, typeof(string));
                }
            }
            var proxy = new DataTableProxy(_helper, dt);
            return proxy;
        }

        /// <summary>
        /// Checks if paragraph font is monospace type using case-insensitive comparing.
        /// </summary>
        /// <param name="paragraph">Source paragraph to check</param>
        /// <returns>If paragraph is using a monospace font</returns>
        /// <exception cref="ArgumentNullException">paragraph</exception>
        public static bool IsParagraphFontMonospace(Paragraph paragraph)
        {
        if (paragraph == null) throw new ArgumentNullException(nameof(paragraph));

        // List of common monospace fonts
        var monospaceFonts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Courier New", "Consolas", "Lucida Console", "Monaco", "Andale Mono", "Courier", "DejaVu Sans Mono", "Fixedsys", "Liberation Mono", "Menlo", "Monospace"
        };

        // Returns true as soon as any Run uses a listed font; other inline kinds are skipped, and
        // a paragraph with no runs gives false.
        foreach (var run in paragraph.Inlines.OfType<Run>())
            if (monospaceFonts.Contains(run.CharacterFormat.FontName))
            return true;

            return false;
        }


        /// <summary>
        /// Create color from HEX value
        /// </summary>
        /// <param name="hexColor"></param>
        /// <returns></returns>
        public static GemBox.Document.Color ColorFromHext(string hexColor = "#000000")
        {
            // Convert the Hex to Colot
            var converter = new ColorConverter();
            // ColorConverter parses "#RRGGBB", so "#FF8000" gives R=255, G=128, B=0; it also
            // accepts named colours such as "Red".
            var convertedColor = (System.Drawing.Color)converter.ConvertFromString(hexColor);
            // Only red, green and blue are copied, so any alpha in the parsed colour is dropped.
            return new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);
         }

    }
}
