/*
 * Unit tests for several small WinForms controls: cloning a preset menu entry, icon scaling and
 * drawing in KListBox, HelpLabel's hover text, ScaleAwarePanel's scale event and EVField's
 * rounding. Controls that need a live window are placed on a form from TestForms.Show and disposed
 * with it. Application.DoEvents lets pending layout and messages run before the assertions read
 * state.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Xunit;

namespace ZaltaNix.Tests
{
    public class BasicControlsTests
    {
        /// <summary>
        /// Exposes the protected OnDrawItem so a test can paint one item into a Graphics of its
        /// own.
        /// </summary>
        private class DrawableListBox : KListBox
        {
            public void Draw(DrawItemEventArgs e)
            {
                this.OnDrawItem(e);
            }
        }

        [Fact]
        public void PresetClone_KeepsHandlers_CopiesSettings_AndSubmenus()
        {
            int clicks = 0;
            PresetComboMenuItem original = new PresetComboMenuItem("Vivid", true, "vivid.xmp");
            original.Settings = new XmpSettings();
            original.Click += (s, e) => clicks++;
            original.DropDownItems.Add(new PresetComboMenuItem("Sub"));

            // Clicking the copy must reach the handler attached to the original, so Clone carries
            // over Click subscribers, while Settings must become a distinct object.
            PresetComboMenuItem copy = original.Clone();
            copy.PerformClick();

            Assert.Equal(1, clicks);
            Assert.NotNull(copy.Settings);
            Assert.NotSame(original.Settings, copy.Settings);
            Assert.Equal("vivid.xmp", copy.FileName);
            Assert.True(copy.IsBuiltin);
            // The submenu entry is a copy of its own, and its null Settings stays null.
            Assert.Equal(1, copy.DropDownItems.Count);
            PresetComboMenuItem sub = Assert.IsType<PresetComboMenuItem>(copy.DropDownItems[0]);
            Assert.NotSame(original.DropDownItems[0], sub);
            Assert.Equal("Sub", sub.Text);
            Assert.Null(sub.Settings);
        }

        [Fact]
        public void KListBox_ScalesIconsToItemHeight_AndDrawsThemBeforeText()
        {
            DrawableListBox list = new DrawableListBox();
            list.ItemHeight = 20;
            using (Form form = TestForms.Show(list))
            {
                // Read back after showing, because the assertions compare against the height the
                // shown list really uses.
                int h = list.ItemHeight;
                Bitmap red = new Bitmap(32, 16);
                using (Graphics g = Graphics.FromImage(red))
                {
                    g.Clear(Color.Red);
                }
                // The red icon is 32×16, a 2:1 shape, so scaling it to the item height should give
                // 2h×h; for example, 40×20 when h is 20.
                list.AddIconItem(red, "wide");
                list.AddFolderItem("folder");
                Application.DoEvents();

                Bitmap wide = ((KListBox.ListItem)list.Items[0]).Icon;
                Assert.Equal(new Size(2 * h, h), wide.Size);
                Assert.Equal(h, ((KListBox.ListItem)list.Items[1]).Icon.Height);
                Assert.Equal("folder", list.Items[1].ToString());

                Bitmap canvas = new Bitmap(200, h);
                using (Graphics g = Graphics.FromImage(canvas))
                {
                    // Paints item 0 across a 200-pixel row. The right part of the icon must be
                    // red, and the far end of the row, where only text or background goes, must
                    // not be.
                    list.Draw(new DrawItemEventArgs(g, list.Font, new Rectangle(0, 0, 200, h), 0,
                        DrawItemState.None, Color.Black, Color.White));
                }
                Assert.Equal(Color.Red.ToArgb(), canvas.GetPixel(2 * h - 3, h / 2).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), canvas.GetPixel(199, h / 2).ToArgb());
            }
        }

        [Fact]
        public void HelpLabel_ShowsHoveredControlsTip_ShrinkingFontToFit()
        {
            HelpLabel label = new HelpLabel();
            label.Size = new Size(120, 30);
            label.Font = new Font(FontFamily.GenericSansSerif, 12f);
            Panel panel = new Panel();
            Button helped = new Button();
            Button plain = new Button();
            panel.Controls.Add(helped);
            panel.Controls.Add(plain);
            ToolTip tip = new ToolTip();
            string text = "A long help text that cannot fit on one line of this small label";
            tip.SetToolTip(helped, text);
            using (Form form = TestForms.Show(label, panel))
            {
                // Hovering over a child of the panel shows that child's tooltip text; a child
                // without a tooltip leaves the label empty.
                label.SetHelpHandlers(panel, tip);
                ControlInput.Raise(plain, "OnMouseHover", EventArgs.Empty);
                Assert.Equal("", label.Text);

                ControlInput.Raise(helped, "OnMouseHover", EventArgs.Empty);
                Assert.Equal(text, label.Text);
                // The 12-point font is shrunk until the wrapped text, measured at the label's
                // 120-pixel width, fits within its 30-pixel height.
                Assert.True(label.Font.Size < 12f);
                using (Graphics g = label.CreateGraphics())
                {
                    Assert.True(g.MeasureString(text, label.Font, label.Width).Height <= label.Height);
                }
            }
        }

        [Fact]
        public void ScaleAwarePanel_RaisesBothFactors_OnlyWhenBothAxesChange()
        {
            ScaleAwarePanel panel = new ScaleAwarePanel();
            panel.Size = new Size(100, 50);
            ControlScaledEventArgs raised = null;
            int count = 0;
            panel.ControlScaled += (s, e) =>
            {
                raised = e;
                count++;
            };
            using (Form form = TestForms.Show(panel))
            {
                // A width-only change must not raise ControlScaled.
                panel.Width = 300;
                Assert.Equal(0, count);

                // Scaling by 0.5 across and 4 down turns the 300×50 panel into 150×200 and raises
                // the event once, carrying both factors.
                panel.Scale(new SizeF(0.5f, 4f));
                Application.DoEvents();
                Assert.Equal(1, count);
                Assert.Equal(0.5f, raised.ScaleX, 3);
                Assert.Equal(4f, raised.ScaleY, 3);
                Assert.Equal(new Size(150, 200), panel.Size);
            }
        }

        /// <summary>
        /// Each value goes to the nearest third or half: 1.45 is closer to 1.50 than to 1.33, and
        /// -0.7 is closer to -0.67 than to -0.50. Positive results get a plus sign and zero gets
        /// none.
        /// </summary>
        [Theory]
        [InlineData(1.45f, "+1.50")]
        [InlineData(-0.7f, "-0.67")]
        [InlineData(2.3f, "+2.33")]
        [InlineData(0.1f, "0.00")]
        [InlineData(0.9f, "+1.00")]
        [InlineData(-3f, "-3.00")]
        public void EVField_SnapsToThirdsOrHalves(float ev, string expected)
        {
            // Formatting uses the current culture, so the expected strings, which use a dot, only
            // hold under the invariant culture. The finally block restores the thread's own
            // culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(expected, new EVField(ev).ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
