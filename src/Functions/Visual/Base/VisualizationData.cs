/*
 * Holds the parameter slots of one VF.* cell and draws that cell's picture. A VisualFunction's
 * evaluation constructs it, and the constructor finds that function by walking the call stack.
 * Draw asks the function's visualizer for the parameters and builds a cache key from them. On a
 * cache miss it renders a PNG through the visualizer, stores it only when the function caches
 * images, then decodes it into the cell rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.Functions.Visual.Base
{
    /// <summary>
    /// The cell value of a VF.* function: its parameters, drawn by the function's visualizer into
    /// the cell. The picture is kept as PNG in FunctionContext.EmfCache by cell and size.
    /// </summary>
    public class VisualizationData : IVisualValue
    {
        /// <summary>
        /// Keeps the constructor as a frame of its own, since FindEvaluating reads the call stack
        /// to locate the VisualFunction method that is creating this value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VisualizationData(ReviewSheetControl reviewSheetControl, int count)
        {
            ReviewSheetControl = reviewSheetControl;
            // Every slot starts as an empty CalcValue; count must cover every slot the function's
            // SetParameters writes, for example 5 for VF.Calibration.
            Parameters = Enumerable.Range(0, count).Select(_ => (IValue)new CalcValue()).ToList();
            // Found only when constructed inside a registered VisualFunction's evaluation;
            // otherwise Function stays null and Draw returns without drawing.
            Function = VisualFunction.FindEvaluating();
        }

        public ReviewSheetControl ReviewSheetControl { get; }

        public List<IValue> Parameters { get; }

        /// <summary>
        /// The function that made this value; null when none could be found, and then nothing is
        /// drawn.
        /// </summary>
        public VisualFunction Function { get; }

        public void Draw(Graphics graphics, Rectangle cellRect, string sheetName, int row, int column)
        {
            var visualizer = Function?.Visualizer;
            // A Bitmap needs a positive width and height, so a collapsed cell is skipped before
            // rendering.
            if (visualizer == null || cellRect.Width <= 0 || cellRect.Height <= 0)
            {
                return;
            }
            try
            {
                var (_, _, dataFileName, compoundName, selector, hideAxis, spare) = visualizer.GetParameters(this);
                // Cell size is part of the key, so the same cell at 200x100 and at 300x100 pixels
                // keeps two pictures; changing any parameter also makes a new entry.
                var key = (sheetName, row, column, dataFileName, compoundName, $"{Function.Name}|{selector}|{hideAxis}|{spare}", cellRect.Size);
                if (!FunctionContext.EmfCache.TryGetValue(key, out var picture))
                {
                    picture = (Render(visualizer, cellRect, sheetName, row, column), cellRect.Size);
                    if (Function.CacheImage)
                    {
                        FunctionContext.EmfCache[key] = picture;
                    }
                }
                // Saving the PNG leaves the stream at its end, and a cached stream may have been
                // read before, so it is rewound before decoding.
                picture.Item1.Position = 0;
                using (var image = Image.FromStream(picture.Item1))
                {
                    graphics.DrawImage(image, cellRect);
                }
                // An uncached picture is used for this one draw only, so its stream is released
                // here.
                if (!Function.CacheImage)
                {
                    picture.Item1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The address is 1-based, so row 0, column 2 is logged as R1C3; the cell is left
                // without a picture.
                Logbook.Exception($"{Function.Name} {sheetName}!R{row + 1}C{column + 1}", ex);
            }
        }

        /// <summary>
        /// The visualizer draws at the origin of a bitmap the size of the cell on a white
        /// background, while also receiving the cell's rectangle on the sheet.
        /// </summary>
        MemoryStream Render(FunctionVisualizer visualizer, Rectangle cellRect, string sheetName, int row, int column)
        {
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(cellRect.Width, cellRect.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    visualizer.DrawTo(this, graphics, new Rectangle(0, 0, cellRect.Width, cellRect.Height), cellRect, sheetName, row, column);
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            return stream;
        }
    }
}
