/*
 * Extension methods that move the quantitative UI to a sample, a compound or both, given a data
 * file name and a compound name. Each name is looked up in the SampleDictionary or
 * CompoundDictionary held by FunctionContext. A name that is not found there is ignored without
 * error.
 */
using Agilent.MassHunter.Quantitative.UIModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using ReviewSheet.Functions;

namespace ReviewSheet.MassHunter
{
    internal static class UiStateExtensions
    {
        public static void NavigateCompound(this IDataNavigator navigator, string dataFileName, string compoundName)
        {
            short sampleId, compoundId;
            // Navigation happens only when both names resolve, so one unknown name cancels the
            // whole move.
            if (FunctionContext.SampleDictionary.TryGetValue(dataFileName, out sampleId) &&
                FunctionContext.CompoundDictionary.TryGetValue(compoundName, out compoundId))
            {
                navigator.NavigateCompound(sampleId, compoundId);
            }
        }

        public static void NavigateAny(this UIState uiState, string dataFileName, string compoundName)
        {
            short sampleId, compoundId;
            var hasSample = FunctionContext.SampleDictionary.TryGetValue(dataFileName, out sampleId);
            var hasCompound = FunctionContext.CompoundDictionary.TryGetValue(compoundName, out compoundId);
            if (hasSample && hasCompound)
            {
                // When the requested sample and compound are already current, no navigation call
                // is made.
                if (uiState.CurrentSampleId != sampleId || uiState.CurrentCompoundId != compoundId)
                {
                    uiState._DataNavigator.NavigateCompound(sampleId, compoundId);
                }
            }
            else if (hasSample && uiState.CurrentSampleId != sampleId)
            {
                // Here only one of the two names resolved, so the UI moves on that single axis,
                // again only if it differs from the current selection.
                uiState.NavigateSample(sampleId);
            }
            else if (hasCompound && uiState.CurrentCompoundId != compoundId)
            {
                uiState.NavigateCompound(compoundId);
            }
        }

        public static void NavigateSample(this DataNavigator navigator, string dataFileName)
        {
            short sampleId;
            if (FunctionContext.SampleDictionary.TryGetValue(dataFileName, out sampleId))
            {
                navigator.NavigateSample(sampleId);
            }
        }
    }
}
