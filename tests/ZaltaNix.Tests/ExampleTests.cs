/*
 * Runs the example program's own message loop and drives its window from a WinForms timer, whose
 * ticks run on that loop's thread. The printed lines are captured by redirecting Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZaltaNix.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExamplePrintsTheStateOnEachClickAndEndsOnItsCloseButton()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Timer timer = new Timer { Interval = 100 };
            // Ticks until a KForm titled Example is open, then stops itself and works the window
            // only once: print, change the check box and combo box, print again, then close.
            timer.Tick += delegate
            {
                KForm form = Application.OpenForms.OfType<KForm>().FirstOrDefault(f => f.Text == "Example");
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                Control.ControlCollection controls = ControlInput.Private<Panel>(form, "mainPanel").Controls;
                KButton print = controls.OfType<KButton>().Single();
                KCheckBox check = controls.OfType<KCheckBox>().Single();
                KComboBox combo = controls.OfType<KComboBox>().Single();
                print.PerformClick();
                check.Checked = true;
                combo.SelectedIndex = 2;
                print.PerformClick();
                TitleBar title = ControlInput.Private<TitleBar>(form, "titlePanel");
                ControlInput.Private<KButton>(title, "btnClose").PerformClick();
            };
            // Should the close button not end the program, this ends it, and the test fails.
            bool timedOut = false;
            Timer guard = new Timer { Interval = 20000 };
            guard.Tick += delegate
            {
                timedOut = true;
                Application.Exit();
            };
            // Console.Out is swapped before Main starts, because Main only returns once its
            // message loop ends. The finally block restores it even when Main throws.
            Console.SetOut(output);
            try
            {
                timer.Start();
                guard.Start();
                Example.Program.Main();
            }
            finally
            {
                Console.SetOut(console);
                timer.Dispose();
                guard.Dispose();
            }
            Assert.False(timedOut);
            // Splitting on '\n' leaves a '\r' on each line when the writer uses CRLF, hence the
            // TrimEnd. Index 2 of the combo box is expected to print as Three.
            string[] lines = output.ToString().Split('\n').Where(l => l.StartsWith("Checked")).ToArray();
            Assert.Equal(new[] { "Checked: False, selected: One", "Checked: True, selected: Three" }, lines.Select(l => l.TrimEnd('\r')));
        }
    }
}
