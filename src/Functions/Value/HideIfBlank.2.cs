using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Hides the cell when its value is blank.
    /// </summary>
    public class HideIfBlank : HideShowFunction
    {
        public HideIfBlank(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, HideIfFunction, "MH.HideIfBlank")
        {
        }

        private static bool HideIfFunction(object value)
        {
            // The value is formatted as text first, so null, empty strings and whitespace-only
            // values all count as blank.
            return string.IsNullOrWhiteSpace($"{value}");
        }
    }
}
