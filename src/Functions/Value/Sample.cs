/*
 * Implements MH.Sample, which returns one field of the sample for each data file name in an array,
 * spilling a result of the same shape. The current data file is used when the second argument has
 * type IllegalFormula. Cells of samples that are found are recorded through
 * AddToMassHunterCoordinates, and fields that resolve without a type are reported to the Logbook.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
	public class Sample : ValueFunction
	{
		public Sample(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, "MH.Sample", 1, 2, (FunctionAttributes)0x0800000000000003L)
		{
		}

		public override void TryEvaluate(IArguments arguments, IValue result)
		{
			IEvaluationContext evaluationContext = arguments.EvaluationContext;
			string propertyName = arguments[0].GetText(evaluationContext, true) ?? "";
			ObjectTable dataFileNames = arguments[1].GetValueArray(evaluationContext);
			// When the second argument has type IllegalFormula, its first cell is overwritten with
			// the current data file name, which the loop then looks up.
			if (arguments[1].ValueType == ValueType.IllegalFormula)
			{
				dataFileNames.Objects[0, 0] = ReviewSheetControl.GetCurrentDataFileName();
			}
			(int rowCount, int colCount) = ObjectTable.GetMaxSize(dataFileNames);
			IValuesArray valuesArray = result.CreateValuesArray(dataFileNames.RowCount, dataFileNames.ColCount);
			for (int i = 0; i < rowCount; i++)
			{
				int sheetRow = evaluationContext.ContextRow + i;
				for (int j = 0; j < colCount; j++)
				{
					int sheetColumn = evaluationContext.ContextColumn + j;
					string dataFileName = dataFileNames.GetString(i, j);
					MySample sample = ReviewSheetControl.MyBatch.GetSample(dataFileName);
					MyDeconstructedRowValue relatedValue = sample.GetRelatedValue(evaluationContext, propertyName);
					// A field that resolved to an item but has no type is logged as unknown, and
					// its value is still written.
					if (relatedValue.Item != null && relatedValue.Type == null)
					{
						Logbook.UnknownField(evaluationContext, "Sample", relatedValue.ColumnName);
					}
					// Coordinates are recorded only for samples that were found, and they carry no
					// compound name.
					if (sample != null)
					{
						FunctionContext.AddToMassHunterCoordinates(arguments.EvaluationContext, sheetRow, sheetColumn, dataFileName, null);
					}
					// A null field value is written as an empty string, so the cell shows blank.
					valuesArray[i, j].SetValue(relatedValue.Value ?? string.Empty, false);
				}
			}
			result.SetValue(valuesArray);
		}

		public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
		{
			return index switch
			{
				0 => "Returned field", 
				1 => "DataFileName", 
				_ => string.Empty, 
			};
		}

		public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => base.FunctionDescriptionSampleFieldPrefix, 
				1 => "Arrays are supported", 
				_ => string.Empty, 
			};
		}

		public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => ValueFunction.GetSampleRelatedFields(ReviewSheetControl), 
				1 => new object[2] { "MH.FirstDataFileName", "MH.DataFileName" }, 
				_ => Array.Empty<object>(), 
			};
		}

		public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
		{
			switch (index)
			{
			case 0:
				return ValueType.String;
			case 1:
				return ValueType.Range;
			default:
				return ValueType.IllegalFormula;
			}
		}
	}
}
