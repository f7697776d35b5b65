namespace ReviewSheet
{
    /// <summary>
    /// The hide/show functions a HideIf command writes, as MH.{name}.
    /// </summary>
    public enum ShowIfFunctions
    {
        HideIfBlank,
        HideIfError,
        ShowIfTrue
    }

    /// <summary>
    /// The named workbook styles of the insert commands (StarterTable.AddStyles), by name.
    /// </summary>
    public enum StarterStyles
    {
        Default,
        RetentionTime,
        DateTime,
        Concentration,
        Accuracy,
        Response,
        R2,
        QualifierRatio
    }
}
