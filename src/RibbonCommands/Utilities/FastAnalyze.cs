/*
 * Runs a quick full recalculation of the batch and derives extra per-compound fields.
 * DoFastAnalyze recalculates with a Calculator, calls UpdateMassHunterByFlashingToOtherSample, and
 * recalculates the sheet. It then reloads the batch into FunctionContext and defers a redraw, with
 * the whole run timed for the performance log. AddMyFields fills in each compound's maximum
 * residual concentration and an estimate of each compound's concentration from its highest
 * calibration level. IsLiveDataRow lets those loops skip rows that were deleted or detached.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ReviewSheet.Batch;
using ReviewSheet.Functions;
using ReviewSheet.MassHunter;
using ReviewSheet.Properties;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class FastAnalyze : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                DoFastAnalyze(reviewSheetControl);
            }
        }

        public static void AddMyFields(ReviewSheetControl reviewSheet)
        {
            {
                AddResidualConcentrationFields(reviewSheet);
                AddConcentrationByHighestLevelFields(reviewSheet);
            }
        }

        private static void AddConcentrationByHighestLevelFields(ReviewSheetControl reviewSheet)
        {
            {
                // Only compounds with a peak take part, grouped by CompoundID. The reference
                // calibration of each group's first compound serves every compound in that group.
                var compoundsById = reviewSheet.MyBatch.Compounds.Where(c => c.Value.Peak != null).GroupBy(c => c.Value.CompoundID)
                    .ToList();

                foreach (var setOfCompounds in compoundsById)
                {
                    var compoundWithData = setOfCompounds.First();
                    var reference = compoundWithData.Value.CalibrationReferenceCompound;
                    // Picks the enabled calibration level with the largest concentration among
                    // those that have both a response and a concentration: levels of 10, 50 and
                    // 100 give 100. Without a reference or such a level, the whole group is
                    // skipped.
                    var hiLevel = reference?.Levels.Where(l => l.LevelEnable && l.CalibrationType == CalibrationType.Calibration && l.LevelResponse!=null && l.LevelConcentration!=null).OrderByDescending(l => l.LevelConcentration).FirstOrDefault();
                    if (hiLevel == null)
                    {
                        continue;
                    }

                    var matchingIstdLevel = reference.Istd?.Levels.FirstOrDefault(l => l.LevelID == hiLevel.LevelID);

                    var refConc = hiLevel.LevelConcentration;
                    var refArea = hiLevel.LevelResponse;
                    // With an ISTD level that has the same LevelID, the reference response becomes
                    // a ratio to the ISTD, for example 5000/1000. The ISTD is at the same
                    // concentration in every sample, so the concentration stays as it is.
                    if (matchingIstdLevel != null)
                    {
                        refArea = refArea/matchingIstdLevel.LevelResponse;
                    }

                    foreach (var compound in setOfCompounds)
                    {
                        // Rows can still vanish between the checks and the reads, and the two
                        // catches below skip that compound and go on with the rest.
                        try
                        {
                            var peakRow = compound.Value.Peak?.Row;
                            // A peak row that was deleted or detached, or that has no target
                            // response, is skipped rather than read.
                            if (!IsLiveDataRow(peakRow) || peakRow.IsTargetResponseNull())
                            {
                                continue;
                            }

                            var area = peakRow.TargetResponse;

                            if (compound.Value.Istd != null)
                            {
                                var istdPeakRow = compound.Value.Istd.Peak?.Row;
                                // A compound with an ISTD needs a live ISTD response, because its
                                // area becomes a ratio to it, for example 2000/1000 = 2.
                                if (!IsLiveDataRow(istdPeakRow) || istdPeakRow.IsTargetResponseNull())
                                {
                                    continue;
                                }

                                area /= istdPeakRow.TargetResponse;
                            }

                            if (!IsLiveDataRow(compound.Value.Row))
                            {
                                continue;
                            }

                            // The estimate is the response ratio times the reference concentration
                            // over the reference ratio. With refConc 100 and refArea 5000/1000 =
                            // 5, a ratio of 2 gives 2 × 100 / 5 = 40. The arithmetic is lifted, so
                            // a null ISTD level response makes refArea, and with it the estimate,
                            // null.
                            var estimate = area * refConc / refArea;
                            compound.Value.Peak.CalculatedConcentrationByHighestLevel = estimate;
                            // AboveCurve marks an estimate that exists where the regular
                            // calculated concentration is missing or not above zero.
                            compound.Value.Peak.AboveCurve = estimate != null && (peakRow.IsCalculatedConcentrationNull() || peakRow.CalculatedConcentration <= 0);

                            // The sample row's multiplier scales the estimate, for example 40 × 2
                            // = 80.
                            compound.Value.Peak.FinalConcentrationByHighestLevel = estimate * compound.Value.Row.Multiplier;
                        }
                        catch (RowNotInTableException)
                        {
                            continue;
                        }
                        catch (DeletedRowInaccessibleException)
                        {
                            continue;
                        }
                    }
                }
            }
        }

        private static void AddResidualConcentrationFields(ReviewSheetControl reviewSheet)
        {
            // Curves for the calibration reference samples are fitted first, then accuracy is
            // calculated for every level, and both happen before the residuals are read below.
            var calculator = new Calculator(reviewSheet.UiState);
            calculator.FitCurveForCalRefSamples();

            foreach (var level in reviewSheet.MyBatch.Levels)
            {
                calculator.CalculateAccuracy(level);
            }

            foreach (var byCompound in reviewSheet.MyBatch.Levels.GroupBy(l => l.Value.Compound).ToList())
            {
                var residualLevels = byCompound.Where(l => l.Value.LevelEnable && l.Value.CalibrationType == CalibrationType.Calibration && l.Value.ResidualConcentration!=null).ToList();
                // The maximum is taken over signed values: residuals 2.1, -3.5 and 0.4 give 2.1. A
                // compound with no qualifying level gets null, which replaces any earlier value.
                var max = residualLevels.Any() ? residualLevels.Max(l => l.Value.ResidualConcentration) : null;
                byCompound.Key.MaximumResidualConcentration = max;
            }
        }

        private static bool IsLiveDataRow(DataRow row)
        {
            {
                if (row == null)
                {
                    return false;
                }
                try
                {
                    // Deleted and detached rows are rejected by their state first. Reading column
                    // 0 then probes for the remaining cases where the row can no longer be read,
                    // which surface as the two exceptions caught below.
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                    {
                        return false;
                    }

                    var _ = row[0];

                    return true;
                }
                catch (RowNotInTableException)
                {
                    return false;
                }
                catch (DeletedRowInaccessibleException)
                {
                    return false;
                }
            }
        }

        public static void DoFastAnalyze(ReviewSheetControl reviewSheet)
        {
            {
                // Restarting the meter here makes the logged time cover the calculations, the
                // MassHunter update, the sheet calculation and the batch reload.
                PerformanceMeter.Restart();

                var calculator = new Calculator(reviewSheet.UiState);
                calculator.CalculateAll();
                reviewSheet.UpdateMassHunterByFlashingToOtherSample();
                reviewSheet.Calculate();

                // The batch is loaded into FunctionContext only after every calculation step
                // above, and the redraw is then deferred through DelayInvalidate.
                FunctionContext.LoadBatch(reviewSheet, true);
                reviewSheet.DelayInvalidate();

                Logbook.Performance("Fast Analyze!", "DoFastAnalyze");
            }
        }
    }
}
