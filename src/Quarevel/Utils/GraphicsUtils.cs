using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quarevel.Utils
{
    /// <summary>
    /// Screen resolution helpers: the ratios of the screen's DPI to the 96 DPI the controls are laid out for.
    /// </summary>
    public static class GraphicsUtils
    {
        private static SizeF dpi = SizeF.Empty;

        private static SizeF Dpi
        {
            get
            {
                if (dpi.IsEmpty)
                {
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        dpi = new SizeF(g.DpiX, g.DpiY);
                    }
                }
                return dpi;
            }
        }

        public static float DpiRatioX
        {
            get { return Dpi.Width / 96f; }
        }

        public static float DpiRatioY
        {
            get { return Dpi.Height / 96f; }
        }

        /// <summary>
        /// Scales the position and size of the control's children by the DPI ratios, horizontally and/or vertically.
        /// </summary>
        public static void ScaleInnerControls(Control control, bool horizontal, bool vertical)
        {
            foreach (Control child in control.Controls)
            {
                if (horizontal)
                {
                    child.Left = (int)(child.Left * DpiRatioX);
                    child.Width = (int)(child.Width * DpiRatioX);
                }
                if (vertical)
                {
                    child.Top = (int)(child.Top * DpiRatioY);
                    child.Height = (int)(child.Height * DpiRatioY);
                }
            }
        }
    }
}
