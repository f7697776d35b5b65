using Agilent.MassHunter.Quantitative.UIModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using ReviewSheet.Functions;

namespace ReviewSheet.MassHunter
{
    /// <summary>
    /// Looks up sample and compound ids by name in FunctionContext; a name missing from its
    /// dictionary causes no navigation.
    /// </summary>
    static class UiStateExtensions
    {
        public static void NavigateCompound(this IDataNavigator navigator, string dataFileName, string compoundName)
        {
            if (FunctionContext.SampleDictionary.TryGetValue(dataFileName, out var dataFileId) &&
                FunctionContext.CompoundDictionary.TryGetValue(compoundName, out var compoundId))
            {
                navigator.NavigateCompound(dataFileId, compoundId);
            }
        }

        /// <summary>
        /// Moves to whichever of sample and compound are known, skipping navigation when the view
        /// already shows the target.
        /// </summary>
        public static void NavigateAny(this UIState uiState, string dataFileName, string compoundName)
        {
            var hasFile = FunctionContext.SampleDictionary.TryGetValue(dataFileName, out var dataFileId);
            var hasName = FunctionContext.CompoundDictionary.TryGetValue(compoundName, out var compoundId);

            // Both known: a single navigator call moves sample and compound together instead of
            // two separate moves.
            if (hasFile && hasName)
            {
                var currentSampleId = uiState.CurrentSampleId;
                var currentCompoundId = uiState.CurrentCompoundId;
                var targetSampleId = dataFileId;
                var targetCompoundId = compoundId;
                // Returns only when both ids already match; a match on one alone still navigates.
                if (currentSampleId == targetSampleId && currentCompoundId == targetCompoundId)
                {
                    return;
                }
                uiState._DataNavigator.NavigateCompound(dataFileId, compoundId);
            }
            else if (hasFile)
            {
                if (uiState.CurrentSampleId == dataFileId)
                {
                    return;
                }
                uiState.NavigateSample(dataFileId);
            }
            else if (hasName)
            {
                if (uiState.CurrentCompoundId == compoundId)
                {
                    return;
                }
                uiState.NavigateCompound(compoundId);
            }
        }

        public static void NavigateSample(this DataNavigator navigator, string dataFileName)
        {
            if (FunctionContext.SampleDictionary.TryGetValue(dataFileName, out var dataFileId))
            {
                navigator.NavigateSample(dataFileId);
            }
        }
    }
}
