// Stand-in for Syncfusion Essential XlsIO (Syncfusion.XlsIO): opens .xlsx workbooks through EPPlus and reads their
// cells (1-based rows and columns, 0-based sheet list), with only the members the callers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        private readonly Application _application = new Application();

        public IApplication Excel
        {
            get { return _application; }
        }

        public void Dispose()
        {
            _application.Dispose();
        }
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);

        IWorkbook Open(string fileName);
    }

    public interface IWorkbook : IDisposable
    {
        IWorksheets Worksheets { get; }

        void Close();
    }

    public interface IWorksheets
    {
        int Count { get; }

        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        string Name { get; }

        /// <summary>The cell at a 1-based row and column.</summary>
        IRange this[int row, int column] { get; }

        /// <summary>The rows of the used range, first used row to last.</summary>
        IRange[] Rows { get; }

        /// <summary>The columns of the used range, first used column to last.</summary>
        IRange[] Columns { get; }
    }

    public interface IRange
    {
        int Row { get; }

        int Column { get; }

        int LastRow { get; }

        int LastColumn { get; }

        /// <summary>The first cell's value as text.</summary>
        string Value { get; }

        string Text { get; }

        /// <summary>The first cell's value as the sheet shows it (number format applied).</summary>
        string DisplayText { get; }
    }

    internal sealed class Application : IApplication, IWorkbooks, IDisposable
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Open(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            // EPPlus reads only the .xlsx format, so an .xls workbook fails to open here, while
            // XlsIO opens both.
            var workbook = new Workbook(new ExcelPackage(copy));
            _open.Add(workbook);
            return workbook;
        }

        public IWorkbook Open(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return Open(stream);
        }

        public void Dispose()
        {
            foreach (var workbook in _open)
                workbook.Dispose();
            _open.Clear();
        }
    }

    internal sealed class Workbook : IWorkbook, IWorksheets
    {
        private readonly ExcelPackage _package;

        public Workbook(ExcelPackage package)
        {
            _package = package;
        }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public int Count
        {
            get { return _package.Workbook.Worksheets.Count; }
        }

        public IWorksheet this[int index]
        {
            // EPPlus 4 counts sheets from 1.
            get { return new Worksheet(_package.Workbook.Worksheets[index + 1]); }
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            _package.Dispose();
        }
    }

    internal sealed class Worksheet : IWorksheet
    {
        private readonly ExcelWorksheet _sheet;

        public Worksheet(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name
        {
            get { return _sheet.Name; }
        }

        public IRange this[int row, int column]
        {
            get { return new Range(_sheet, row, column, row, column); }
        }

        public IRange[] Rows
        {
            get
            {
                var used = _sheet.Dimension;
                if (used == null)
                    return new IRange[0];
                return Enumerable.Range(used.Start.Row, used.End.Row - used.Start.Row + 1)
                    .Select(r => (IRange)new Range(_sheet, r, used.Start.Column, r, used.End.Column)).ToArray();
            }
        }

        public IRange[] Columns
        {
            get
            {
                var used = _sheet.Dimension;
                if (used == null)
                    return new IRange[0];
                return Enumerable.Range(used.Start.Column, used.End.Column - used.Start.Column + 1)
                    .Select(c => (IRange)new Range(_sheet, used.Start.Row, c, used.End.Row, c)).ToArray();
            }
        }
    }

    internal sealed class Range : IRange
    {
        private readonly ExcelWorksheet _sheet;

        public Range(ExcelWorksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public int LastRow { get; private set; }

        public int LastColumn { get; private set; }

        public string Value
        {
            get
            {
                var value = _sheet.Cells[Row, Column].Value;
                return value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string Text
        {
            get { return DisplayText; }
        }

        public string DisplayText
        {
            get { return _sheet.Cells[Row, Column].Text ?? string.Empty; }
        }
    }
}
