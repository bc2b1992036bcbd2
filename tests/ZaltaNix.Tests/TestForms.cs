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
    }
}
