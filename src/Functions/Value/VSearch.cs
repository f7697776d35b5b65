using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;
using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Value.Base;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// An Excel/Spreadsheet function the imitates a TEXTSEARCH function on Value type objects.  See
    /// <br/>https://support.microsoft.com/en-us/office/textsearch-function-7fe72508-fb33-41d8-b142-ccf87b6e5f2d?ui=en-us&amp;rs=en-us&amp;ad=us
    /// <br/>This function returns true along with 1 or more locations of where the text searched for exists
    /// <br/>within the sheets search area.  The first 2 parameters can either be single value or a range
    /// reference.
    /// <param name="arguments">
    /// <br/>Parameter 0: A reference to a names array range where each value is a worksheet name
    /// <br/>Parameter 1: A reference to a names array range where each value is an upper-case text
    /// <br/>Parameter 2: A reference to a locational array range where each value is in the
    /// <br/>R1C1 or R0C-1 format as local locational values.
    /// </param>
    /// <param name="result">
    /// The result is a 2D array of where column 0 is the name of a sheet, and the other columns are the
    /// <br/>values from range in calculated (or local)  reference locations.
    /// </param>
    /// </summary>
    public class VSearch : ValueFunction
    {
        public VSearch(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.VSearch", 3, 3,
                FunctionAttributes.Volatile | FunctionAttributes.NoGroup | FunctionAttributes.Default)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            // An empty array is set first so any early exit still returns an array.
            var resultValues = result.CreateValuesArray(0, 0);
            result.SetValue(resultValues);

            var sw = Stopwatch.StartNew();
            var ctx = arguments.EvaluationContext;

            //Read in list to search for
            var sheetNames = ValueExtensions.GetValueArray(arguments[0], ctx).GetList().Select(o => $"{o}").ToArray();

            var searchRangesList = new List<IRange>();

            //Read in list of string to search for
            var searchTexts = ValueExtensions.GetValueArray(arguments[1], ctx).GetList().Select(o => $"{o}".Trim().ToUpper()).ToArray();

            //Read in R1C1 Location and info to search for
            List<RangeReference> locations = [];
            var locationValues = ValueExtensions.GetValueArray(arguments[2], ctx).Objects;
            var maxRows = locationValues.GetUpperBound(0);
            var maxCols = locationValues.GetUpperBound(1);
            for (int i = locationValues.GetLowerBound(0); i <= maxRows; i++)
            {
                for (int j = locationValues.GetLowerBound(1); j <= maxCols; j++)
                {
                    var cell = locationValues[i, j];
                    var loc = RangeReference.Empty;
                    var addr = string.Format("{0}", cell);
                    // A location that does not parse as R1C1 becomes an empty reference but is
                    // kept, so result columns stay aligned with the locations given.
                    if (!FormulaEngine.TryParseR1C1Reference(addr, ref loc))
                    {
                        loc = RangeReference.Empty;
                    }
                    locations.Add(loc);
                }
            }

            foreach (var aSheetName in sheetNames)
            {
                var sheet = ReviewSheetControl.Spread.AsWorkbook().Worksheets[aSheetName];
                if (sheet == null)
                {
                    continue;
                }
                var range = sheet.UsedRange;
                var usedReference = new RangeReference(range.Row, range.Column, range.Row2, range.Column2);
                // Because the bounds come from the used range itself, the whole used range is
                // scanned.
                var row = Math.Max(sheet.UsedRange.Row, usedReference.Row);
                var row2 = Math.Min(sheet.UsedRange.Row2, usedReference.Row2);
                var column = Math.Max(sheet.UsedRange.Column, usedReference.Column);
                var column2 = Math.Min(sheet.UsedRange.Column2, usedReference.Column2);

                for (var i = row; i <= row2; i++)
                {
                    for (var j = column; j <= column2; j++)
                    {
                        var c = sheet.Cells[i, j];
                        if (searchTexts.Contains(string.Format("{0}", c.Value).Trim().ToUpper()))
                            searchRangesList.Add(c);
                    }
                }
            }

            // One row per matching cell, in sheet order and then row by row; column 0 holds the
            // sheet name and column k holds the value at location k-1.
            var resultArray = result.CreateValuesArray(searchRangesList.Count, locations.Count + 1);
            for (var ii = 0; ii < searchRangesList.Count; ii++)
            {
                var searchRange = searchRangesList[ii];//Get coordinates of one of the positive searches
                resultArray[ii, 0].SetValue(searchRange.Worksheet.Name, false);
                for (var jj = 0; jj < locations.Count; jj++)
                {
                    var loc = locations[jj]; 
                    try
                    {
                        // Relative locations are taken from the matching cell: R0C[1] from a match
                        // at C5 reads D5.
                        var adjustedLoc = loc.ToAbsolute(searchRange.Row, searchRange.Column);//Get location of one of the reference cells in the coordinate system of that one search.
                        var referenceCell = searchRange.Worksheet.Cells[adjustedLoc.Row, adjustedLoc.Column];//Get the reference cell
                        if (referenceCell == null)
                        {
                            continue;
                        }

                        resultArray[ii, jj + 1].SetValue(referenceCell.Value, false);//Set the value of that reference cell in our ObjectTable
                    }
                    catch { }
                }

            }

            result.SetValue(resultArray);
            // Logs the run time in milliseconds.
            Logbook.Info(nameof(VSearch), sw.ElapsedMilliseconds);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount,
                                               int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return "Sheet name(s)";
                case 1:
                    return "Search text(s)";
                case 2:
                    return "Return location(s)";
                default:
                    return string.Empty;
            }
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return "Sheet name(s)";
                case 1:
                    return "Search text(s)";
                case 2:
                    return "Returning location(s) in R1C1 or R0C[-1] format";
                default:
                    return string.Empty;
            }
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return ValueType.ValuesArray;
                case 1:
                    return ValueType.ValuesArray;
                case 2:
                    return ValueType.ValuesArray;
                default:
                    return ValueType.Undefined;
            }
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return ReviewSheetControl.Spread.AsWorkbook().Worksheets.Select(w => (object)w.Name).ToArray();
                case 1:
                    return [];
                case 2:
                    return [];
                default:
                    return [];
            }
        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            lowerIndex = 0;
            upperIndex = MaxArgs - 1;
            return false;
        }
    }
}
