using System;
using System.Drawing;
using System.Windows.Forms;
using ZaltaNix;

namespace Example
{
    /// <summary>
    /// A KForm with a button, a check box and a combo box; a click on the button prints the check
    /// state and the selected item.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            KForm form = new KForm();
            form.Text = "Example";
            form.Size = new Size(320, 200);

            KButton button = new KButton();
            button.Text = "Print";
            button.Location = new Point(10, 10);
            button.Size = new Size(90, 28);

            KCheckBox checkBox = new KCheckBox();
            checkBox.Text = "Checked";
            checkBox.Location = new Point(10, 50);

            KComboBox comboBox = new KComboBox();
            comboBox.Items.AddRange(new object[] { "One", "Two", "Three" });
            comboBox.SelectedIndex = 0;
            comboBox.Location = new Point(10, 90);

            button.Click += delegate
            {
                Console.WriteLine("Checked: {0}, selected: {1}", checkBox.Checked, comboBox.SelectedItem);
            };

            form.Controls.Add(button);
            form.Controls.Add(checkBox);
            form.Controls.Add(comboBox);
            Application.Run(form);
        }
    }
}
