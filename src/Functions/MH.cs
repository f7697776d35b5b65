namespace ReviewSheet
{
    /// <summary>
    /// The workbook names that formulas use bare (=MH.DataFileName): the current data file, the
    /// first data file and the current compound, as of the last UpdateNames.
    /// </summary>
    public static class MH
    {
        public static string DataFileName { get; private set; }

        public static string FirstDataFileName { get; private set; }

        public static string CompoundName { get; private set; }

        /// <summary>
        /// (Re)defines the three names in the control's workbook as text constants.
        /// </summary>
        public static void UpdateNames(ReviewSheetControl reviewSheetControl)
        {
            DataFileName = reviewSheetControl.GetCurrentDataFileName();
            FirstDataFileName = reviewSheetControl.GetFirstDataFileName();
            CompoundName = reviewSheetControl.GetCurrentCompoundName();

            var names = reviewSheetControl.Spread.AsWorkbook().Names;
            names.Add($"{nameof(MH)}.{nameof(DataFileName)}", Quote(DataFileName));
            names.Add($"{nameof(MH)}.{nameof(FirstDataFileName)}", Quote(FirstDataFileName));
            names.Add($"{nameof(MH)}.{nameof(CompoundName)}", Quote(CompoundName));
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
