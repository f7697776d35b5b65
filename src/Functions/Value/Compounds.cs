/*
 * Implements the MH.Compounds sheet function, which spills the compound names of one sample as a
 * single column. The sample comes from argument 1, or from the first data file when that argument
 * is blank or absent. Its compounds are first ordered by acquisition time and then by name.
 * Argument 0 re-sorts them, and criteria groups of three arguments, starting at index 2, filter
 * them. The metadata overrides describe the same layout to the formula editor: two fixed
 * positions, then repeating groups of field, comparator and value.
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
	public class Compounds : ValueFunction
	{
		public Compounds(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, "MH.Compounds", 0, 14, (FunctionAttributes)0x1000000000000003L)
		{
		}

		public override void TryEvaluate(IArguments arguments, IValue result)
		{
			IEvaluationContext evaluationContext = arguments.EvaluationContext;
			// With fewer than two arguments no file name is read, so the blank check below falls
			// back to the first data file.
			string dataFileName = ((arguments.Count < 2) ? null : Convert.ToString(arguments[1].GetText(evaluationContext, true)));
			if (string.IsNullOrWhiteSpace(dataFileName))
			{
				dataFileName = FunctionContext.FirstDataFileName;
			}
			MySample mySample = ReviewSheetControl.MyBatch.GetSample(dataFileName);
			// A missing sample leaves compounds null, and the next line turns that into an empty
			// list, so the function spills an empty column instead of failing.
			List<MyCompound> compounds = mySample?.Compounds.OrderBy((MyCompound c) => c.Sample.AcqDateTime).ThenBy((MyCompound c) => c.CompoundName).ToList();
			List<Item> items = compounds?.Cast<Item>().ToList() ?? new List<Item>();
			// Any exception from sorting, filtering or casting back produces a 0 by 0 array
			// instead of an error value.
			try
			{
				SortByArgument(items, arguments, 0);
				FilterByArguments(items, arguments, 2);
				// Casting back assumes the sort and filter steps leave only MyCompound items in
				// the list; otherwise the catch below returns an empty array.
				compounds = items.Cast<MyCompound>().ToList();
				IValuesArray valuesArray = result.CreateValuesArray(items.Count, 1);
				for (int i = 0; i < compounds.Count; i++)
				{
					valuesArray[i, 0].SetValue(compounds[i].CompoundName, false);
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
			// Criteria groups are numbered from 1: indices 2 to 4 form group 1 and 5 to 7 form
			// group 2. For index 8, (8-2)/3+1 = 3 and (8-2)%3 = 0, so it is named 'Criteria field
			// 3'.
			int groupIndex = (index - 2) / 3 + 1;
			switch (index)
			{
			case 0:
				return "Sort field(s)";
			case 1:
				return "DataFileName";
			default:
				switch ((index - 2) % 3)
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
			default:
				switch ((index - 2) % 3)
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
			default:
				switch ((index - 2) % 3)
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
			default:
				switch ((index - 2) % 3)
				{
				case 0:
					return ValueFunction.GetCompoundRelatedFields(ReviewSheetControl);
				case 1:
					return ValueFunction.GetComparators();
				case 2:
					return new object[2] { "MH.DataFileName", "MH.CompoundName" };
				default:
					return Array.Empty<object>();
				}
			}
		}

		public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
		{
			// These are the bounds of the criteria group that holds index. For index 6, (6-2)/3*3
			// = 3, so the group spans 5 to 7. Indices 0 and 1 are then overridden to stand alone.
			lowerIndex = (index - 2) / 3 * 3 + 2;
			upperIndex = (index - 2) / 3 * 3 + 4;
			// The two fixed arguments belong to no group, so they report false with both bounds
			// equal to the index itself.
			if (index >= 0 && index < 2)
			{
				lowerIndex = index;
				upperIndex = index;
				return false;
			}
			switch ((index - 2) % 3)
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
