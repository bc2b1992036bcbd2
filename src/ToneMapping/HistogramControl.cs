using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// Draws the histogram of Values as bars, one a value up to ValuesLimit, scaled to the
    /// largest, inside a border of Border pixels in BorderColor.
    /// </summary>
    public class HistogramControl : Control
    {
        private int[] values;
        private int valuesLimit = 256;
        private int border;
        private Color borderColor = Color.Black;

        public HistogramControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public int[] Values
        {
            get { return values; }
            set { values = value; Invalidate(); }
        }

        public int ValuesLimit
        {
            get { return valuesLimit; }
            set { valuesLimit = value; Invalidate(); }
        }

        public int Border
        {
            get { return border; }
            set { border = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        /// <summary>
        /// The size of the image the histogram is of.
        /// </summary>
        public Size ImageSize { get; set; }

        /// <summary>
        /// The values of the image the histogram is of.
        /// </summary>
        public int[] ImageValues { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle inner = new Rectangle(border, border, Width - 2 * border, Height - 2 * border);
            if (border > 0)
                using (Pen pen = new Pen(borderColor, border))
                    e.Graphics.DrawRectangle(pen, border / 2f, border / 2f, Width - border, Height - border);

            int count = (values == null) ? 0 : Math.Min(values.Length, valuesLimit);
            int max = 0;
            for (int i = 0; i < count; i++)
                max = Math.Max(max, values[i]);
            if (max == 0 || inner.Width <= 0 || inner.Height <= 0)
                return;

            using (Brush brush = new SolidBrush(ForeColor))
                for (int i = 0; i < count; i++)
                {
                    // Bar i takes its share of the width, e.g. 256 bars over 128 pixels are half a pixel each.
                    float x = inner.Left + i * inner.Width / (float)count;
                    float h = inner.Height * (values[i] / (float)max);
                    e.Graphics.FillRectangle(brush, x, inner.Bottom - h, Math.Max(1f, inner.Width / (float)count), h);
                }
        }
    }
}
