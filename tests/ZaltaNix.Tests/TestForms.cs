using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix.Tests
{
    /// <summary>
    /// Places controls on a shown form, as the program does, and lets WinForms process its messages.
    /// </summary>
    internal static class TestForms
    {
        public static Form Show(params Control[] controls)
        {
            Form form = new Form();
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Paints the control into a bitmap through its own background and paint handlers.
        /// </summary>
        public static Bitmap Paint(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                PaintEventArgs args = new PaintEventArgs(g, new Rectangle(Point.Empty, control.Size));
                ControlInput.Raise(control, "OnPaintBackground", args);
                ControlInput.Raise(control, "OnPaint", args);
            }
            return bitmap;
        }
    }
}
