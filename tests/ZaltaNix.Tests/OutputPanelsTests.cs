/*
 * Tests the output-side panels: SaveSettingsControl's registry-backed check box, ProgressControl's
 * text, bar and resizing, and CheckExposuresControl's buttons, collapsible sections and wheel
 * filter. Tests that depend on registry values set them through TestForms.SetRegistry and put the
 * previous value back in a finally block, so the user's settings survive a failing test.
 * CheckExposuresControl adds itself as an application message filter, so each test that creates
 * one removes it again.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;

namespace ZaltaNix.Tests
{
    public class OutputPanelsTests
    {
        [Fact]
        public void SaveSettingsShowsAndWritesTheSetting()
        {
            // Writing 0 first fixes the check box's starting state, whatever the machine had
            // stored.
            object old = TestForms.SetRegistry("SaveSettingsWithImage", 0);
            try
            {
                SaveSettingsControl control = new SaveSettingsControl();
                using (Form form = TestForms.Show(control))
                {
                    CheckBox box = TestForms.Find<CheckBox>(control, "chkSaveSettings");
                    Assert.False(box.Checked);
                    Assert.Equal("Save the settings with the image", box.Text);
                    box.Checked = true;
                    Application.DoEvents();
                    // Toggling the box writes the setting at once. The getter reads the registry
                    // on every call, so no cached value can hide a missed write.
                    Assert.True(RegistryAccess.SaveSettingsWithImage);
                    box.Checked = false;
                    Assert.False(RegistryAccess.SaveSettingsWithImage);
                }
            }
            finally
            {
                TestForms.SetRegistry("SaveSettingsWithImage", old);
            }
        }

        [Fact]
        public void ProgressFromAWorkerUpdatesTextBarAndWrappedHeight()
        {
            ProgressControl control = new ProgressControl();
            using (Form form = TestForms.Show(control))
            {
                Label label = TestForms.Find<Label>(control, "lblDetails");
                ProgressBar bar = TestForms.Find<ProgressBar>(control, "jauge");
                int height = control.Height;
                int labelHeight = label.Height;
                string text = "Aligning the exposures and merging them into one image, please wait while this is done";

                // SetProgress is called off the UI thread, as a worker would call it.
                Thread worker = new Thread(() => control.Notifier.SetProgress(text, 30, 40));
                worker.Start();
                // Pumping messages until the worker ends lets any update the notifier passes to
                // the UI thread run while the worker is still alive.
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                }

                Assert.Equal(text, label.Text);
                Assert.Equal(40, bar.Maximum);
                Assert.Equal(30, bar.Value);
                // The label wraps into as many lines as its one-line width needs at the control's
                // width; for example, 900 pixels in a 300-pixel control gives 3 lines. The control
                // grows by exactly the label's added height.
                int lines = (int)Math.Ceiling(label.PreferredWidth / (float)control.Width);
                Assert.True(lines > 1);
                Assert.Equal(lines * label.PreferredHeight, label.Height);
                Assert.Equal(height + label.Height - labelHeight, control.Height);
                Assert.True(bar.Top >= label.Bottom);
            }
        }

        [Fact]
        public void ProgressStopAndStopButtonRaiseTheirEvents()
        {
            ProgressControl control = new ProgressControl();
            using (Form form = TestForms.Show(control))
            {
                int done = 0, clicked = 0;
                control.ProgressDone += () => done++;
                control.StopButtonClicked += (s, e) => clicked++;
                // Starting raises nothing; only StopProgress raises ProgressDone.
                control.Notifier.StartProgress();
                Assert.Equal(0, done);
                control.Notifier.StopProgress();
                Assert.Equal(1, done);
                KButton stop = TestForms.Find<KButton>(control, "btnStop");
                Assert.Equal("Stop", stop.Text);
                stop.PerformClick();
                Application.DoEvents();
                Assert.Equal(1, clicked);
            }
        }

        [Fact]
        public void ProgressAllowCancelAndShowBarResizeIt()
        {
            ProgressControl control = new ProgressControl();
            using (Form form = TestForms.Show(control))
            {
                KButton stop = TestForms.Find<KButton>(control, "btnStop");
                ProgressBar bar = TestForms.Find<ProgressBar>(control, "jauge");
                int height = control.Height, formHeight = form.Height;

                control.AllowCancel = false;
                // The repeated false must not shrink the control a second time.
                control.AllowCancel = false;
                Application.DoEvents();
                Assert.False(control.AllowCancel);
                Assert.Equal(height - stop.Height, control.Height);
                // The form's height follows the control, so the host window also shrinks by the
                // button's height.
                Assert.Equal(formHeight - stop.Height, form.Height);
                control.AllowCancel = true;
                Assert.True(control.AllowCancel);
                Assert.Equal(height, control.Height);

                int stopTop = stop.Top;
                control.ShowBar = false;
                Application.DoEvents();
                Assert.False(control.ShowBar);
                Assert.Equal(height - bar.Height, control.Height);
                // Hiding the bar takes its height off the control and moves the stop button up by
                // the same amount; showing the bar restores both.
                Assert.Equal(stopTop - bar.Height, stop.Top);
                control.ShowBar = true;
                Assert.Equal(height, control.Height);
                Assert.Equal(stopTop, stop.Top);
            }
        }

        [Fact]
        public void CheckExposuresButtonsRealEstateAndReport()
        {
            object old = TestForms.SetRegistry("IsRealEstateMode", 1);
            try
            {
                CheckExposuresControl control = new CheckExposuresControl();
                using (Form form = TestForms.Show(control))
                {
                    // IsRealEstate follows the registry value at construction time, as the check
                    // near the end confirms with a new control after writing 0.
                    Assert.True(control.IsRealEstate);
                    // Built collapsed: the report is hidden, shorter than the designer size by
                    // the gap between report bottom and hide button (80 before scaling).
                    Control web = TestForms.Find<Control>(control, "webCheckPhotoResults");
                    KButton hide = TestForms.Find<KButton>(control, "btnHideReport");
                    int gap = web.Bottom - hide.Top;
                    int panel = TestForms.Find<Panel>(control, "pnlCheckExposures").Height;
                    Assert.True(gap > 0);
                    Assert.Equal(control.FullSize.Height - gap, control.Height);
                    int collapsed = control.Height;

                    int checks = 0, hides = 0;
                    control.CheckExposureClick += (s, e) => checks++;
                    control.HideReportClick += (s, e) => hides++;
                    TestForms.Find<KButton>(control, "btnCheckExposures").PerformClick();
                    Assert.Equal(1, checks);

                    // Showing the report returns the height it added, which is the gap. Showing it
                    // again adds nothing and returns 0, and the options panel grows by the same
                    // gap.
                    Assert.Equal(gap, control.ToggleExposuresInfo(true));
                    Assert.Equal(0, control.ToggleExposuresInfo(true));
                    Assert.Equal(control.FullSize.Height, control.Height);
                    Assert.Equal(panel + gap, TestForms.Find<Panel>(control, "pnlCheckExposures").Height);
                    control.ExposureInfoHtmlText = "<html><body>3 exposures, 2 EV apart</body></html>";
                    Application.DoEvents();
                    hide.PerformClick();
                    Assert.Equal(1, hides);
                    Assert.Equal(-gap, control.ToggleExposuresInfo(false));

                    Control check = TestForms.Find<Control>(control, "chkDefaultToRE");
                    int top = check.Top;
                    // Unlike the report toggle, hiding the options reports -panel every time, but
                    // the height and the check box below drop by that amount only once.
                    Assert.Equal(-panel, control.ToggleExposureOptions(false));
                    Assert.Equal(-panel, control.ToggleExposureOptions(false));
                    Assert.Equal(collapsed - panel, control.Height);
                    Assert.Equal(top - panel, check.Top);
                    // Showing the options again returns the panel height and restores both the
                    // control's height and the check box's position.
                    Assert.Equal(panel, control.ToggleExposureOptions(true));
                    Assert.Equal(collapsed, control.Height);
                    Assert.Equal(top, check.Top);
                }
                // Loading registered it for the whole application; later tests must not see it.
                Application.RemoveMessageFilter(control);
                TestForms.SetRegistry("IsRealEstateMode", 0);
                Assert.False(new CheckExposuresControl().IsRealEstate);
            }
            finally
            {
                TestForms.SetRegistry("IsRealEstateMode", old);
            }
        }

        [Fact]
        public void CheckExposuresSwallowsOnlyCtrlWheel()
        {
            CheckExposuresControl control = new CheckExposuresControl();
            using (Form form = TestForms.Show(control))
            {
                // 522 is 0x020a, the message number that PostWheel in ImageViewerTests uses.
                // ctrlWheel and wheel differ only by the 8 in wParam's low word, and other carries
                // the same 8 with a different message, so only the combination is swallowed.
                Message ctrlWheel = Message.Create(control.Handle, 522, (IntPtr)((120 << 16) | 8), IntPtr.Zero);
                Message wheel = Message.Create(control.Handle, 522, (IntPtr)(120 << 16), IntPtr.Zero);
                Message other = Message.Create(control.Handle, 0x200, (IntPtr)8, IntPtr.Zero);
                Assert.True(control.PreFilterMessage(ref ctrlWheel));
                Assert.False(control.PreFilterMessage(ref wheel));
                Assert.False(control.PreFilterMessage(ref other));
            }
            Application.RemoveMessageFilter(control);
        }
    }
}
