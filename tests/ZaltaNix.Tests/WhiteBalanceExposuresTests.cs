/*
 * Checks WhiteBalanceExposuresControl, whose grid lists each exposure's EV, white balance name and
 * temperature from a WhiteBalanceInfos. Choosing a balance in cbxWhiteBalance fills or clears the
 * temperature box and enables it only for Manual. cbxAppliesTo picks which rows btnSetWB changes,
 * and the change reaches the same infos object. Typed temperatures are validated through
 * OnValidating, which may open a modal message box, and the grid scrolls with the wheel and with
 * its own scroll bar.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing.Settings;
using Xunit;

namespace ZaltaNix.Tests
{
    public class WhiteBalanceExposuresTests
    {
        /// <summary>
        /// Nine exposures in mixed order. The rows keep this order, so row 7 is the -4 exposure and
        /// row 8 the +4 one.
        /// </summary>
        private static readonly float[] Evs = { -2, -1, 0, 1, 2, -3, 3, -4, 4 };

        /// <summary>
        /// Validates the typed temperature as WinForms does when focus leaves, closing the message
        /// box it shows (which would otherwise wait for the user); gives back whether one showed.
        /// </summary>
        private static bool Validate(Control box, CancelEventArgs e)
        {
            bool shown = false;
            // Ticks every 50 ms on the UI thread even while a message box's modal loop runs, and
            // closes the first modal form it finds.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, a) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open.Modal)
                    {
                        shown = true;
                        open.Close();
                        return;
                    }
                }
            };
            timer.Start();
            ControlInput.Raise(box, "OnValidating", e);
            timer.Stop();
            return shown;
        }

        private static string[] Row(DataGridView grid, int i)
        {
            // Cells are EV, balance name and temperature, read as strings; As Shot rows have an
            // empty temperature.
            return new[] { (string)grid.Rows[i].Cells[0].Value, (string)grid.Rows[i].Cells[1].Value, (string)grid.Rows[i].Cells[2].Value };
        }

        [Fact]
        public void ApplySetsTheChosenBalanceOnTheChosenPhotos()
        {
            WhiteBalanceExposuresControl control = new WhiteBalanceExposuresControl();
            using (Form form = TestForms.Show(control))
            {
                // No infos exist until SetWhiteBalances is called; afterwards the property returns
                // that same instance.
                Assert.Null(control.WhiteBalances);
                WhiteBalanceInfos infos = new WhiteBalanceInfos(new PhotoImage[Evs.Length], Evs);
                control.SetWhiteBalances(infos);
                Application.DoEvents();
                DataGridView grid = TestForms.Find<DataGridView>(control, "dgvPerExposureWB");
                Assert.Equal(Evs.Length, grid.Rows.Count);
                Assert.Equal(new[] { "-2.00", "As Shot", "" }, Row(grid, 0));
                Assert.Same(infos, control.WhiteBalances);

                ComboBox balance = TestForms.Find<ComboBox>(control, "cbxWhiteBalance");
                ComboBox appliesTo = TestForms.Find<ComboBox>(control, "cbxAppliesTo");
                DisablableTextBox temperature = TestForms.Find<DisablableTextBox>(control, "txtTemperature");
                KButton apply = TestForms.Find<KButton>(control, "btnSetWB");

                // Tungsten fills the fixed temperature 2850 and locks the box.
                balance.SelectedIndex = Array.IndexOf(WhiteBalanceHelper.WhiteBalanceValues, EWhiteBalance.EWBTungsten);
                Assert.Equal("2850", temperature.Text);
                Assert.False(temperature.IsEnabled);
                // With index 1, the rows checked show the balance reaching the -2 exposure, and
                // later the -1 one, but not 0 or +1.
                appliesTo.SelectedIndex = 1;
                apply.PerformClick();
                Application.DoEvents();
                Assert.Equal(new[] { "-2.00", "Tungsten", "2850" }, Row(grid, 0));
                Assert.Equal(new[] { "0.00", "As Shot", "" }, Row(grid, 2));
                Assert.Equal(new[] { "+1.00", "As Shot", "" }, Row(grid, 3));

                // Manual unlocks the box with 6500 in it, and the typed 7200 is what apply writes.
                balance.SelectedIndex = Array.IndexOf(WhiteBalanceHelper.WhiteBalanceValues, EWhiteBalance.EWBManual);
                Assert.True(temperature.IsEnabled);
                Assert.Equal("6500", temperature.Text);
                temperature.Text = "7200";
                // Index 2 reaches the 0, +3 and +4 exposures while the -1 row keeps Tungsten. The
                // change lands in the infos object itself.
                appliesTo.SelectedIndex = 2;
                apply.PerformClick();
                Application.DoEvents();
                Assert.Equal(new[] { "-1.00", "Tungsten", "2850" }, Row(grid, 1));
                Assert.Equal(new[] { "0.00", "Manual", "7200" }, Row(grid, 2));
                Assert.Equal(new[] { "+4.00", "Manual", "7200" }, Row(grid, 8));
                Assert.Equal(EWhiteBalance.EWBManual, infos[6].WhiteBalance);

                // At Cursor empties the temperature, and index 0 reaches the -4 row too.
                balance.SelectedIndex = Array.IndexOf(WhiteBalanceHelper.WhiteBalanceValues, EWhiteBalance.EWBAtCursor);
                Assert.Equal("", temperature.Text);
                appliesTo.SelectedIndex = 0;
                apply.PerformClick();
                Assert.Equal(new[] { "-4.00", "At Cursor", "" }, Row(grid, 7));
            }
        }

        [Fact]
        public void TypedTemperatureIsClampedOrRefused()
        {
            WhiteBalanceExposuresControl control = new WhiteBalanceExposuresControl();
            using (Form form = TestForms.Show(control))
            {
                TestForms.Find<ComboBox>(control, "cbxWhiteBalance").SelectedIndex =
                    Array.IndexOf(WhiteBalanceHelper.WhiteBalanceValues, EWhiteBalance.EWBManual);
                DisablableTextBox temperature = TestForms.Find<DisablableTextBox>(control, "txtTemperature");

                CancelEventArgs e = new CancelEventArgs();
                // The default 6500 passes without a message box.
                Assert.False(Validate(temperature, e));
                Assert.False(e.Cancel);
                Assert.Equal("6500", temperature.Text);

                // Out-of-range numbers are clamped with a message and focus may still leave: 1500
                // rises to 2000 and 60000 falls to 50000.
                temperature.Text = "1500";
                Assert.True(Validate(temperature, e));
                Assert.False(e.Cancel);
                Assert.Equal("2000", temperature.Text);

                temperature.Text = "60000";
                Assert.True(Validate(temperature, e));
                Assert.False(e.Cancel);
                Assert.Equal("50000", temperature.Text);

                // Text that is not a number brings a message, keeps its text and cancels
                // validation.
                temperature.Text = "warm";
                Assert.True(Validate(temperature, e));
                Assert.True(e.Cancel);
                Assert.Equal("warm", temperature.Text);
            }
        }

        [Fact]
        public void WheelAndScrollBarScrollTheGrid()
        {
            WhiteBalanceExposuresControl control = new WhiteBalanceExposuresControl();
            using (Form form = TestForms.Show(control))
            {
                control.SetWhiteBalances(new WhiteBalanceInfos(new PhotoImage[Evs.Length], Evs));
                Application.DoEvents();
                DataGridView grid = TestForms.Find<DataGridView>(control, "dgvPerExposureWB");
                KScrollBar bar = TestForms.Find<KScrollBar>(control, "scrollVertical");
                Assert.True(bar.Visible);
                // The bar's Maximum equals the row count, 9.
                Assert.Equal(Evs.Length, bar.Maximum);

                // A wheel delta of -120, one notch down, scrolls one row and moves the bar with
                // it; +120 scrolls back.
                ControlInput.Raise(grid, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
                Assert.Equal(1, grid.FirstDisplayedScrollingRowIndex);
                Assert.Equal(1, bar.Value);
                ControlInput.Raise(grid, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 120));
                Assert.Equal(0, grid.FirstDisplayedScrollingRowIndex);

                // Moving the bar scrolls the grid to the same first row.
                bar.Value = 3;
                Application.DoEvents();
                Assert.Equal(3, grid.FirstDisplayedScrollingRowIndex);
            }
        }
    }
}
