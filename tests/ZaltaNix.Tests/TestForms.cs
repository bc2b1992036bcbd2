using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Quarevel.Misc;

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
        /// The control of that name among the parent's descendants.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Sets a value under the program's registry key (null deletes it) and gives back what was
        /// there, so that a test can put it back.
        /// </summary>
        public static object SetRegistry(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryAccess.SettingsKey))
            {
                object old = key.GetValue(name);
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
                return old;
            }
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
