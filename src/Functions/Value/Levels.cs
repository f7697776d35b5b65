/*
 * Implements MH.Levels, which spills the level IDs of one compound's calibration reference as a
 * single column. The compound is found from the data file and compound names in arguments 1 and 2.
 * Its levels start ordered by concentration, then calibration type text, then level name. Argument
 * 0 re-sorts them, and criteria groups of three arguments, starting at index 3, filter them. The
 * metadata overrides follow the same layout, with one more fixed position before the groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
	public class Levels : ValueFunction
	{
		public Levels(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, "MH.Levels", 3, 15, (FunctionAttributes)0x1000000000000003L)
		{
		}

		public override void TryEvaluate(IArguments arguments, IValue result)
		{
			IEvaluationContext evaluationContext = arguments.EvaluationContext;
			// A blank data file name has no fallback here and is passed straight to GetCompound.
			string dataFileName = Convert.ToString(arguments[1].GetValue(evaluationContext, false));
			string compoundName = Convert.ToString(arguments[2].GetValue(evaluationContext, false));
			// A missing compound or calibration reference leaves levels null, and the next line
			// turns that into an empty list.
			List<MyLevel> levels = ReviewSheetControl.MyBatch.GetCompound(dataFileName, compoundName)?.CalibrationReferenceCompound?.Levels.OrderBy((MyLevel c) => c.LevelConcentration).ThenBy((MyLevel c) => c.CalibrationTypeText).ThenBy((MyLevel c) => c.LevelName).ToList();
			List<Item> items = levels?.Cast<Item>().ToList() ?? new List<Item>();
			// Any exception while sorting, filtering or casting back produces a 0 by 0 array.
			try
			{
				SortByArgument(items, arguments, 0);
				FilterByArguments(items, arguments, 3);
				levels = items.Cast<MyLevel>().ToList();
				IValuesArray valuesArray = result.CreateValuesArray(items.Count, 1);
				for (int i = 0; i < levels.Count; i++)
				{
					// Only LevelID is spilled, one level per row, in the sorted and filtered
					// order.
					valuesArray[i, 0].SetValue(levels[i].LevelID, false);
				}
				result.SetValue(valuesArray);
			}
			catch
			{
				result.SetValue(result.CreateValuesArray(0, 0));
			}
		}

		public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
		{
			// Groups start at index 3 here. For index 7, (7-3)/3+1 = 2 and (7-3)%3 = 1, so the
			// name is 'Comparator 2'.
			int groupIndex = (index - 3) / 3 + 1;
			switch (index)
			{
			case 0:
				return "Sort field(s)";
			case 1:
				return "DataFileName";
			case 2:
				return "CompoundName";
			default:
				switch ((index - 3) % 3)
				{
				case 0:
					return $"Criteria field {groupIndex}";
				case 1:
					return $"Comparator {groupIndex}";
				case 2:
					return $"Value {groupIndex}";
				default:
					return string.Empty;
				}
			}
		}

		public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
		{
			switch (index)
			{
			case 0:
				return "Append ' DESC' for descending order\nValid field prefixes: Sample. Peak. Q1. Q1.Peak ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.";
			case 1:
				return "Can use MH.DataFileName";
			case 2:
				return "Can use MH.CompoundName";
			default:
				switch ((index - 3) % 3)
				{
				case 0:
					return base.FunctionDescriptionCompoundFieldPrefix;
				case 1:
					return base.FunctionDescriptionComparators;
				case 2:
					return "Criteria Value. Arrays are allowed.";
				default:
					return string.Empty;
				}
			}
		}

		public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
		{
			switch (index)
			{
			case 0:
				return ValueType.String;
			case 1:
				return ValueType.AnyValue;
			case 2:
				return ValueType.AnyValue;
			default:
				switch ((index - 3) % 3)
				{
				case 0:
					return ValueType.String;
				case 1:
					return ValueType.String;
				case 2:
					return ValueType.Range;
				default:
					return ValueType.IllegalFormula;
				}
			}
		}

		public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
		{
			switch (index)
			{
			case 0:
				return ValueFunction.GetCompoundRelatedFields(ReviewSheetControl);
			case 1:
				return new object[2] { "MH.FirstDataFileName", "MH.DataFileName" };
			case 2:
				return new object[1] { "MH.CompoundName" };
			default:
				switch ((index - 3) % 3)
				{
				case 0:
					return ValueFunction.GetCompoundRelatedFields(ReviewSheetControl);
				case 1:
					return ValueFunction.GetComparators();
				case 2:
					return new object[3] { "MH.FirstDataFileName", "MH.DataFileName", "MH.CompoundName" };
				default:
					return Array.Empty<object>();
				}
			}
		}

		public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
		{
			// For index 10, (10-3)/3*3 = 6, so the group spans 9 to 11. Indices 0 to 2 are
			// overridden below to stand alone and report false.
			lowerIndex = (index - 3) / 3 * 3 + 3;
			upperIndex = (index - 3) / 3 * 3 + 5;
			if (index >= 0 && index < 3)
			{
				lowerIndex = index;
				upperIndex = index;
				return false;
			}
			switch ((index - 3) % 3)
			{
			case 0:
				return true;
			case 1:
				return true;
			case 2:
				return true;
			default:
				return false;
			}
		}
	}
}
