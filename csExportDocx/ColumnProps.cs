/*
 * Holds one table column's index, width percentage (default 33) and alignment code.
 */
using GemBox.Document;
using GemBox.Document.Tables;

namespace csExportDocx
{
    public class ColumnProps
    {
        public int ColumnIndex { get; set; }
        public int CellWidthPercentage { get; set; } = 33;
        public byte Alignment { get; set; } = 0;
    }
}
