// Stands in for the host program's plot library: axis ranges and the plain drawing the plot stand-ins share.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace Agilent.MassSpectrometry.GUI.Plot
{
    /// <summary>
    /// An axis range; a null range passed to a Draw...To method means "scale to the data".
    /// </summary>
    public class PlotRange
    {
        public PlotRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
    }

    /// <summary>
    /// Frame, title, axes and marks in a rectangle, sized to the rectangle.
    /// </summary>
    internal class PlotPainter : IDisposable
    {
        static readonly StringFormat TitleFormat = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter };
        static readonly StringFormat RightAligned = new StringFormat { Alignment = StringAlignment.Far };
        readonly Graphics _graphics;
        readonly Font _font;
        Rectangle _area;
        PlotRange _x;
        PlotRange _y;

        /// <summary>
        /// Draws the white frame and the title lines; the plot area is what remains below them.
        /// </summary>
        public PlotPainter(Graphics graphics, Rectangle rect, bool hideAxis, params string[] titleLines)
        {
            _graphics = graphics;
            HideAxis = hideAxis;
            _font = new Font(FontFamily.GenericSansSerif, Math.Max(5f, Math.Min(9f, rect.Height / 14f)));
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillRectangle(Brushes.White, rect);
            graphics.DrawRectangle(Pens.Gray, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            float top = rect.Y + 2;
            foreach (string line in titleLines)
            {
                graphics.DrawString(line, _font, Brushes.Black, new RectangleF(rect.X + 3, top, rect.Width - 6, _font.Height), TitleFormat);
                top += _font.Height;
            }
            int left = hideAxis ? 6 : 6 + (int) graphics.MeasureString("00000", _font).Width;
            int bottom = hideAxis ? 6 : 6 + _font.Height;
            _area = Rectangle.FromLTRB(rect.X + left, (int) top + 4, rect.Right - 8, rect.Bottom - bottom);
        }

        public bool HideAxis { get; }
        public Font Font => _font;

        public bool HasArea => _area.Width > 4 && _area.Height > 4;

        /// <summary>
        /// Sets the data ranges and draws the axes with their end values (unless the axis is hidden).
        /// </summary>
        public void Axes(PlotRange x, PlotRange y)
        {
            _x = x.Max > x.Min ? x : new PlotRange(x.Min - 1, x.Min + 1);
            _y = y.Max > y.Min ? y : new PlotRange(y.Min, y.Min + 1);
            if (HideAxis || !HasArea)
            {
                return;
            }
            _graphics.DrawLine(Pens.Black, _area.Left, _area.Bottom, _area.Right, _area.Bottom);
            _graphics.DrawLine(Pens.Black, _area.Left, _area.Top, _area.Left, _area.Bottom);
            _graphics.DrawString(Number(_x.Min), _font, Brushes.Black, _area.Left, _area.Bottom + 1);
            _graphics.DrawString(Number(_x.Max), _font, Brushes.Black, _area.Right, _area.Bottom + 1, RightAligned);
            _graphics.DrawString(Number(_y.Max), _font, Brushes.Black, _area.Left - 1, _area.Top, RightAligned);
            _graphics.DrawString(Number(_y.Min), _font, Brushes.Black, _area.Left - 1, _area.Bottom - _font.Height, RightAligned);
        }

        public PointF Map(double x, double y)
        {
            return new PointF(
                (float) (_area.Left + (x - _x.Min) / (_x.Max - _x.Min) * _area.Width),
                (float) (_area.Bottom - (y - _y.Min) / (_y.Max - _y.Min) * _area.Height));
        }

        /// <summary>
        /// A peak as a triangle standing on the base line at its retention time.
        /// </summary>
        public void Peak(double retentionTime, double height, double halfWidth, Color color)
        {
            if (!HasArea)
            {
                return;
            }
            using (var pen = new Pen(color, 1.5f))
            {
                _graphics.DrawPolygon(pen, new[] { Map(retentionTime - halfWidth, _y.Min), Map(retentionTime, height), Map(retentionTime + halfWidth, _y.Min) });
            }
        }

        public void VerticalLine(double x, Color color)
        {
            using (var pen = new Pen(color) { DashStyle = DashStyle.Dash })
            {
                _graphics.DrawLine(pen, Map(x, _y.Min), Map(x, _y.Max));
            }
        }

        public void Line(double x1, double y1, double x2, double y2, Color color)
        {
            using (var pen = new Pen(color, 1.5f))
            {
                _graphics.DrawLine(pen, Map(x1, y1), Map(x2, y2));
            }
        }

        public void Dot(double x, double y, Color color, bool filled)
        {
            PointF p = Map(x, y);
            using (var brush = new SolidBrush(color))
            using (var pen = new Pen(color))
            {
                if (filled)
                {
                    _graphics.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
                }
                else
                {
                    _graphics.DrawEllipse(pen, p.X - 3, p.Y - 3, 6, 6);
                }
            }
        }

        public void Text(string text, double x, double y, Color color)
        {
            using (var brush = new SolidBrush(color))
            {
                _graphics.DrawString(text, _font, brush, Map(x, y));
            }
        }

        /// <summary>
        /// A line of text inside the plot area, counted from its top.
        /// </summary>
        public void Note(string text, int line, Color color)
        {
            using (var brush = new SolidBrush(color))
            {
                _graphics.DrawString(text, _font, brush, _area.Left + 3, _area.Top + line * _font.Height);
            }
        }

        public void Dispose()
        {
            _font.Dispose();
        }

        public static string Number(double value)
        {
            double size = Math.Abs(value);
            if (size >= 1e6)
            {
                return (value / 1e6).ToString("0.##", CultureInfo.InvariantCulture) + "M";
            }
            if (size >= 1e4)
            {
                return (value / 1e3).ToString("0.#", CultureInfo.InvariantCulture) + "k";
            }
            return value.ToString(size >= 1000 ? "0" : size >= 10 ? "0.#" : "0.###", CultureInfo.InvariantCulture);
        }
    }
}
