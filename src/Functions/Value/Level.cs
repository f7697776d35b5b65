/*
 * Implements MH.Level, which resolves a calibration level for each cell of broadcast data-file and
 * compound arrays and returns one field of that level. The optional fourth argument has two
 * readings. It is either a level ID or calibration standard name, passed per cell to ResolveLevel,
 * or a TRUE/FALSE flag that asks ResolveLevel to use only enabled calibration rows.
 * TryGetBooleanFlag and its two parsing helpers decide which reading applies. The metadata
 * overrides describe the same four positions to the formula editor.
 */
using System;
using System.IO;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
	public class Level : ValueFunction
	{
		public Level(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, "MH.Level", 3, 4, (FunctionAttributes)0x0800000000000003L)
		{
		}

		public override void TryEvaluate(IArguments arguments, IValue result)
		{
			IEvaluationContext evaluationContext = arguments.EvaluationContext;
			string propertyName = arguments[0].GetText(evaluationContext, true) ?? "";
			ObjectTable dataFileNames = arguments[1].GetValueArray(evaluationContext);
			ObjectTable compoundNames = arguments[2].GetValueArray(evaluationContext);
			// The fourth argument is either a TRUE/FALSE flag or a LevelID or calibration standard
			// name. fourthArgIsFlag records which one was read.
			bool hasLevelIdOrCalArg = arguments.Count >= 4;
			bool calOnlyByFlag = false;
			// A flag is recognised from a logical value, the text TRUE or FALSE in any case with
			// surrounding spaces, or a one-cell range or array holding either. Anything else, such
			// as a level ID, is read as a lookup array.
			bool fourthArgIsFlag = hasLevelIdOrCalArg && TryGetBooleanFlag(arguments[3], evaluationContext, out calOnlyByFlag);
			ObjectTable levelIdsOrCalFiles = null;
			if (hasLevelIdOrCalArg && !fourthArgIsFlag)
			{
				levelIdsOrCalFiles = arguments[3].GetValueArray(evaluationContext);
			}
			(int rowCount, int colCount) = ((levelIdsOrCalFiles == null) ? ObjectTable.GetMaxSize(dataFileNames, compoundNames) : ObjectTable.GetMaxSize(dataFileNames, compoundNames, levelIdsOrCalFiles));
			IValuesArray valuesArray = result.CreateValuesArray(rowCount, colCount);
			for (int i = 0; i < rowCount; i++)
			{
				// The sheet position of the spilled cell is passed to AddToMassHunterCoordinates
				// below, together with the standard's file name.
				int sheetRow = evaluationContext.ContextRow + i;
				for (int j = 0; j < colCount; j++)
				{
					int sheetColumn = evaluationContext.ContextColumn + j;
					string dataFileName = dataFileNames.GetString(i, j);
					// A blank file name in any cell falls back to the current data file, not the
					// first one.
					if (string.IsNullOrWhiteSpace(dataFileName))
					{
						dataFileName = ReviewSheetControl.GetCurrentDataFileName();
					}
					string compoundName = compoundNames.GetString(i, j);
					// A flag of FALSE performs the same lookup as the three-argument form; only
					// TRUE sets the last ResolveLevel argument.
					MyLevel myLevel = ((hasLevelIdOrCalArg && !fourthArgIsFlag) ? ReviewSheetControl.MyBatch.ResolveLevel(dataFileName, compoundName, levelIdsOrCalFiles.GetString(i, j), false) : ReviewSheetControl.MyBatch.ResolveLevel(dataFileName, compoundName, null, fourthArgIsFlag && calOnlyByFlag));
					// An unresolved level yields an empty string, so missing combinations leave
					// blank cells instead of errors.
					if (myLevel == null)
					{
						valuesArray[i, j].SetValue(string.Empty, false);
						continue;
					}
					MyDeconstructedRowValue relatedValue = FollowRelations(myLevel.GetRelatedValue(evaluationContext, propertyName), evaluationContext);
					// Coordinates are recorded only when the level has a calibration standard
					// path, and they are keyed by its bare file name.
					if (!string.IsNullOrWhiteSpace(myLevel.CalibrationSTDPathName))
					{
						FunctionContext.AddToMassHunterCoordinates(arguments.EvaluationContext, sheetRow, sheetColumn, Path.GetFileName(myLevel.CalibrationSTDPathName), compoundName);
					}
					valuesArray[i, j].SetValue(relatedValue?.Value ?? string.Empty, false);
				}
			}
			result.SetValue(valuesArray);
		}

		/// <summary>
		/// Returns true only when arg can be read as a boolean, and flag then holds that value. For
		/// null, other value types and multi-cell ranges it returns false and leaves flag false.
		/// </summary>
		internal static bool TryGetBooleanFlag(IValue arg, IEvaluationContext ctx, out bool flag)
		{
			flag = false;
			if (arg == null)
			{
				return false;
			}
			if (arg.ValueType == ValueType.Logical)
			{
				flag = arg.GetLogical(ctx, true);
				return true;
			}
			if (arg.ValueType == ValueType.String)
			{
				return TryParseBoolText(arg.GetText(ctx, true), out flag);
			}
			if (arg.ValueType == ValueType.Range || arg.ValueType == ValueType.Array || arg.ValueType == ValueType.InMemoryArray)
			{
				ObjectTable valueArray = arg.GetValueArray(ctx);
				// Only a single cell is accepted: a 1 by 2 range gives RowCount*ColCount = 2 and
				// is rejected.
				if (valueArray == null || valueArray.RowCount * valueArray.ColCount != 1)
				{
					return false;
				}
				return TryParseBoolObject(valueArray.GetObject(0, 0), out flag);
			}
			return false;
		}

		private static bool TryParseBoolObject(object value, out bool flag)
		{
			flag = false;
			if (value is bool boolValue)
			{
				flag = boolValue;
				return true;
			}
			// A cell that does not hold a bool is judged by its string form, so a cell containing
			// the text ' true ' still counts as true.
			return TryParseBoolText(Convert.ToString(value), out flag);
		}

		private static bool TryParseBoolText(string text, out bool flag)
		{
			flag = false;
			if (string.IsNullOrWhiteSpace(text))
			{
				return false;
			}
			if (string.Equals(text.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase))
			{
				flag = true;
				return true;
			}
			if (string.Equals(text.Trim(), "FALSE", StringComparison.OrdinalIgnoreCase))
			{
				flag = false;
				return true;
			}
			return false;
		}

		public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
		{
			return index switch
			{
				0 => "Returned field", 
				1 => "DataFileName", 
				2 => "CompoundName", 
				3 => "LevelID, CalibrationSTD filename, or TRUE = only enabled calibration rows", 
				_ => string.Empty, 
			};
		}

		public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => ReturnFieldDescriptionLevel, 
				1 => "Arrays are supported. DataFileName of the sample (empty = current data file). In the 3-argument form, and when the 4th argument is TRUE/FALSE, the calibration point whose CalibrationSTDPathName matches this file name is used. A row of data files and a column of compounds spill as a matrix.", 
				2 => "Arrays are supported", 
				3 => "Optional. LevelID or CalibrationSTDPathName (classic 4-argument form, arrays supported); or TRUE/FALSE: same lookup as the 3-argument form, and when TRUE only enabled calibration rows are used.", 
				_ => string.Empty, 
			};
		}

		public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
		{
			return index switch
			{
				0 => ValueFunction.GetLevelRelatedFields(ReviewSheetControl), 
				1 => new object[2] { "MH.FirstDataFileName", "MH.DataFileName" }, 
				2 => new object[1] { "MH.CompoundName" }, 
				3 => new object[2] { "TRUE", "FALSE" }, 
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
			case 2:
				return ValueType.Range;
			case 3:
				return ValueType.Reference;
			default:
				return ValueType.IllegalFormula;
			}
		}
	}
}
