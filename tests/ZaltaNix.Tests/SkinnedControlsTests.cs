/*
 * Tests for the skinned WinForms controls: KForm and its TitleBar, RoundedPanel, KButton,
 * KCheckBox, KRadioButton, KComboBox and PanelSwitcher. Each test builds controls and shows them
 * on a form. It drives them through ControlInput, which reads private fields, raises protected
 * handlers and simulates drags, and then checks the outcome in properties or in painted pixels. A
 * painted pixel is judged against the top-left pixel of the skin image that ControlImages returns
 * for a name. MarkStateSprites must run before DrawnState, because DrawnState decodes the red
 * value that MarkStateSprites writes into each state sprite.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;

namespace ZaltaNix.Tests
{
    public class SkinnedControlsTests
    {
        /// <summary>
        /// A match against the skin's top-left pixel shows that the named skin image was drawn at
        /// the sampled point.
        /// </summary>
        private static Color SkinColor(string name)
        {
            return ControlImages.GetImage(name).GetPixel(0, 0);
        }

        /// <summary>
        /// The state last asked of the window system; without a window manager here, the window's own state stays Normal.
        /// </summary>
        private static FormWindowState RequestedState(Form form)
        {
            return ControlInput.Private<FormWindowState>(form, "window_state");
        }

        /// <summary>
        /// A KForm at (100, 100) sized 300 x 200 holding the child, shown with the real pointer kept
        /// off it, so that only the test's mouse events reach it.
        /// </summary>
        private static KForm ShowKForm(Control child)
        {
            KForm form = new KForm();
            form.Text = "Caption";
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(100, 100, 300, 200);
            Cursor.Position = Point.Empty;
            form.Controls.Add(child);
            form.Show();
            // Lets the shown form handle its pending messages before the test reads its layout or
            // feeds it input.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void KFormMovesResizesAndHoldsControlsInItsMainPanel()
        {
            Button child = new Button();
            KForm form = ShowKForm(child);

            // The form draws its own frame and title bar, so the system border is switched off.
            Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
            Panel mainPanel = ControlInput.Private<Panel>(form, "mainPanel");
            // Children added to the form end up inside the private main panel rather than directly
            // on the form.
            Assert.Same(mainPanel, child.Parent);

            TitleBar title = ControlInput.Private<TitleBar>(form, "titlePanel");
            // Dragging the title from (50, 10) to (60, 15) moves the form by (10, 5), from (100,
            // 100) to (110, 105).
            ControlInput.Drag(title, 50, 10, 60, 15);
            Assert.Equal(new Point(110, 105), form.Location);

            // The right edge panel dragged 20 px to the right gives 300 + 20 = 320. The bottom
            // panel dragged 10 px down gives 200 + 10 = 210.
            ControlInput.Drag(ControlInput.Private<Panel>(form, "pnRight"), 1, 50, 21, 50);
            Assert.Equal(320, form.Width);
            ControlInput.Drag(ControlInput.Private<Panel>(form, "pnBottom"), 150, 1, 150, 11);
            Assert.Equal(210, form.Height);
            // The top strip of the title bar resizes instead of dragging.
            ControlInput.Drag(title, 150, 1, 150, -9);
            // Moving up 10 px from y = 1 raises the top from 105 to 95 and grows the height from
            // 210 to 220. The left edge stays at 110.
            Assert.Equal(new Point(110, 95), form.Location);
            Assert.Equal(220, form.Height);
            form.Close();
        }

        [Fact]
        public void KFormStaysActiveWithAFocusedChildKeepsTheEdgeItResizesAndClosesOnEscape()
        {
            TextBox box = new TextBox();
            KForm form = ShowKForm(box);
            form.Focus();
            // Focus goes to the text box after the form, so the check that follows covers a form
            // whose focus sits in a child control.
            box.Focus();
            Application.DoEvents();
            TitleBar title = ControlInput.Private<TitleBar>(form, "titlePanel");
            Assert.True(title.Enabled);

            // A move of more than the thin top strip in one step still resizes from the top.
            ControlInput.Drag(title, 150, 1, 150, 11);
            // The pointer goes from y = 1 to y = 11, a 10 px step that ends outside the top strip.
            // It still resizes, moving the top from 100 to 110 and shrinking the height from 200
            // to 190.
            Assert.Equal(new Point(100, 110), form.Location);
            Assert.Equal(190, form.Height);
            // The bottom panel stays put as the right corner widens the form.
            Panel bottom = ControlInput.Private<Panel>(form, "pnBottom");
            // The press at x = 298 on the bottom panel lies near the right end of the 300 px wide
            // form. The moves and release end at x = 309, so the width becomes 300 + (309 - 298) =
            // 311.
            ControlInput.Raise(bottom, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 298, 1, 0));
            ControlInput.Raise(bottom, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 308, 1, 0));
            ControlInput.Raise(bottom, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 309, 1, 0));
            ControlInput.Raise(bottom, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 309, 1, 0));
            Assert.Equal(311, form.Width);

            bool closed = false;
            form.FormClosed += delegate { closed = true; };
            // ProcessDialogKey is protected on Form, so it is called through reflection to feed
            // Escape into the form's key handling.
            typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { Keys.Escape });
            // Lets the close finish so that FormClosed has fired before the assertion.
            Application.DoEvents();
            Assert.True(closed);
        }

        [Fact]
        public void TitleBarShowsCaptionAndItsButtonsCommandTheForm()
        {
            KForm form = new KForm();
            form.Text = "Caption";
            form.Show();
            Application.DoEvents();
            TitleBar title = ControlInput.Private<TitleBar>(form, "titlePanel");
            Assert.Equal("Caption", ControlInput.Private<Label>(title, "lblText").Text);
            // The centre of the title bar is sampled, where the title skin fills the bar.
            Assert.Equal(SkinColor("Windowframe_Titlebar"), TestForms.Paint(title).GetPixel(title.Width / 2, title.Height / 2));

            ControlInput.Private<KButton>(title, "btnMax").PerformClick();
            // The title buttons change the state asked of the window system, which RequestedState
            // reads, and not WindowState.
            Assert.Equal(FormWindowState.Maximized, RequestedState(form));
            ControlInput.Private<KButton>(title, "btnMin").PerformClick();
            Assert.Equal(FormWindowState.Minimized, RequestedState(form));
            // Resets the state to Normal before the close button is tested.
            form.WindowState = FormWindowState.Normal;

            bool closed = false;
            form.FormClosed += delegate { closed = true; };
            ControlInput.Private<KButton>(title, "btnClose").PerformClick();
            Application.DoEvents();
            Assert.True(closed);
        }

        [Fact]
        public void RoundedPanelPaintsTheSkinOfItsTypeAndScheme()
        {
            RoundedPanel panel = new RoundedPanel();
            panel.Size = new Size(60, 40);
            Form form = TestForms.Show(panel);
            // Type and scheme are set after the panel is shown. Each change is checked by painting
            // and sampling the centre (30, 20) of the 60 x 40 panel.
            panel.ControlType = ECustomControlType.GroupBoxHelp;
            panel.ColorScheme = ECustomControlColorScheme.Light;
            Assert.Equal(SkinColor("GroupBoxHelp"), TestForms.Paint(panel).GetPixel(30, 20));
            panel.ColorScheme = ECustomControlColorScheme.Dark;
            // The Dark scheme paints the image whose name carries the "_Dark" suffix.
            Assert.Equal(SkinColor("GroupBoxHelp_Dark"), TestForms.Paint(panel).GetPixel(30, 20));
            form.Close();
        }

        [Fact]
        public void KButtonTypesPickTheirSkinsAndPushButtonsSelectOneAtATime()
        {
            KButton reset = new KButton(ECustomControlType.ResetButton);
            reset.ColorScheme = ECustomControlColorScheme.Light;
            reset.Size = new Size(80, 30);
            KButton first = new KButton();
            KButton second = new KButton();
            first.IsPushButton = second.IsPushButton = true;
            // The two push buttons and the fit-image button are stacked at y = 0, 40 and 80, so
            // the buttons do not overlap.
            second.Location = new Point(0, 40);
            KButton fit = new KButton(ECustomControlType.ButtonFitImage);
            fit.Location = new Point(0, 80);
            fit.Size = new Size(24, 24);
            Form form = TestForms.Show(reset, first, second, fit);
            Assert.Equal(SkinColor("ButtonsReset"), TestForms.Paint(reset).GetPixel(40, 15));
            reset.ControlType = ECustomControlType.ButtonProcess;
            // CleanupSkinImages runs between changing the type and painting, and the next paint
            // shows the ButtonsProcess skin.
            reset.CleanupSkinImages();
            Assert.Equal(SkinColor("ButtonsProcess"), TestForms.Paint(reset).GetPixel(40, 15));
            // The expected glyph name follows the button's own scheme, so the check holds under
            // either default scheme.
            Assert.Equal(SkinColor(ControlImages.GetSkinDependentFileName("ButtonsFitGlyph", fit.ColorScheme == ECustomControlColorScheme.Dark)),
                TestForms.Paint(fit).GetPixel(fit.Width / 2, fit.Height / 2));

            List<object> pushed = new List<object>();
            int clicks = 0;
            first.ButtonPushed += sender => pushed.Add(sender);
            second.ButtonPushed += sender => pushed.Add(sender);
            first.Click += delegate { clicks++; };
            fit.Click += delegate { clicks++; };
            // Only first and fit have Click handlers, so clicks reaches 2. ButtonPushed fires only
            // for the two push buttons, in click order; fit never raises it.
            fit.PerformClick();
            first.PerformClick();
            second.PerformClick();
            Assert.Equal(new object[] { first, second }, pushed);
            Assert.Equal(2, clicks);
            // Pushing second clears the selection on first, so only one push button is selected at
            // a time.
            Assert.True(second.IsSelectePushButton);
            Assert.False(first.IsSelectePushButton);
            Assert.Equal(SkinColor("ButtonPush3_Light"), TestForms.Paint(second).GetPixel(second.Width / 2, second.Height / 2));
            form.Close();
        }

        [Fact]
        public void KButtonImageButtonDrawsItsGlyphAtTheGlyphsSize()
        {
            KButton zoom = new KButton(ECustomControlType.ButtonZoomInImage);
            zoom.Size = new Size(60, 40);
            Form form = TestForms.Show(zoom);
            Color glyph = SkinColor(ControlImages.GetSkinDependentFileName("ButtonsZoomInGlyph", zoom.ColorScheme == ECustomControlColorScheme.Dark));
            Bitmap painted = TestForms.Paint(zoom);
            // The glyph colour appears near the top-left at (12, 12) but not at (45, 30) of the 60
            // x 40 button, so the glyph is not stretched over the whole button.
            Assert.Equal(glyph, painted.GetPixel(12, 12));
            Assert.NotEqual(glyph, painted.GetPixel(45, 30));
            form.Close();
        }

        [Fact]
        public void DisclosureButtonDrawsItsGlyph()
        {
            KButton button = new KButton(ECustomControlType.DisclosureButton);
            button.Size = new Size(120, 30);
            button.Text = "More";
            Form form = TestForms.Show(button);
            Color glyph = SkinColor(ControlImages.GetSkinDependentFileName("DisclosureArrow", true));
            Bitmap painted = TestForms.Paint(button);
            bool found = false;
            // Every pixel of row 15, the middle of the 30 px button, is scanned, because the
            // arrow's x position depends on the text layout.
            for (int x = 0; x < painted.Width; x++)
            {
                found |= painted.GetPixel(x, 15) == glyph;
            }
            Assert.True(found);
            form.Close();
        }

        /// <summary>
        /// Paints the control once so that it loads its state sprites, then gives each named state
        /// field a sprite of its own colour, so that a paint tells which state was drawn.
        /// </summary>
        private static void MarkStateSprites(Control control, params string[] fields)
        {
            // This first paint makes the control load its own sprites, so that the fields set
            // below are not overwritten when they are loaded.
            TestForms.Paint(control);
            for (int i = 0; i < fields.Length; i++)
            {
                Bitmap sprite = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(sprite))
                {
                    // Field index i gets a red value of 10 * (i + 1), so the first field is red 10
                    // and the fourth is red 40.
                    g.Clear(Color.FromArgb(255, 10 * (i + 1), 0, 0));
                }
                // The fields are looked up by name as private instance fields. A name that does
                // not exist returns a null FieldInfo, and the SetValue call then fails.
                control.GetType().GetField(fields[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(control, sprite);
            }
        }

        private static int DrawnState(Control control)
        {
            // Samples x = 6 at mid-height, where the state sprite is drawn, and maps the red value
            // back to the field index. For example, R = 30 gives 30 / 10 - 1 = 2.
            return TestForms.Paint(control).GetPixel(6, control.Height / 2).R / 10 - 1;
        }

        [Fact]
        public void KCheckBoxAndKRadioButtonToggleAndDrawTheirStateSprites()
        {
            KCheckBox check = new KCheckBox();
            check.Text = "Check";
            KRadioButton radio = new KRadioButton();
            radio.Text = "Radio";
            radio.Location = new Point(0, 40);
            Form form = TestForms.Show(check, radio);
            // The order of the field names sets the indices: 0 off, 1 on, 2 disabled off and 3
            // disabled on. The radio button names its disabled fields differently.
            MarkStateSprites(check, "imgOff", "imgOn", "imgOffDisabled", "imgOnDisabled");
            MarkStateSprites(radio, "imgOff", "imgOn", "imgDisabledOff", "imgDisabledOn");
            foreach (ButtonBase box in new ButtonBase[] { check, radio })
            {
                Assert.Equal(0, DrawnState(box));
                // OnClick is raised directly, which toggles the control to on (1). Disabling it
                // afterwards draws the disabled-on sprite (3).
                ControlInput.Raise(box, "OnClick", EventArgs.Empty);
                Assert.Equal(1, DrawnState(box));
                box.Enabled = false;
                Assert.Equal(3, DrawnState(box));
            }
            Assert.True(check.Checked);
            Assert.True(radio.Checked);
            // OnClick is raised directly on the disabled check box, which unchecks it. It then
            // draws the disabled-off sprite (2).
            ControlInput.Raise(check, "OnClick", EventArgs.Empty);
            Assert.Equal(2, DrawnState(check));
            form.Close();
        }

        [Fact]
        public void KComboBoxClicksTheEnabledMenuItemsChosen()
        {
            KComboBox combo = new KComboBox();
            int clicked = 0;
            // Each MenuItem is given a click handler that counts its clicks. The disabled item
            // adds 10, so any click on it would show in the count.
            MenuItem enabled = new MenuItem("Enabled", delegate { clicked++; });
            enabled.Checked = true;
            MenuItem disabled = new MenuItem("Disabled", delegate { clicked += 10; });
            disabled.Enabled = false;
            combo.Items.AddRange(new object[] { enabled, disabled, "Plain" });
            int changes = 0;
            combo.SelectedIndexChanged += delegate { changes++; };
            Form form = TestForms.Show(combo);

            // Selects the checked item, index 0, without clicking it.
            combo.UpdateSelectedMenuIndex();
            Assert.Equal(0, combo.SelectedIndex);
            Assert.Equal(0, clicked);

            combo.SelectedIndex = 2;
            combo.SelectedIndex = 0;
            // Committing a selection of item 0 clicks that enabled item once. Committing the
            // disabled item at index 1 leaves the count unchanged.
            ControlInput.Raise(combo, "OnSelectionChangeCommitted", EventArgs.Empty);
            Assert.Equal(1, clicked);

            combo.SelectedIndex = 1;
            ControlInput.Raise(combo, "OnSelectionChangeCommitted", EventArgs.Empty);
            Assert.Equal(1, clicked);
            // Four index changes happened: the initial selection to 0, then 2, 0 and 1.
            Assert.Equal(4, changes);

            Bitmap bitmap = new Bitmap(combo.Width, 20);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Draws item 0, which is checked, into a 20 px high bitmap. Its check mark is
                // expected at (3, 10).
                ControlInput.Raise(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, combo.Width, 20), 0, DrawItemState.None));
            }
            Bitmap check = ControlImages.GetImage("CheckBox", true, 5);
            Assert.Equal(check.GetPixel(0, 0), bitmap.GetPixel(3, 10));
            form.Close();
        }

        [Fact]
        public void PanelSwitcherShowsThePanelOfTheClickedTab()
        {
            Panel first = new Panel();
            first.Text = "First";
            Panel second = new Panel();
            second.Text = "Second";
            PanelSwitcher switcher = new PanelSwitcher();
            Form form = TestForms.Show(switcher, first, second);
            // Setting TabPages builds one tab per panel, named from the panel's Text, and shows
            // only the first panel.
            switcher.TabPages = new BindingList<Panel>(new List<Panel> { first, second });
            Assert.Equal(new List<string> { "First", "Second" }, switcher.ButtonList);
            Assert.True(first.Visible);
            Assert.False(second.Visible);

            int changes = 0;
            switcher.SelectedIndexChanged += delegate { changes++; };
            // txtRect holds the hit rectangles of the tabs. The click goes to the centre of the
            // second tab.
            Rectangle secondTab = ControlInput.Private<Rectangle[]>(switcher, "txtRect")[1];
            Point inside = new Point(secondTab.X + secondTab.Width / 2, secondTab.Y + secondTab.Height / 2);
            ControlInput.Raise(switcher, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, inside.X, inside.Y, 0));
            Assert.Equal(1, switcher.SelectedIndex);
            Assert.Equal(1, changes);
            Assert.Same(second, switcher.SelectedTab);
            Assert.True(second.Visible);
            Assert.False(first.Visible);

            // Repainting joins the same tab images again instead of making new ones each time.
            var joined = (System.Collections.ICollection)typeof(ControlImages).GetField("joinedControls", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            TestForms.Paint(switcher).Dispose();
            int joinedCount = joined.Count;
            TestForms.Paint(switcher).Dispose();
            Assert.Equal(joinedCount, joined.Count);

            // Once all panels are removed, no tab is left to click.
            Rectangle firstTab = ControlInput.Private<Rectangle[]>(switcher, "txtRect")[0];
            switcher.TabPages.Clear();
            Assert.Empty(switcher.ButtonList);
            ControlInput.Raise(switcher, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, firstTab.X + firstTab.Width / 2, firstTab.Y + firstTab.Height / 2, 0));
            Assert.Equal(1, switcher.SelectedIndex);
            form.Close();
        }
    }
}
