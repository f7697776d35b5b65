/*
 * Defines MH.ShowIfTrue: its predicate returns true only for a boolean false, so text, numbers and
 * blanks always return false.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
	public class ShowIfTrue : HideShowFunction
	{
		public ShowIfTrue(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, HideShowIfFunction, "MH.ShowIfTrue")
		{
		}

		private static bool HideShowIfFunction(object value)
		{
			if (value is bool flag)
			{
				return !flag;
			}
			return false;
		}
	}
}
