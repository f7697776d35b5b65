/*
 * Defines MH.HideIfBlank: its predicate, handed to HideShowFunction, returns true when the value's
 * text form is empty or whitespace.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
	public class HideIfBlank : HideShowFunction
	{
		public HideIfBlank(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, HideIfFunction, "MH.HideIfBlank")
		{
		}

		private static bool HideIfFunction(object value)
		{
			return string.IsNullOrWhiteSpace($"{value}");
		}
	}
}
