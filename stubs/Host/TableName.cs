// Stands in for the host program's names of the batch dataset's tables.
namespace QuantUIScriptIFImpls.AnalysisUtilities.BatchUtilities
{
    public enum TableName
    {
        Batch,
        Analysis,
        TargetCompound,
        TargetQualifier,
        Peak,
        PeakQualifier,
        Calibration,
    }
}
