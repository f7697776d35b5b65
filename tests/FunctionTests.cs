/*
 * Checks the spreadsheet functions by writing them as formulas into the control's active sheet,
 * recalculating, and reading back the cell or the block the result spills into. Calc is the one
 * entry point. List and Block format the values as invariant-culture text so that the expected
 * results can be given as strings. The tests cover value lookups, list functions with sorting and
 * criteria, logging of unknown names and failures, the grid builders, the HIDE/SHOW functions, and
 * visual values that draw into a bitmap and leave an entry in the picture cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Globalization;
using System.IO;
using System.Linq;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using ReviewSheet.Batch;
using ReviewSheet.Functions;
using ReviewSheet.Functions.Value.Base;
using Xunit;

namespace ReviewSheet.Tests
{
    /// <summary>
    /// The MH.* and VF.* functions as formulas in the control's workbook on the example batch,
    /// registered by the control itself.
    /// </summary>
    public class FunctionTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new control, which Dispose releases.
        /// </summary>
        readonly ReviewSheetControl _control = TestControl.Create();

        IWorksheet Sheet => _control.Spread.AsWorkbook().ActiveSheet;

        public void Dispose()
        {
            _control.Dispose();
        }

        /// <summary>
        /// Puts the formula into the cell, recalculates, and gives the cell's value.
        /// </summary>
        object Calc(string formula, int row = 2, int column = 2)
        {
            // By default the formula goes into C3, zero-based row 2, column 2.
            Sheet.Cells[row, column].Formula = formula;
            _control.Calculate();
            return Sheet.Cells[row, column].Value;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point as "." whatever the machine's culture is.
        /// </summary>
        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// The column the formula spills, down to the first empty cell.
        /// </summary>
        string[] List(string formula)
        {
            Calc(formula);
            var list = new List<string>();
            // Reads column C from row 2 and stops at the first empty cell or at row 40. So an
            // empty result gives an empty array, and a result whose first entry is empty text also
            // reads as empty.
            for (int r = 2; r < 40 && !string.IsNullOrEmpty(Text(Sheet.Cells[r, 2].Value)); r++)
            {
                list.Add(Text(Sheet.Cells[r, 2].Value));
            }
            return list.ToArray();
        }

        string[,] Block(int row, int column, int rows, int columns)
        {
            var block = new string[rows, columns];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    // Offsets from the top-left corner, so Block(2, 2, 2, 4) reads C3:F4.
                    block[r, c] = Text(Sheet.Cells[row + r, column + c].Value);
                }
            }
            return block;
        }

        [Theory]
        [InlineData("=MH.Batch(\"AnalystName\")", "M. Keller")]
        [InlineData("=MH.Sample(\"SampleName\",\"QC1.d\")", "QC 5 ng/mL")]
        [InlineData("=MH.Compound(\"PEAK.TargetResponse\",\"Cal2.d\",\"Simazine\")", "56359")]
        [InlineData("=MH.Compound(\"ISTD.CompoundName\",\"Cal2.d\",\"Simazine\")", "Atrazine-d5")]
        [InlineData("=MH.Level(\"LevelConcentration\",\"Cal3.d\",\"Atrazine\",2)", "10")]
        [InlineData("=MH.Level(\"LevelName\",\"Cal3.d\",\"Atrazine\",\"2.0000\")", "L2")]
        [InlineData("=MH.Level(\"LevelName\",\"Cal2.d\",\"Atrazine\")", "L2")]
        [InlineData("=MH.Level(\"Sample.SampleName\",\"Cal2.d\",\"Atrazine\")", "Cal 50 ng/mL")]
        [InlineData("=MH.FirstDataFileName", "Blank1.d")]
        public void ValueFunctionGivesTheBatchValue(string formula, string expected)
        {
            Assert.Equal(expected, Text(Calc(formula)));
        }

        [Fact]
        public void CurrentNamesFollowTheControl()
        {
            // The overrides make these the current names, which the argument-free MH functions and
            // MH.Sample without a data file then use.
            _control.CurrentDataFileNameOverride = "Sample2.d";
            _control.CurrentCompoundNameOverride = "Simazine";
            Assert.Equal("Sample2.d", Text(Calc("=MH.DataFileName")));
            Assert.Equal("Simazine", Text(Calc("=MH.CompoundName")));
            Assert.Equal("River water R-04 (1:2)", Text(Calc("=MH.Sample(\"SampleName\")")));
            // The static MH.DataFileName property gives the same override outside a formula.
            Assert.Equal("Sample2.d", MH.DataFileName);
        }

        [Fact]
        public void SheetAndTemplateName()
        {
            Assert.Equal(Sheet.Name, Text(Calc("=MH.SheetName()")));
            string path = Path.Combine(Path.GetTempPath(), "FunctionTestsReview.xlsx");
            try
            {
                _control.SaveTemplate(path);
                // Once saved, the template name is the file name without its extension.
                Assert.Equal("FunctionTestsReview", Text(Calc("=MH.TemplateName()")));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("=MH.Samples()", "Blank1.d Cal1.d Cal2.d Cal3.d QC1.d Sample1.d Sample2.d")]
        [InlineData("=MH.Compounds(\"\",\"Cal1.d\")", "Atrazine Atrazine-d5 Simazine")]
        [InlineData("=MH.AllCompounds(\"CompoundName\")", "Atrazine Atrazine-d5 Simazine")]
        [InlineData("=MH.Levels(\"\",\"Sample1.d\",\"Atrazine\")", "1 4 2 3")]
        [InlineData("=MH.AllLevels(\"LevelID\")", "1 2 3 4")]
        // Sorting: several fields, DESC, and a stable sort that keeps the acquisition order.
        [InlineData("=MH.Samples(\"SampleType DESC, AcqDateTime DESC\")", "Sample2.d Sample1.d QC1.d Cal3.d Cal2.d Cal1.d Blank1.d")]
        [InlineData("=MH.Samples(\"SampleType\")", "Blank1.d Cal1.d Cal2.d Cal3.d QC1.d Sample1.d Sample2.d")]
        [InlineData("=MH.Compounds(\"PEAK.TargetResponse DESC\",\"Cal2.d\")", "Simazine Atrazine-d5 Atrazine")]
        [InlineData("=MH.Levels(\"Sample.DataFileName DESC,LevelID\",\"Cal1.d\",\"Simazine\")", "1 2 3 4")]
        // Each comparator, on a number and on text (ignoring case).
        [InlineData("=MH.Samples(\"\",\"SampleID\",\"=\",3)", "Cal2.d")]
        [InlineData("=MH.Samples(\"\",\"SampleID\",\"<>\",3)", "Blank1.d Cal1.d Cal3.d QC1.d Sample1.d Sample2.d")]
        [InlineData("=MH.Samples(\"\",\"SampleID\",\"<\",3)", "Blank1.d Cal1.d")]
        [InlineData("=MH.Samples(\"\",\"SampleID\",\"<=\",3)", "Blank1.d Cal1.d Cal2.d")]
        [InlineData("=MH.Samples(\"\",\"SampleID\",\">\",5)", "Sample1.d Sample2.d")]
        [InlineData("=MH.Samples(\"\",\"SampleID\",\">=\",5)", "QC1.d Sample1.d Sample2.d")]
        [InlineData("=MH.Samples(\"\",\"SampleType\",\"=\",\"calibration\")", "Cal1.d Cal2.d Cal3.d")]
        // Two criteria must both hold; a related field as criterion.
        [InlineData("=MH.Samples(\"\",\"SampleType\",\"=\",\"Calibration\",\"SampleID\",\">\",2)", "Cal2.d Cal3.d")]
        [InlineData("=MH.Compounds(\"\",\"Sample1.d\",\"ISTD.CompoundName\",\"=\",\"Atrazine-d5\")", "Atrazine Simazine")]
        [InlineData("=MH.Levels(\"\",\"Cal1.d\",\"Atrazine\",\"CalibrationType\",\"<>\",\"Calibration\")", "4")]
        public void ListFunctionSortsAndFilters(string formula, string expected)
        {
            // The expected names are separated by spaces, in spill order.
            Assert.Equal(expected.Split(' '), List(formula));
        }

        [Fact]
        public void ArrayCriterionMatchesAnyElement()
        {
            Sheet.Cells[0, 6].Value = "QC";
            Sheet.Cells[1, 6].Value = "Blank";
            // A range used as the criterion value matches a sample whose type equals any of its
            // cells. The result keeps acquisition order, Blank1.d before QC1.d.
            Assert.Equal(new[] { "Blank1.d", "QC1.d" }, List("=MH.Samples(\"\",\"SampleType\",\"=\",G1:G2)"));
        }

        [Theory]
        [InlineData("=MH.Samples(\"NoSuchField\")", "Sample.NoSuchField")]
        [InlineData("=MH.Compounds(\"\",\"Cal1.d\",\"PEAK.NoSuchField\",\"=\",1)", "Peak.NoSuchField")]
        [InlineData("=MH.Levels(\"Sample.NoSuchField\",\"Cal1.d\",\"Atrazine\")", "Sample.NoSuchField")]
        public void UnknownFieldGivesAnEmptyListAndALogbookLine(string formula, string logged)
        {
            // Clearing first means the check can only find lines from this formula.
            Logbook.Clear();
            Assert.Empty(List(formula));
            Assert.Contains(Logbook.Items, e => e.Severity == Severity.NameErr && e.Info == logged);
        }

        [Fact]
        public void EveryOfferedFieldIsKnown()
        {
            var batch = _control.MyBatch;
            var compound = batch.GetCompound("Sample1.d", "Atrazine");
            // Pairs a sample, a compound and one of its reference levels with the field names
            // offered for each kind.
            var items = new (Item item, object[] fields)[]
            {
                (batch.GetSample("Sample1.d"), ValueFunction.GetSampleRelatedFields(_control)),
                (compound, ValueFunction.GetCompoundRelatedFields(_control)),
                (compound.CalibrationReferenceCompound.Levels.First(), ValueFunction.GetLevelRelatedFields(_control)),
            };
            foreach (var (item, fields) in items)
            {
                Assert.NotEmpty(fields);
                foreach (string field in fields)
                {
                    var value = MyDeconstructedRowValue.GetRelatedValue(item, TestContext.Create(), field);
                    // A relation field returns another item, so the lookup follows it with the
                    // remaining column name until a plain value comes back. Each field must end in
                    // a value that either has no item or has a type.
                    while (value?.ThisWasARelation == true && value.Value is Item related)
                    {
                        value = MyDeconstructedRowValue.GetRelatedValue(related, TestContext.Create(), value.ColumnName);
                    }
                    Assert.True(value != null && (value.Item == null || value.Type != null), field);
                }
            }
        }

        [Fact]
        public void UnknownComparatorGivesAnEmptyList()
        {
            Logbook.Clear();
            Assert.Empty(List("=MH.Samples(\"\",\"SampleID\",\"~\",3)"));
            Assert.Contains(Logbook.Items, e => e.Severity == Severity.Error && e.Info.Contains("~"));
        }

        [Fact]
        public void FailingEvaluationIsLoggedAndCounted()
        {
            // Restart empties the counters, so the count for the key (sheet, row 2, column 2,
            // MH.Batch) comes only from this Calc.
            PerformanceMeter.Restart();
            Calc("=MH.Batch(\"AnalystName\")");
            Assert.True(PerformanceMeter.Counter[(Sheet.Name, 2, 2, "MH.Batch")] >= 1);

            Logbook.Clear();
            // Without a batch, MH.Samples fails during evaluation.
            _control.MyBatch = null;
            Sheet.Cells[2, 2].Formula = "=MH.Samples()";
            Sheet.Workbook.Calculate();
            // The cell gets the value error. The logbook entry's source ends with the cell
            // address, C3.
            Assert.Equal(CalcError.Value, Sheet.Cells[2, 2].Value);
            Assert.Contains(Logbook.Items, e => e.Severity == Severity.Error && e.Source.EndsWith("C3"));
        }

        [Fact]
        public void RepeatCellsAndByRowAndColumnBuildGrids()
        {
            Sheet.Cells[0, 6].Value = 1;
            Sheet.Cells[0, 7].Value = 2;
            Sheet.Cells[1, 6].Value = 3;
            // Each cell of G1:H1 is repeated twice across and twice down, giving 1 1 2 2 in both
            // rows.
            Calc("=MH.RepeatCells(G1:H1,2,2)");
            Assert.Equal(new[,] { { "1", "1", "2", "2" }, { "1", "1", "2", "2" } }, Block(2, 2, 2, 4));

            // Row values 1 and 3 from G1:G2 times column values 1 and 2 from G1:H1 give 1, 2 and
            // 3, 6.
            Calc("=MH.ByRowAndColumn(G1:G2,G1:H1,LAMBDA(r,c,r*c))");
            Assert.Equal(new[,] { { "1", "2" }, { "3", "6" } }, Block(2, 2, 2, 2));
        }

        [Fact]
        public void VSearchFindsTextAndReadsBesideIt()
        {
            Sheet.Cells[6, 5].Value = "key";
            Sheet.Cells[6, 6].Value = 42;
            // "KEY" finds "key" in F7, so text matching ignores case. R0C[1] reads one column to
            // the right (42); the result spills the sheet name and then the value.
            Calc("=MH.VSearch(\"" + Sheet.Name + "\",\"KEY\",\"R0C[1]\")");
            Assert.Equal(new[,] { { Sheet.Name, "42" } }, Block(2, 2, 1, 2));
        }

        // A range of F3:G4 with rows ("", "") and ("x", ""): in column 0 one HIDE/SHOW per row, in
        // row 0 one per column, elsewhere one per cell; "any" (default) hides when one cell matches.
        [Theory]
        [InlineData(2, 0, "TRUE", "HIDE HIDE")]
        [InlineData(2, 0, "FALSE", "HIDE SHOW")]
        [InlineData(0, 2, "TRUE", "HIDE HIDE")]
        [InlineData(0, 2, "FALSE", "SHOW HIDE")]
        [InlineData(2, 2, "TRUE", "HIDE HIDE SHOW HIDE")]
        public void HideShowLayoutFollowsTheFormulaCell(int row, int column, string any, string expected)
        {
            // Only F4 holds text. F3, G3 and G4 are blank.
            Sheet.Cells[3, 5].Value = "x";
            Calc("=MH.HideIfBlank(F3:G4," + any + ")", row, column);
            // The shape of the expected output depends on where the formula sits: across row 0,
            // down column 0, or a 2 x 2 block elsewhere.
            var cells = row == 0 ? Block(0, column, 1, 2) : column == 0 ? Block(row, 0, 2, 1) : Block(row, column, 2, 2);
            Assert.Equal(expected.Split(' '), cells.Cast<string>());
        }

        [Theory]
        [InlineData("HideIfBlank", " ", "HIDE")]
        [InlineData("HideIfBlank", "x", "SHOW")]
        [InlineData("HideIfError", "=MH.ByRowAndColumn(1,1,1)", "HIDE")]
        [InlineData("HideIfError", 0, "SHOW")]
        [InlineData("HideIfFalse", false, "HIDE")]
        [InlineData("HideIfFalse", "FALSE", "SHOW")]
        [InlineData("ShowIfTrue", true, "SHOW")]
        [InlineData("ShowIfTrue", false, "HIDE")]
        public void HideShowFunctionTestsTheCell(string function, object cell, string expected)
        {
            // Text starting with "=" is entered as a formula, so the cell can hold an error
            // result.
            if (cell is string formula && formula.StartsWith("="))
            {
                Sheet.Cells[5, 5].Formula = formula;
            }
            else
            {
                Sheet.Cells[5, 5].Value = cell;
            }
            // A single space counts as blank, and the text "FALSE" is not treated as false.
            Assert.Equal(expected, Text(Calc($"=MH.{function}(F6)")));
        }

        [Theory]
        [InlineData("=VF.Sample(\"Cal1.d\",FALSE)")]
        [InlineData("=VF.Compound(\"Cal1.d\",\"Atrazine\",FALSE,TRUE)")]
        [InlineData("=VF.Compound(\"Cal1.d\",\"Atrazine\",2,FALSE)")]
        [InlineData("=VF.Calibration(\"Cal3.d\",\"Atrazine\",FALSE)")]
        public void VisualFunctionDrawsAPictureIntoItsCell(string formula)
        {
            var value = Assert.IsAssignableFrom<IVisualValue>(Calc(formula));
            // The bitmap starts all black, so white can only come from the drawing.
            using (var bitmap = new Bitmap(240, 120))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Black);
                    value.Draw(graphics, new Rectangle(0, 0, 240, 120), Sheet.Name, 2, 2);
                }
                var colours = new HashSet<int>();
                // Every third pixel in both directions is sampled.
                for (int x = 0; x < 240; x += 3)
                {
                    for (int y = 0; y < 120; y += 3)
                    {
                        colours.Add(bitmap.GetPixel(x, y).ToArgb());
                    }
                }
                // The picture's white background and something drawn on it.
                Assert.Contains(Color.White.ToArgb(), colours);
                Assert.True(colours.Count > 1);
            }
            // The drawing also leaves a cache entry under the sheet, row 2, column 2 and the 240 x
            // 120 size.
            Assert.Contains(FunctionContext.EmfCache.Keys, k => k.Item1 == Sheet.Name && k.Item2 == 2 && k.Item3 == 2 && k.Item7 == new Size(240, 120));
        }
    }
}
