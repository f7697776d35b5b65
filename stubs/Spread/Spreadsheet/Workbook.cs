// Replaces the commercial spreadsheet library: the workbook with its sheets, names, styles and calculation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.CalcEngine;

namespace GrapeCity.Spreadsheet
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IWorksheet ActiveSheet { get; }
        INames Names { get; }
        IStyles Styles { get; }
        WorkbookSet WorkbookSet { get; }
        void Calculate();
        void Protect(WorkbookLocks locks, string password);
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet this[string name] { get; }
        IWorksheet Add(string name);
    }

    /// <summary>Workbook-wide names; each refers to formula text such as "\"Sample1.d\"" or "Sheet1!$A$1".</summary>
    public interface INames
    {
        void Add(string name, string refersTo);
        void Remove(string name);
        bool Contains(string name);
        IName this[string name] { get; }
    }

    public interface IName
    {
        string RefersTo { get; }
    }

    internal sealed class DefinedName : IName
    {
        public string RefersTo { get; set; }
    }

    public interface IStyle
    {
        string NumberFormat { get; set; }
    }

    public interface IStyles
    {
        /// <summary>Adds a named style derived from parentName; null when a style of that name exists.</summary>
        IStyle Add(string name, string parentName);
    }

    /// <summary>Holds the calculation engine of a workbook.</summary>
    public class WorkbookSet
    {
        internal WorkbookSet(CalculationEngine engine)
        {
            CalculationEngine = engine;
        }

        public CalculationEngine CalculationEngine { get; }
    }

    internal sealed class Style : IStyle
    {
        public string Name { get; set; }
        public string ParentName { get; set; }
        public string NumberFormat { get; set; }
    }

    internal sealed class Workbook : IWorkbook, IWorksheets, INames, IStyles
    {
        internal readonly List<Worksheet> Sheets = new List<Worksheet>();
        internal readonly Dictionary<string, string> NameTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Style> StyleTable = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);
        internal readonly CalculationEngine Engine;
        internal bool IsProtected;
        internal string ProtectPassword;
        private int _activeIndex;

        /// <summary>Raised after any change of content (true) or layout (false).</summary>
        internal event Action<bool> ContentChanged;

        internal Workbook()
        {
            Engine = new CalculationEngine(this);
            WorkbookSet = new WorkbookSet(Engine);
            Sheets.Add(new Worksheet(this, "Sheet1"));
        }

        /// <summary>Bumped by every change; a formula evaluated in an older generation is stale.</summary>
        internal int Generation { get; private set; }

        internal void Changed(bool content)
        {
            if (content)
                Generation++;
            ContentChanged?.Invoke(content);
        }

        public IWorksheets Worksheets => this;

        public IWorksheet ActiveSheet => Sheets.Count == 0 ? null : Sheets[Math.Min(_activeIndex, Sheets.Count - 1)];

        internal int ActiveIndex
        {
            get => Math.Min(_activeIndex, Sheets.Count - 1);
            set
            {
                if (value < 0 || value >= Sheets.Count || value == _activeIndex)
                    return;
                _activeIndex = value;
                ActiveSheetChanged?.Invoke();
            }
        }

        internal event Action ActiveSheetChanged;

        public INames Names => this;

        public IStyles Styles => this;

        public WorkbookSet WorkbookSet { get; }

        /// <summary>Set when a spill covers a cell it did not cover before.</summary>
        internal bool SpillGrew;

        /// <summary>
        /// Recalculates every formula cell of every sheet; again while a spill grew, since a formula
        /// calculated before it read the newly covered cells as empty.
        /// </summary>
        public void Calculate()
        {
            for (int pass = 0; pass == 0 || SpillGrew && pass < 5; pass++)
            {
                Generation++;
                SpillGrew = false;
                foreach (var sheet in Sheets.ToList())
                {
                    foreach (var kv in sheet.Data.Where(kv => kv.Value.Formula != null).ToList())
                        Engine.EnsureEvaluated(sheet, kv.Key.Item1, kv.Key.Item2, kv.Value);
                }
            }
            ContentChanged?.Invoke(false);
        }

        public void Protect(WorkbookLocks locks, string password)
        {
            // The locks argument is not stored; only a protected flag and the password are kept.
            // The library's method records which parts, structure or windows, are locked.
            IsProtected = true;
            ProtectPassword = password;
        }

        internal void RemoveSheet(Worksheet sheet)
        {
            var active = ActiveSheet;
            Sheets.Remove(sheet);
            _activeIndex = Math.Max(0, active == sheet ? Math.Min(_activeIndex, Sheets.Count - 1) : Sheets.IndexOf((Worksheet)active));
            Changed(true);
            ActiveSheetChanged?.Invoke();
        }

        internal Worksheet Sheet(string name) => Sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The number format of a named style, looked up through its parents; "General" when none.</summary>
        internal string StyleNumberFormat(string styleName)
        {
            for (int depth = 0; styleName != null && depth < 20; depth++)
            {
                if (!StyleTable.TryGetValue(styleName, out var style))
                    break;
                if (!string.IsNullOrEmpty(style.NumberFormat))
                    return style.NumberFormat;
                styleName = style.ParentName;
            }
            return "General";
        }

        // ---- IWorksheets ----

        int IWorksheets.Count => Sheets.Count;

        IWorksheet IWorksheets.this[int index] => Sheets[index];

        IWorksheet IWorksheets.this[string name] => Sheet(name);

        IWorksheet IWorksheets.Add(string name)
        {
            var sheet = new Worksheet(this, name ?? "Sheet" + (Sheets.Count + 1));
            Sheets.Add(sheet);
            Changed(false);
            return sheet;
        }

        IEnumerator<IWorksheet> IEnumerable<IWorksheet>.GetEnumerator() => Sheets.Cast<IWorksheet>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Sheets.ToList().GetEnumerator();

        // ---- INames ----

        void INames.Add(string name, string refersTo)
        {
            NameTable[name] = refersTo;
            Changed(true);
        }

        void INames.Remove(string name)
        {
            if (NameTable.Remove(name))
                Changed(true);
        }

        bool INames.Contains(string name) => NameTable.ContainsKey(name);

        IName INames.this[string name] => NameTable.TryGetValue(name, out var v) ? new DefinedName { RefersTo = v } : null;

        // ---- IStyles ----

        IStyle IStyles.Add(string name, string parentName)
        {
            if (StyleTable.ContainsKey(name))
                return null;
            var style = new Style { Name = name, ParentName = parentName };
            StyleTable[name] = style;
            return style;
        }
    }
}
