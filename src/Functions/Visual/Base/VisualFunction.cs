using System;
using System.Collections.Generic;
using System.Diagnostics;
using GrapeCity.CalcEngine;

namespace ReviewSheet.Functions.Visual.Base
{
    /// <summary>
    /// Base of the VF.* functions: the cell value is a VisualizationData whose visualizer draws the
    /// picture into the cell.
    /// </summary>
    public abstract class VisualFunction : Function
    {
        protected const FunctionAttributes UserDefinedFunction = FunctionAttributes.Default;

        /// <summary>
        /// The registered function of each VisualFunction class, so that a VisualizationData finds
        /// the visualizer of the function that created it.
        /// </summary>
        static readonly Dictionary<Type, VisualFunction> Registered = new Dictionary<Type, VisualFunction>();

        /// <param name="cacheImage">true keeps the drawn picture in FunctionContext.EmfCache.</param>
        protected VisualFunction(ReviewSheetControl reviewSheetControl, string name, int minArgs, int maxArgs,
            FunctionAttributes attributes, FunctionVisualizer visualizer, bool cacheImage)
            : base(name, minArgs, maxArgs, attributes)
        {
            ReviewSheetControl = reviewSheetControl;
            Visualizer = visualizer;
            CacheImage = cacheImage;
            Registered[GetType()] = this;
        }

        public ReviewSheetControl ReviewSheetControl { get; }

        public FunctionVisualizer Visualizer { get; }

        public bool CacheImage { get; }

        /// <summary>
        /// Without a batch the cell stays empty; a failure is logged and the cell keeps no picture.
        /// </summary>
        protected override bool Evaluate(IArguments arguments, IValue result)
        {
            if (!ReviewSheetControl.HasBatch)
            {
                return true;
            }
            try
            {
                EvaluateCellValue(arguments, result);
            }
            catch (Exception ex)
            {
                Logbook.Exception(arguments.EvaluationContext, ex);
            }
            return true;
        }

        /// <summary>
        /// Evaluates the cell (one element of an array formula) into a VisualizationData.
        /// </summary>
        protected abstract void EvaluateCellValue(IArguments arguments, IValue result);

        protected abstract bool IsArrayParameter(int argIndex);

        protected abstract void SetParameters(VisualizationData visualData, IEvaluationContext ctx, int row, int col,
            string dataFileName, string compoundName, int overlay, bool hideAxis);

        /// <summary>
        /// The function whose evaluation is on the call stack: the nearest caller declared in a
        /// VisualFunction class.
        /// </summary>
        internal static VisualFunction FindEvaluating()
        {
            foreach (var frame in new StackTrace(1, false).GetFrames() ?? Array.Empty<StackFrame>())
            {
                var type = frame.GetMethod()?.DeclaringType;
                if (type != null && typeof(VisualFunction).IsAssignableFrom(type) && Registered.TryGetValue(type, out var function))
                {
                    return function;
                }
            }
            return null;
        }
    }
}
