/*
 * Implements MH.RepeatCells, which tiles each element of a source array into a block of rowRepeat
 * by columnRepeat cells. The result is the source size multiplied by those counts, and each output
 * cell maps back to its source cell by integer division of its indices.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
	public class RepeatCells : ValueFunction
	{
		public RepeatCells(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, "MH.RepeatCells", 3, 3, (FunctionAttributes)0x0800000000000003L)
		{
		}

		public override void TryEvaluate(IArguments arguments, IValue result)
		{
			IEvaluationContext evaluationContext = arguments.EvaluationContext;
			ObjectTable source = arguments[0].GetValueArray(evaluationContext);
			// Convert.ToInt32 rounds the numbers to the nearest integer, with halves going to the
			// even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
			int rowRepeat = Convert.ToInt32(arguments[1].GetNumber(evaluationContext, true));
			int columnRepeat = Convert.ToInt32(arguments[2].GetNumber(evaluationContext, true));
			// A 2 by 3 source with rowRepeat 2 and columnRepeat 1 gives a 4 by 3 result.
			int rowCount = source.RowCount * rowRepeat;
			int columnCount = source.ColCount * columnRepeat;
			IValuesArray valuesArray = result.CreateValuesArray(rowCount, columnCount);
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < columnCount; j++)
				{
					// Integer division picks the source cell. With rowRepeat 2, output rows 0 and
					// 1 read source row 0, and rows 2 and 3 read source row 1.
					valuesArray[i, j].SetValue(source.Objects[i / rowRepeat, j / columnRepeat], false);
				}
			}
			result.SetValue(valuesArray);
		}

		public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
		{
			return index switch
			{
				0 => "Array", 
				1 => "Row repeat", 
				2 => "Column repeat", 
				_ => string.Empty, 
			};
		}

		public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => "Source array", 
				1 => "Number of times that each row must be repeated", 
				2 => "Number of times that each column must be repeated", 
				_ => string.Empty, 
			};
		}

		public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => Array.Empty<object>(), 
				1 => new object[1] { 1 }, 
				2 => new object[1] { 1 }, 
				3 => Array.Empty<object>(), 
				_ => Array.Empty<object>(), 
			};
		}

		public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
		{
			if (index == 0)
			{
				return ValueType.Range;
			}
			if (index == 1 || index == 2)
			{
				return ValueType.AnyValue;
			}
			return ValueType.IllegalFormula;
		}
	}
}
