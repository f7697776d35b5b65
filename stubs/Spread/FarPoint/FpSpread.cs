// Replaces the commercial spreadsheet library: the spreadsheet control (FpSpread), its sheets and undo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;

namespace FarPoint.Win.Spread
{
    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
    }

    /// <summary>Runs commands and keeps them so that they can be undone and redone.</summary>
    public class UndoManager
    {
        private readonly Stack<Command> _undo = new Stack<Command>();
        private readonly Stack<Command> _redo = new Stack<Command>();

        public bool CanUndo => _undo.Count > 0;

        public bool Execute(Command command)
        {
            if (!command.Execute())
                return false;
            _undo.Push(command);
            _redo.Clear();
            return true;
        }

        public void Undo()
        {
            if (_undo.Count == 0)
                return;
            var command = _undo.Pop();
            command.Undo();
            _redo.Push(command);
        }

        public void Redo()
        {
            if (_redo.Count == 0)
                return;
            var command = _redo.Pop();
            if (command.Execute())
                _undo.Push(command);
        }

        internal void Clear()
        {
            _undo.Clear();
            _redo.Clear();
        }
    }

    /// <summary>The sheets of an FpSpread in order.</summary>
    public class SheetViewCollection
    {
        private readonly FpSpread _spread;

        internal SheetViewCollection(FpSpread spread)
        {
            _spread = spread;
        }

        public int Count => _spread.Book.Sheets.Count;

        public SheetView this[int index] => _spread.Book.Sheets[index].View;

        public SheetView this[string name] => _spread.Book.Sheet(name)?.View;
    }

    /// <summary>
    /// The spreadsheet control: shows the active sheet of its workbook in a grid with a formula bar
    /// and a sheet selector.
    /// </summary>
    public partial class FpSpread : Control
    {
        internal Workbook Book;

        public FpSpread()
        {
            Book = new Workbook();
            Sheets = new SheetViewCollection(this);
            UndoManager = new UndoManager();
            InitializeView();
            AttachBook();
        }

        public event EventHandler<CellClickEventArgs> CellClick;

        public event EventHandler ActiveSheetChanged;

        public SheetViewCollection Sheets { get; }

        public UndoManager UndoManager { get; }

        public IWorkbook AsWorkbook() => Book;

        public SheetView ActiveSheet => ((Worksheet)Book.ActiveSheet)?.View;

        public int ActiveSheetIndex
        {
            get => Book.ActiveIndex;
            set => Book.ActiveIndex = value;
        }

        public void AddCustomFunction(Function function)
        {
            Book.Engine.AddFunction(function);
        }

        private void AttachBook()
        {
            Book.ContentChanged += OnBookChanged;
            Book.ActiveSheetChanged += OnActiveSheetChanged;
        }

        /// <summary>Replaces the workbook by a new one, keeping the registered functions.</summary>
        private void ReplaceBook(Workbook book)
        {
            Book.ContentChanged -= OnBookChanged;
            Book.ActiveSheetChanged -= OnActiveSheetChanged;
            foreach (var f in Book.Engine.Functions)
                book.Engine.AddFunction(f);
            Book = book;
            AttachBook();
            UndoManager.Clear();
            OnActiveSheetChanged();
        }

        private void OnActiveSheetChanged()
        {
            RefreshView();
            ActiveSheetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCellClick(CellClickEventArgs e)
        {
            CellClick?.Invoke(this, e);
        }

        public void OpenExcel(string path)
        {
            using (var stream = File.OpenRead(path))
                OpenExcel(stream);
        }

        public void OpenExcel(Stream stream)
        {
            ReplaceBook(ExcelFile.Read(stream));
        }

        public void SaveExcel(string path, FarPoint.Excel.ExcelSaveFlags flags)
        {
            // The flags argument is ignored in this stub, and the workbook is written the same way
            // whatever is passed, unlike Spread's SaveExcel, which applies its save flags, for
            // example to choose between the .xls and .xlsx formats.
            using (var stream = File.Create(path))
                SaveExcel(stream);
        }

        public void SaveExcel(Stream stream)
        {
            ExcelFile.Write(Book, stream);
        }

        public void SavePdf(string path, IEnumerable<string> sheetNames)
        {
            PdfFile.Write(Book, path, sheetNames);
        }
    }
}
