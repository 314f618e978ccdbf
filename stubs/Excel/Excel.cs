// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel). Excel is a host program
// and is not rebuilt: this keeps only the types and members that OtchotWialon's MainForm calls.
// Each sheet keeps its name and cell values; SaveAs writes every sheet of the workbook as plain
// text (the sheet's name on a line, then its rows as tab-separated values). Formatting is accepted
// and kept no further.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetType { xlWorksheet = -4167 }
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlVAlign { xlVAlignCenter = -4108 }
    public enum XlCellType { xlCellTypeLastCell = 11 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlPageOrientation { xlLandscape = 2 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Does nothing here, whereas Excel's Quit shuts down the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Workbook()
        {
            Worksheets = new Sheets(this);
            Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        public object ActiveSheet { get; internal set; }
        public Sheets Worksheets { get; }

        /// <summary>
        /// Saves nothing and ignores its arguments, while Excel's Close can save the workbook
        /// first.
        /// </summary>
        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
        }
    }

    public class Sheets
    {
        private readonly Workbook book;

        internal Sheets(Workbook book)
        {
            this.book = book;
        }

        /// <summary>
        /// The new sheet goes after the given one (or at the end) and becomes the active sheet.
        /// </summary>
        public object Add(object before, object after, object count, object type)
        {
            Worksheet sheet = new Worksheet(book, "Лист" + (book.List.Count + 1));
            // Excel puts a sheet that is given neither before nor after in front of the active
            // sheet; here it goes to the end, and before and count are ignored.
            int at = after is Worksheet ? book.List.IndexOf((Worksheet)after) + 1 : book.List.Count;
            book.List.Insert(at, sheet);
            book.ActiveSheet = sheet;
            return sheet;
        }
    }

    public class Worksheet
    {
        private readonly Workbook book;
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        internal Worksheet(Workbook book, string name)
        {
            this.book = book;
            Name = name;
        }

        public string Name { get; set; }
        public PageSetup PageSetup { get; } = new PageSetup();
        public Range Cells { get { return new Range(this, "A1"); } }
        public Range Rows { get { return Cells; } }
        public Range Range { get { return Cells; } }

        public Range get_Range(object cell1, object cell2)
        {
            // cell2 is ignored, so the range starts at cell1 alone, unlike Excel, which spans from
            // cell1 to cell2.
            return new Range(this, (string)cell1);
        }

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, object addToMru, object textCodepage,
            object textVisualLayout, object local)
        {
            // Plain text is written whatever fileFormat asks for, and the other arguments are
            // ignored, unlike Excel's SaveAs.
            StringBuilder text = new StringBuilder();
            foreach (Worksheet sheet in book.List)
            {
                text.AppendLine(sheet.Name);
                int rows = sheet.LastRow(), columns = sheet.Values.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
                for (int r = 1; r <= rows; r++)
                    text.AppendLine(string.Join("\t", Enumerable.Range(1, columns).Select(c =>
                    {
                        object value;
                        sheet.Values.TryGetValue(Tuple.Create(r, c), out value);
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    })));
            }
            File.WriteAllText((string)filename, text.ToString());
        }

        internal int LastRow()
        {
            return Values.Where(v => v.Value != null).Select(v => v.Key.Item1).DefaultIfEmpty(1).Max();
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int top, left;

        /// <summary>
        /// Only the top-left cell of the address ("A1", "G2:H2", "A:H") places the range.
        /// </summary>
        internal Range(Worksheet sheet, string address)
        {
            this.sheet = sheet;
            string first = address.Split(':')[0];
            string letters = new string(first.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
            left = letters.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            top = first.Length > letters.Length ? int.Parse(first.Substring(letters.Length)) : 1;
        }

        public object this[object row, object column]
        {
            get
            {
                object value;
                sheet.Values.TryGetValue(Key(row, column), out value);
                return value;
            }
            set { sheet.Values[Key(row, column)] = value; }
        }

        public Range this[object address]
        {
            get { return new Range(sheet, (string)address); }
        }

        private Tuple<int, int> Key(object row, object column)
        {
            return Tuple.Create(top + Convert.ToInt32(row) - 1, left + Convert.ToInt32(column) - 1);
        }

        public int Row { get { return top; } }
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();
        public object WrapText { get; set; }
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        public object ColumnWidth { get; set; }
        public object RowHeight { get; set; }

        public void Merge(object across)
        {
        }

        /// <summary>
        /// The last cell is on the last row that holds a value.
        /// </summary>
        public Range SpecialCells(XlCellType type, object value)
        {
            // Excel's last cell is in the last used row and the last used column; this stub always
            // returns column A.
            return new Range(sheet, "A" + sheet.LastRow());
        }
    }

    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Interior
    {
        public object ColorIndex { get; set; }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
    }

    public class PageSetup
    {
        public object Zoom { get; set; }
        public object FitToPagesWide { get; set; }
        public XlPageOrientation Orientation { get; set; }
    }
}
