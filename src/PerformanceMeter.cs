using System.Collections.Generic;
using System.Diagnostics;

namespace ReviewSheet
{
    /// <summary>
    /// Counts the function evaluations per cell since the last Restart, and times that span;
    /// Logbook.Performance reports the most calculated cells.
    /// </summary>
    public static class PerformanceMeter
    {
        public static readonly Stopwatch Stopwatch = new Stopwatch();

        public static long TotalCount;

        public static readonly Dictionary<(string SheetName, int RowIndex, int ColumnIndex, string Info), long> Counter
            = new Dictionary<(string SheetName, int RowIndex, int ColumnIndex, string Info), long>();

        public static void Restart()
        {
            Counter.Clear();
            TotalCount = 0;
            Stopwatch.Restart();
        }

        /// <summary>
        /// Adds one evaluation of the function named info in the given cell.
        /// </summary>
        public static void Count(string sheetName, int rowIndex, int columnIndex, string info)
        {
            var key = (sheetName, rowIndex, columnIndex, info);
            Counter.TryGetValue(key, out var count);
            Counter[key] = count + 1;
            TotalCount++;
        }
    }
}
