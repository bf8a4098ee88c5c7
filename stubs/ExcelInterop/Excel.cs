// Replacement for Microsoft.Office.Interop.Excel (the Excel host program reached through COM),
// used by 001_solvaZa/src/MSDocument/ReadExcelFile.cs and WriteExcelFile.cs, over ClosedXML:
// only the members they call, reading and writing .xlsx files (the old binary .xls is not read).
// The objects are plain .NET objects, not COM objects.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }

    public class Application
    {
        public Workbooks Workbooks { get; private set; }

        public Application()
        {
            Workbooks = new Workbooks();
        }

        /// <summary>
        /// Closes every workbook still open, without saving.
        /// </summary>
        public void Quit()
        {
            foreach (Workbook wb in Workbooks.listWb.ToArray())
            {
                wb.Close();
            }
        }
    }

    public class Workbooks
    {
        internal List<Workbook> listWb = new List<Workbook>();

        public Workbook Open(string Filename)
        {
            return putWb(new XLWorkbook(Filename));
        }

        /// <summary>
        /// New workbook with one empty sheet named Sheet1.
        /// </summary>
        public Workbook Add()
        {
            XLWorkbook xlwb = new XLWorkbook();
            xlwb.AddWorksheet("Sheet1");
            return putWb(xlwb);
        }

        private Workbook putWb(XLWorkbook xlwb)
        {
            Workbook wb = new Workbook(xlwb, this);
            listWb.Add(wb);
            return wb;
        }
    }

    public class _Workbook
    {
        internal XLWorkbook xlwb;
        private Workbooks owner;

        internal _Workbook(XLWorkbook exlwb, Workbooks eowner)
        {
            xlwb = exlwb;
            owner = eowner;
        }

        public Sheets Worksheets { get { return new Sheets(xlwb); } }

        public Sheets Sheets { get { return new Sheets(xlwb); } }

        public Worksheet ActiveSheet
        {
            get
            {
                foreach (IXLWorksheet ws in xlwb.Worksheets)
                {
                    if (ws.TabActive)
                    {
                        return new Worksheet(ws);
                    }
                }
                return new Worksheet(xlwb.Worksheet(1));
            }
        }

        /// <summary>
        /// Writes the workbook as .xlsx to Filename; the other arguments are not used.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
                           object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
                           object ConflictResolution, object AddToMru, object TextCodepage,
                           object TextVisualLayout, object Local)
        {
            xlwb.SaveAs(Convert.ToString(Filename));
        }

        /// <summary>
        /// Closes without saving.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            owner.listWb.Remove((Workbook)this);
            xlwb.Dispose();
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(XLWorkbook exlwb, Workbooks eowner) : base(exlwb, eowner)
        {
        }
    }

    public class Sheets
    {
        private XLWorkbook xlwb;

        internal Sheets(XLWorkbook exlwb)
        {
            xlwb = exlwb;
        }

        public int Count { get { return xlwb.Worksheets.Count; } }

        /// <summary>
        /// Sheet by position (from 1) or by name.
        /// </summary>
        public object this[object Index]
        {
            get
            {
                if (Index is string)
                {
                    return new Worksheet(xlwb.Worksheet((string)Index));
                }
                return new Worksheet(xlwb.Worksheet(Convert.ToInt32(Index)));
            }
        }
    }

    public class _Worksheet
    {
        internal IXLWorksheet ws;

        internal _Worksheet(IXLWorksheet ews)
        {
            ws = ews;
        }

        public string Name
        {
            get { return ws.Name; }
            set { ws.Name = value; }
        }

        /// <summary>
        /// From the first to the last cell holding a value or a format; A1 on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = ws.RangeUsed(XLCellsUsedOptions.All);
                if (used == null)
                {
                    return new Range(ws, 1, 1, 1, 1, 0);
                }
                return new Range(ws, used.FirstRow().RowNumber(), used.FirstColumn().ColumnNumber(),
                                 used.LastRow().RowNumber(), used.LastColumn().ColumnNumber(), 0);
            }
        }

        public Range Cells { get { return new Range(ws, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber, 0); } }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(IXLWorksheet ews) : base(ews)
        {
        }
    }

    public class Range
    {
        private IXLWorksheet ws;
        private int row1, col1, row2, col2;
        /// <summary>
        /// What Count counts: 0 cells, 1 rows, 2 columns.
        /// </summary>
        private int countBy;

        internal Range(IXLWorksheet ews, int erow1, int ecol1, int erow2, int ecol2, int ecountBy)
        {
            ws = ews;
            row1 = erow1;
            col1 = ecol1;
            row2 = erow2;
            col2 = ecol2;
            countBy = ecountBy;
        }

        /// <summary>
        /// The same cells, to be indexed by Cells[row, column].
        /// </summary>
        public Range Cells { get { return new Range(ws, row1, col1, row2, col2, 0); } }

        public Range Rows { get { return new Range(ws, row1, col1, row2, col2, 1); } }

        public Range Columns { get { return new Range(ws, row1, col1, row2, col2, 2); } }

        public int Count
        {
            get
            {
                int rows = row2 - row1 + 1;
                int cols = col2 - col1 + 1;
                return countBy == 1 ? rows : countBy == 2 ? cols : rows * cols;
            }
        }

        /// <summary>
        /// The cell at RowIndex, ColumnIndex (from 1) counted from the range's top left cell;
        /// setting it writes the value (null empties the cell).
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = row1 + Convert.ToInt32(RowIndex) - 1;
                int col = col1 + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(ws, row, col, row, col, 0);
            }
            set
            {
                IXLCell cell = ws.Cell(row1 + Convert.ToInt32(RowIndex) - 1, col1 + Convert.ToInt32(ColumnIndex) - 1);
                if (value == null)
                {
                    cell.Clear(XLClearOptions.Contents);
                }
                else
                {
                    cell.Value = value;
                }
            }
        }

        /// <summary>
        /// Value of the top left cell as Excel gives it: null when empty, double for numbers,
        /// dates and times, otherwise string or bool.
        /// </summary>
        public object Value2
        {
            get
            {
                IXLCell cell = ws.Cell(row1, col1);
                if (cell.IsEmpty())
                {
                    return null;
                }
                object val = cell.Value;
                if (val is DateTime)
                {
                    return ((DateTime)val).ToOADate();
                }
                if (val is TimeSpan)
                {
                    return ((TimeSpan)val).TotalDays;
                }
                if (val is string || val is bool || val is double)
                {
                    return val;
                }
                return Convert.ToDouble(val);
            }
        }

        /// <summary>
        /// Number format code of the top left cell; "General" when none is set.
        /// </summary>
        public object NumberFormat
        {
            get
            {
                IXLNumberFormat nf = ws.Cell(row1, col1).Style.NumberFormat;
                return nf.Format.Length == 0 && nf.NumberFormatId == 0 ? "General" : nf.Format;
            }
        }
    }
}
