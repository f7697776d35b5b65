/*
 * Keeps a shared, static, newest-first log of messages, with the newest entry at index 0. Every
 * public method passes its entry to Add. Add skips an entry identical to the current newest one,
 * inserts at the front, bumps Version and trims the list to 250 entries. Warning and error methods
 * also set HasNewWarning or HasNewError, and nothing here resets them. Overloads taking an
 * evaluation context use the evaluated cell's address as the source.
 */
using GrapeCity.CalcEngine;
using ReviewSheet.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ReviewSheet
{
  public class Logbook
  {
    static readonly List<LogbookEntry> ItemList = new List<LogbookEntry>();

    public static bool HasNewWarning = false;
    public static bool HasNewError = false;
    /// <summary>
    /// Incremented by Clear and by each Add that inserts, so a reader holding an earlier value can
    /// tell the list has changed.
    /// </summary>
    public static long Version;
    public static IReadOnlyList<LogbookEntry> Items => ItemList;
    public static void Clear()
    {
      ItemList.Clear();
      Version++;
    }
    /// <summary>
    /// Builds the source as the reference source name, a dot, then the cell coordinates from
    /// GetCellCoords for the context row and column.
    /// </summary>
    static string ContextAddress(IEvaluationContext ctx) => ctx.ReferenceSource.Name + "." + FarPoint.Excel.ExcelXMLHelpers.GetCellCoords(ctx.ContextRow, ctx.ContextColumn);
    static void Add(Severity severity, string source, string info, long span, long calc)
    {
      // no consecutive duplicates
      var latest = Items.FirstOrDefault();
      // Only the newest entry is compared, and Time is ignored: A, A keeps one entry, while A, B,
      // A keeps three.
      if (latest != null && severity == latest.Severity && source == latest.Source && info == latest.Info && span == latest.Span && calc == latest.Calc)
        return;
      var entry = new LogbookEntry { Time = DateTime.Now, Severity = severity, Source = source, Info = info, Span = span, Calc = calc };
      ItemList.Insert(0, entry);
      Version++;
      // Drops the oldest entries from the end; with 251 entries, RemoveRange(250, 1) removes the
      // last one.
      if (Items.Count > 250)
        ItemList.RemoveRange(250, Items.Count - 250);
    }

    public static void Info(string message, double span = -1, long calc = -1, [CallerMemberName] string caller = null)
    {
      // The cast truncates span, so 12.7 is stored as 12, and the default -1 stays -1.
      Add(Severity.Info, caller, message, (int)span, calc);
    }

    public static void Warning(string message, [CallerMemberName] string caller = null)
    {
      Add(Severity.Warning, caller, message, -1, -1);
      HasNewWarning = true;
    }

    public static void Error(string message, [CallerMemberName] string caller = null)
    {
      Add(Severity.Error, caller, message, span: -1, calc: -1);
      HasNewError = true;
    }

    public static void Exception(IEvaluationContext ctx, Exception ex)
    {
      Add(Severity.Error, ContextAddress(ctx), ex.Message, -1, -1);
      HasNewError = true;
    }

    public static void UnknownField(IEvaluationContext ctx, DataTable dataTable, string columnName)
    {
      Add(Severity.NameErr, ContextAddress(ctx), dataTable?.TableName + "." + columnName, -1, -1);
      HasNewWarning = true;
    }

    public static void UnknownField(IEvaluationContext ctx, string tableName, string columnName)
    {
      Add(Severity.NameErr, ContextAddress(ctx), tableName + "." + columnName, -1, -1);
      HasNewWarning = true;
    }

    public static void Error(IEvaluationContext ctx, string message)
    {
      Add(Severity.Error, ContextAddress(ctx), message, -1, -1);
      HasNewError = true;
    }

    public static void Info(IEvaluationContext ctx, string message, int span, long calc)
    {
      Add(Severity.Info, ContextAddress(ctx), message, span, calc);
    }

    public static void Exception(string source, Exception ex)
    {
      // This overload records span and calc as 0, where the others use -1.
      Add(Severity.Error, source, ex.Message, 0, 0);
      HasNewError = true;
    }

    public static void Performance(string message, [CallerMemberName] string caller = null)
    {
      if (PerformanceMeter.TotalCount > 0)
      {
        // Takes the highest counts, up to the LogbookNumberOfTopCalculatedCells setting, and logs
        // each with source TOP and its count as Calc.
        var top = PerformanceMeter.Counter.OrderByDescending(
                  kv => kv.Value).ThenBy(kv => kv.Value).Take(Settings.Default.LogbookNumberOfTopCalculatedCells);
        foreach (var kv in top)
        {
          // Turns the row and column index into A1 text by casting a spreadsheet CellReference to
          // the calc engine's CellReference.
          var a1 = FormulaEngine.UnparseA1Reference((GrapeCity.CalcEngine.CellReference)new GrapeCity.Spreadsheet.CellReference(kv.Key.RowIndex, kv.Key.ColumnIndex));
          Add(Severity.Info, "TOP", kv.Key.Info + " " + kv.Key.SheetName + "!" + a1, -1, kv.Value);
        }
      }
      // Always added, even with no counts; because Add inserts at the front, this summary sits
      // above the TOP entries.
      Add(Severity.Info, caller, message, PerformanceMeter.Stopwatch.ElapsedMilliseconds, PerformanceMeter.TotalCount);
    }

  }
}
