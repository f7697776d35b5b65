/*
 * Reads a visualization's parameters by position as an integer, text or logical value, returning
 * -1, null or false when the index lies past the end of the parameter list.
 */
using System;
using GrapeCity.CalcEngine;

namespace ReviewSheet.Functions.Visual.Base;

public static class VisualizationDataExtensions
{
    public static int GetInt(this VisualizationData visualizationData, int index)
    {
        if (index >= visualizationData.Parameters.Count)
        {
            return -1;
        }
        // Convert.ToInt32 rounds the number to the nearest integer, with ties going to the even
        // one, so 2.5 gives 2 and 3.5 gives 4.
        return Convert.ToInt32(((IReadonlyPrimitiveValue)visualizationData.Parameters[index]).GetNumber((IEvaluationContext)null, true));
    }

    public static string GetString(this VisualizationData visualizationData, int index)
    {
        if (index >= visualizationData.Parameters.Count)
        {
            return null;
        }
        return ((IReadonlyPrimitiveValue)visualizationData.Parameters[index]).GetText((IEvaluationContext)null, true);
    }

    public static bool GetBool(this VisualizationData visualizationData, int index)
    {
        if (index >= visualizationData.Parameters.Count)
        {
            return false;
        }
        return ((IReadonlyPrimitiveValue)visualizationData.Parameters[index]).GetLogical((IEvaluationContext)null, true);
    }
}
