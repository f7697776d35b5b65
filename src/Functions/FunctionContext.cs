/*
 * Keeps process-wide static state for the sheet functions: sample and compound lookup tables, the
 * first data file name, reusable off-screen plot controls, a cache of rendered image streams and a
 * map from worksheet cell to data file and compound. LoadBatch empties all of it and then rebuilds
 * it from the current batch, while TryRefreshBatchSnapshots only refreshes the batch rows and
 * drops the rendered images. AddToMassHunterCoordinates records, for each evaluated cell, which
 * data file and compound it points at, and GetCellId reads that back. The context overload of
 * AddToMassHunterCoordinates uses the control stored by LoadBatch, so LoadBatch must have run with
 * a batch before it finds existing entries.
 */
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.SampleData;
using ReviewSheet.Batch;
using ReviewSheet.RibbonCommands.Utilities;
using ReviewSheet.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReviewSheet.Functions
{
    public class FunctionContext
    {
        /// <summary>
        /// Filled by LoadBatch, keyed by Item2 of each sample key with the sample's data file name
        /// as value.
        /// </summary>
        public static Bictionary SampleDictionary = new Bictionary();
        public static Bictionary CompoundDictionary = new Bictionary();
        /// <summary>
        /// Null when the batch has no samples.
        /// </summary>
        public static string FirstDataFileName { get; private set; }

        /// <summary>
        /// The clearing happens before the batch check, so with no batch every table and cache is
        /// left empty. Passing false for recalculateMyFields skips FastAnalyze.AddMyFields.
        /// </summary>
        public static void LoadBatch(ReviewSheetControl reviewSheetControl, bool recalculateMyFields = true)
        {
            SampleDictionary.Clear();
            CompoundDictionary.Clear();

            // Disposes each cached stream before the cache is emptied.
            ClearEmfCache();

            VisualCells.Clear();
            CellAddressAndMassHunterIds.Clear();

            // Null-conditional because these static lists may not have been created yet.
            MyBatch.CachedNames?.Clear();
            MyBatch.Names?.Clear();

            if (!reviewSheetControl.UiState.HasBatch)
            {
                return;
            }

            BatchDataSet dataSet = reviewSheetControl.UiState._AppCommandContext.BatchDataSet;
            // Holds off data set reloads while the batch is rebuilt; the finally block turns this
            // back off even if loading throws.
            reviewSheetControl.SuppressDataSetReload = true;
            try
            {
                reviewSheetControl.MyBatch = new MyBatch(dataSet, dataSet.GetFullBatchFilePath(reviewSheetControl.UiState.CurrentBatchId));

                foreach (var sample in reviewSheetControl.MyBatch.Samples)
                {
                    SampleDictionary.Add(sample.Key.Item2, sample.Value.DataFileName);
                }

                // The compound list comes only from the first sample in the batch's enumeration
                // order.
                MySample firstSample = reviewSheetControl.MyBatch.Samples.Values.FirstOrDefault();
                if (firstSample != null)
                {
                    foreach (MyCompound compound in firstSample.Compounds)
                    {
                        CompoundDictionary.Add(compound.CompoundID, compound.CompoundName);
                    }
                }

                FirstDataFileName = firstSample?.DataFileName;

                if (recalculateMyFields)
                {
                    FastAnalyze.AddMyFields(reviewSheetControl);
                }

                // Kept for AddToMassHunterCoordinates, which asks this control for the current
                // data file and compound.
                _reviewSheetControl = reviewSheetControl;

                // Pane settings are stored before the plot controls get new navigators.
                SaveMassHunterPlotSettings(reviewSheetControl);

                RecreatePlotControls(reviewSheetControl);

                // Cleared a second time so that any entries added while fields were recalculated
                // and controls rebuilt are dropped, and every cache starts empty after loading.
                ClearEmfCache();
                VisualCells.Clear();
                CellAddressAndMassHunterIds.Clear();
            }
            finally
            {
                reviewSheetControl.SuppressDataSetReload = false;
            }
        }

        /// <summary>
        /// Returns false without touching any cache if there is no loaded batch or the row refresh
        /// fails. On success only the image cache is cleared; the cell map is kept.
        /// </summary>
        public static bool TryRefreshBatchSnapshots(ReviewSheetControl reviewSheetControl)
        {
            if (reviewSheetControl?.MyBatch == null)
            {
                return false;
            }

            if (reviewSheetControl.UiState == null || !reviewSheetControl.UiState.HasBatch)
            {
                return false;
            }

            if (!reviewSheetControl.MyBatch.TryRefreshFromLiveRows())
            {
                return false;
            }

            ClearEmfCache();
            return true;
        }

        private static void ClearEmfCache()
        {
            foreach (var item in EmfCache.Values)
            {
                item.Item1?.Dispose();   
            }
            EmfCache.Clear();
        }

        ~FunctionContext()
        {
            foreach (var item in EmfCache.Values)
            {
                item.Item1?.Dispose();   
            }
        }

        /// <summary>
        /// Each control is created once at 500 by 500 pixels and then reused. On every call it gets
        /// a fresh DataNavigator built from the current navigator's PresentationState, followed by
        /// InitConfiguration.
        /// </summary>
        static void RecreatePlotControls(ReviewSheetControl reviewSheetControl)
        {
            _reviewSheetControl = reviewSheetControl;
            var dataNavigator = (DataNavigator) reviewSheetControl.UiState._DataNavigator;
            
            // Item1 is null until the first call because the tuple field starts as default.
            if (QuantChromSpec.Item1 == null)
            {
                QuantChromSpec = (new QuantChromSpecControl(), new DataNavigator(dataNavigator.PresentationState));
                QuantChromSpec.Item1.SetDataNavigator(QuantChromSpec.Item2);
                QuantChromSpec.Item1.Size = new System.Drawing.Size(500, 500);
                QuantChromSpec.Item1.CreateControl();
            }

            QuantChromSpec.Item2 = new DataNavigator(dataNavigator.PresentationState);
            QuantChromSpec.Item1.SetDataNavigator(QuantChromSpec.Item2);
            QuantChromSpec.Item1.InitConfiguration();

            if (SampleDataControl == null)
            {
                SampleDataControl = new SampleDataControl();
                SampleDataControl.PlotControl.DataNavigator = new DataNavigator(dataNavigator.PresentationState);
                SampleDataControl.Size = new System.Drawing.Size(500, 500);
                SampleDataControl.CreateControl();
            }
            SampleDataControl.PlotControl.DataNavigator = new DataNavigator(dataNavigator.PresentationState);
            SampleDataControl.PlotControl.InitConfiguration();

            if (CalCurvePlot == null)
            {
                CalCurvePlot = new CalCurvePlot();
                CalCurvePlot.DataNavigator = new DataNavigator(dataNavigator.PresentationState);
                CalCurvePlot.Size = new System.Drawing.Size(500, 500);
                CalCurvePlot.CreateControl();
            }
            CalCurvePlot.DataNavigator = new DataNavigator(dataNavigator.PresentationState);
            CalCurvePlot.InitConfiguration();
        }

        /// <summary>
        /// Stores the chromatogram, calibration curve and sample data pane settings, then saves the
        /// UI configuration.
        /// </summary>
        static void SaveMassHunterPlotSettings(ReviewSheetControl reviewSheetControl)
        {
            reviewSheetControl.UiState._MainForm.ChromSpecPane.StoreSettings();
            reviewSheetControl.UiState._MainForm.CalCurvePane.StoreSettings();
            reviewSheetControl.UiState._MainForm.SampleDataPane.StoreSettings();
            reviewSheetControl.UiState.SaveConfiguration();
        }

        public static SampleDataControl SampleDataControl;
        public static CalCurvePlot CalCurvePlot;
        public static (QuantChromSpecControl, DataNavigator) QuantChromSpec;

        //Worksheet cell addresses and MassHunter ids
        static ReviewSheetControl _reviewSheetControl;
        public static HashSet<(string, int, int)> VisualCells = new HashSet<(string, int, int)>();
        /// <summary>
        /// Cached image streams are owned here and disposed by ClearEmfCache before they are
        /// removed.
        /// </summary>
        public static Dictionary<(string, int, int, string, string, string, System.Drawing.Size), (MemoryStream, System.Drawing.Size)> EmfCache 
            = new Dictionary<(string, int, int, string, string, string, System.Drawing.Size), (MemoryStream, System.Drawing.Size)>();
        /// <summary>
        /// Keyed by (worksheet name, row, column) and holding (data file id, compound name).
        /// </summary>
        public static Dictionary<(string, int, int), (string id, string name)> CellAddressAndMassHunterIds = new Dictionary<(string, int, int), (string, string)>();
        
        /// <summary>
        /// Ignores evaluation contexts that are not worksheets, and calls where both names are
        /// blank. An existing entry keeps its stored id when the incoming data file is the current
        /// or first data file, and keeps its stored name when the incoming compound is the current
        /// compound. For example, if a cell has ("B.d", "X") stored and is evaluated with the
        /// current file "A.d", then "B.d" is kept. Any other value overwrites the entry.
        /// </summary>
        public static void AddToMassHunterCoordinates(GrapeCity.CalcEngine.IEvaluationContext ctx, int row, int col, string dataFileName, string compoundName)
        {
            //Get the worksheet from the evaluation context
            if (ctx.ReferenceSource is not GrapeCity.Spreadsheet.Worksheet worksheet)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(dataFileName) && string.IsNullOrWhiteSpace(compoundName))
            {
                return;
            }

            ///Get original MassHunter values if they exist
            CellAddressAndMassHunterIds.TryGetValue((worksheet.Name, row, col), out var massHunterIds);

            ///Update the active compound or active datafile safely in the calculation chain
            var activeDataFileName = dataFileName;
            var activeCompoundName = compoundName;
            if (massHunterIds.id != null)
            {
                string currentDataFile = _reviewSheetControl.GetCurrentDataFileName();
                string firstDataFile = _reviewSheetControl.GetFirstDataFileName();
                if (dataFileName == currentDataFile || dataFileName == firstDataFile)
                {
                    activeDataFileName = massHunterIds.id;
                }
            }

            if (massHunterIds.name != null)
            {
                string currentCompoundName = _reviewSheetControl.GetCurrentCompoundName();
                if (compoundName == currentCompoundName)
                {
                    activeCompoundName = massHunterIds.name;
                }
            }

            CellAddressAndMassHunterIds[(worksheet.Name, row, col)] = (activeDataFileName, activeCompoundName);
        }

        /// <summary>
        /// Overwrites unconditionally, without the current-file or current-compound checks.
        /// </summary>
        public static void AddToMassHunterCoordinates(string worksheetName, int row, int col, string dataFileName, string compoundName)
        {
            CellAddressAndMassHunterIds[(worksheetName, row, col)] = (dataFileName, compoundName);
        }

        public static List<string> GetMethodCompoundNames()
        {
            return CompoundDictionary.Values.ToList();
        }

        public static List<string> GetBatchSamples()
        {
            return SampleDictionary.Values.ToList();
        }

        public static void ClearBatchCoordinates()
        {
            CellAddressAndMassHunterIds.Clear();
        }

        /// <summary>
        /// Returns (null, null) for a cell with no recorded entry.
        /// </summary>
        public static (string id, string name) GetCellId(GrapeCity.Spreadsheet.IRange cell)
        {
            return CellAddressAndMassHunterIds.TryGetValue((cell.Worksheet.Name, cell.Row, cell.Column), out var ids) ? ids : default;
        }

    }
}
