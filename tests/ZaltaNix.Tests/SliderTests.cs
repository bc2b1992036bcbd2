/*
 * Tests for the slider and number-input controls: KSlider, SliderControl, NumberBox, UpDownControl
 * and DisablableTextBox. Input comes through ControlInput clicks, drags, keys and raised protected
 * handlers, and through touch pans posted by TouchScreenStandIn. The tests then check CurrentValue
 * and the order of the changing and changed events. NewSlider hooks every KSlider it makes to the
 * instance lists changing and changed. xUnit creates a new class instance for each test, so these
 * lists start empty in every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaltaNix.Win32;

namespace ZaltaNix.Tests
{
    public class SliderTests
    {
        /// <summary>
        /// These lists record CurrentValue at every SliderValueChanging and SliderValueChanged
        /// event raised by sliders built by NewSlider.
        /// </summary>
        private readonly List<float> changing = new List<float>();
        private readonly List<float> changed = new List<float>();

        // A 0..100 slider in steps of 1, at 40.
        private KSlider NewSlider(bool showText = false)
        {
            // The arrow keys step by SmallValue (1), and Shift with an arrow steps by BigValue
            // (10), as the key test below shows.
            KSlider slider = new KSlider { MaxValue = 100, SmallValue = 1, BigValue = 10, ShowText = showText };
            slider.CurrentValue = 40;
            if (showText)
                slider.Height = 40;
            slider.SliderValueChanging += (s, e) => changing.Add(((KSlider)s).CurrentValue);
            slider.SliderValueChanged += (s, e) => changed.Add(((KSlider)s).CurrentValue);
            return slider;
        }

        private static Point ThumbCentre(KSlider slider)
        {
            // CursorVisibleRect is the private rectangle where the thumb is drawn.
            Rectangle thumb = ControlInput.Private<Rectangle>(slider, "CursorVisibleRect");
            return new Point(thumb.Left + thumb.Width / 2, thumb.Top + thumb.Height / 2);
        }

        [Fact]
        public void KSlider_DrawsItsLabelValueAndTrack()
        {
            KSlider slider = NewSlider(true);
            slider.Text = "Strength";
            slider.ForeColor = Color.Black;
            slider.ShowScale = true;
            using (TestForms.Show(slider))
            using (Bitmap image = new Bitmap(slider.Width, slider.Height))
            {
                slider.DrawToBitmap(image, new Rectangle(Point.Empty, slider.Size));
                // Returns true if any non-transparent pixel with brightness below 0.5 lies in
                // columns x0 to x1 - 1 and rows 0 to y1 - 1.
                Func<int, int, int, bool> inked = (x0, x1, y1) =>
                    Enumerable.Range(x0, x1 - x0).Any(x => Enumerable.Range(0, y1).Any(y => image.GetPixel(x, y).GetBrightness() < 0.5f && image.GetPixel(x, y).A > 0));
                Assert.True(inked(0, 60, 15), "label");
                Assert.True(inked(150, 200, 15), "value");
            }
        }

        [Fact]
        public void KSlider_TrackClickDragAndKeysMoveTheValue()
        {
            KSlider slider = NewSlider();
            using (TestForms.Show(slider))
            {
                Point thumb = ThumbCentre(slider);
                // A click on the track at x = 150, away from the thumb, jumps straight to 79 and
                // raises one changed event.
                ControlInput.Click(slider, 150, thumb.Y);
                Assert.Equal(79, slider.CurrentValue);
                Assert.Equal(new[] { 79f }, changed);

                thumb = ThumbCentre(slider);
                ControlInput.Raise(slider, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, thumb.X, thumb.Y, 0));
                ControlInput.Raise(slider, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, thumb.Y, 0));
                // While the thumb is dragged, the value already follows the pointer (30 at x =
                // 60), but changed is raised only on mouse up.
                Assert.Equal(1, changed.Count);
                Assert.Equal(30, slider.CurrentValue);
                ControlInput.Raise(slider, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 60, thumb.Y, 0));
                Assert.Equal(new[] { 79f, 30f }, changed);

                ControlInput.Key(slider, Keys.Right);
                // Right adds 1 (30 to 31) and Shift+Left subtracts 10 (31 to 21). Each key press
                // raises changed.
                Assert.Equal(31, slider.CurrentValue);
                ControlInput.Key(slider, Keys.Left | Keys.Shift);
                Assert.Equal(21, slider.CurrentValue);
                Assert.Equal(new[] { 79f, 30f, 31f, 21f }, changed);
                slider.CurrentValue = 99.5f;
                ControlInput.Key(slider, Keys.Right | Keys.Shift);
                // 99.5 + 10 would pass the maximum, so the value stops at 100.
                Assert.Equal(100, slider.CurrentValue);
                Assert.Contains(31f, changing);
            }
        }

        [Fact]
        public void KSlider_ValueTextOpensTheEditor_WhereEnterCommitsAndANonNumberKeepsTheValue()
        {
            KSlider slider = NewSlider(true);
            // The label shows v / 10 followed by "%", so 40 shows as "4%". UnLabelFunction
            // multiplies typed text back by 10.
            slider.LabelFunction = v => (v / 10).ToString() + "%";
            slider.UnLabelFunction = v => v * 10;
            using (TestForms.Show(slider))
            {
                ControlInput.Click(slider, 180, 5);
                KTextSliderControl editor = slider.Controls.OfType<KTextSliderControl>().Single(c => c.Visible);
                // The editor opens on the label value without the "%" sign.
                Assert.Equal("4", editor.Text);

                editor.Text = "6.5";
                ControlInput.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                // The typed "6.5" is scaled by 10 to give 65. Enter commits it, hides the editor
                // and raises changed once.
                Assert.Equal(65, slider.CurrentValue);
                Assert.False(editor.Visible);
                Assert.Equal(new[] { 65f }, changed);

                ControlInput.Click(slider, 180, 5);
                editor = slider.Controls.OfType<KTextSliderControl>().Single(c => c.Visible);
                editor.Text = "abc";
                ControlInput.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                // Text that is not a number leaves the value at 65.
                Assert.Equal(65, slider.CurrentValue);
            }
        }

        [Fact]
        public void KSlider_DoubleClickOnTheThumbRestoresTheDefault()
        {
            KSlider slider = NewSlider();
            slider.DefaultValue = 50;
            using (TestForms.Show(slider))
            {
                Point thumb = ThumbCentre(slider);
                // The click lands on the thumb itself, before the double click that restores
                // DefaultValue and raises changed.
                ControlInput.Click(slider, thumb.X, thumb.Y);
                ControlInput.Raise(slider, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(50, slider.CurrentValue);
                Assert.Equal(50f, changed.Last());
            }
        }

        [Fact]
        public void KSlider_TouchPanMovesTheThumbAndCommitsWhenFinished()
        {
            KSlider slider = NewSlider();
            using (TestForms.Show(slider))
            {
                Point thumb = ThumbCentre(slider);
                // Posts a touch pan in screen coordinates from the thumb to x = 150, the spot that
                // a click turns into 79.
                TouchScreenStandIn.PostPan(slider, slider.PointToScreen(thumb), slider.PointToScreen(new Point(150, thumb.Y)), 3);
                Assert.True(slider.CurrentValue > 60);
                Assert.NotEmpty(changing);
                // A pan raises changing while it runs and exactly one changed, carrying the final
                // value, when it ends.
                Assert.Equal(new[] { slider.CurrentValue }, changed);
            }
        }

        [Fact]
        public void KSlider_KeepsOneValueBox_AndClicksInSteps()
        {
            KSlider slider = new KSlider();
            using (TestForms.Show(slider))
            {
                slider.Refresh();
                slider.Refresh();
                // Two repaints still leave a single value box, so painting does not add a new
                // editor each time.
                Assert.Single(slider.Controls.OfType<KTextSliderControl>());

                // The default range is 0 to 1 in steps of 0.01.
                ControlInput.Click(slider, 150, ThumbCentre(slider).Y);
                // On the default 0 to 1 range, x = 150 gives 0.79 and x = 40 gives 0.17. This
                // matches the 79 that the 0 to 100 slider gives at x = 150.
                Assert.Equal(0.79f, slider.CurrentValue, 3);
                ControlInput.Click(slider, 40, ThumbCentre(slider).Y);
                Assert.Equal(0.17f, slider.CurrentValue, 3);
            }
        }

        [Fact]
        public void SliderControl_ArrowsTrailsDragAndKeysMoveTheValue()
        {
            SliderControl slider = new SliderControl();
            var events = new List<string>();
            slider.SliderValueChanged += (s, e) => events.Add("changed");
            slider.SliderValueChanging += (s, e) => events.Add("changing");
            using (TestForms.Show(slider))
            {
                // InitSlider runs after the control is shown and before any input.
                slider.InitSlider();
                // The click at (2, 2) steps down by 0.01, from 0.4 to 0.39. Two clicks at (197, 2)
                // step up to 0.41. Track clicks at x = 20 and x = 180 move by 0.1 each way. All
                // five clicks raise changed.
                ControlInput.Click(slider, 2, 2);
                Assert.Equal(0.39f, slider.CurrentValue, 3);
                ControlInput.Click(slider, 197, 2);
                ControlInput.Click(slider, 197, 2);
                Assert.Equal(0.41f, slider.CurrentValue, 3);
                ControlInput.Click(slider, 20, 10);
                Assert.Equal(0.31f, slider.CurrentValue, 3);
                ControlInput.Click(slider, 180, 10);
                Assert.Equal(0.41f, slider.CurrentValue, 3);
                Assert.Equal(5, events.Count(e => e == "changed"));

                slider.InitSlider();
                // The thumb is grabbed at (int)(0.41 * 182) + 5 = 79. It is dropped at 6 + 6 - 1 +
                // 91 = 102, where 91 is half of 182, which gives 0.5.
                Point cursor = new Point((int)(0.41f * 182) + 5, 10);
                ControlInput.Drag(slider, cursor.X, cursor.Y, 6 + 6 - 1 + 91, 10);
                Assert.Equal(0.5f, slider.CurrentValue, 3);
                // A drag ends with changing followed by changed.
                Assert.Equal(new[] { "changing", "changed" }, events.Skip(events.Count - 2));

                ControlInput.Key(slider, Keys.Right | Keys.Shift);
                Assert.Equal(0.6f, slider.CurrentValue, 3);
                Assert.Equal("changed", events.Last());
            }
        }

        [Fact]
        public void SliderControl_DragKeysAndColoursFollowItsOwnRange()
        {
            SliderControl slider = new SliderControl { MinValue = -10, MaxValue = 10, SmallValue = 1, BigValue = 5, CurrentValue = -5 };
            var changed = new List<float>();
            slider.SliderValueChanged += (s, e) => changed.Add(slider.CurrentValue);
            using (TestForms.Show(slider))
            {
                slider.InitSlider();
                Rectangle cursor = ControlInput.Private<Rectangle>(slider, "rectCursor");
                // On the range -10 to 10, the value -5 puts the thumb rectangle at x = 44.
                Assert.Equal(44, cursor.X);
                // The drop point 102 that gave 0.5 before now gives 0, the middle of -10 to 10,
                // with a single changed event.
                ControlInput.Drag(slider, cursor.X + 6, 10, 6 + 6 - 1 + 91, 10);
                Assert.Equal(0f, slider.CurrentValue, 3);
                Assert.Equal(new[] { 0f }, changed);

                var isInputKey = typeof(SliderControl).GetMethod("IsInputKey", BindingFlags.Instance | BindingFlags.NonPublic);
                // IsInputKey claims Shift+arrow keys, so they reach the slider instead of being
                // used for focus navigation.
                Assert.True((bool)isInputKey.Invoke(slider, new object[] { Keys.Right | Keys.Shift }));
                Assert.True((bool)isInputKey.Invoke(slider, new object[] { Keys.Left | Keys.Shift }));

                slider.CurrentValue = 10;
                using (Bitmap image = TestForms.Paint(slider))
                {
                    cursor = ControlInput.Private<Rectangle>(slider, "rectCursor");
                    // At the maximum value, the pixel inside the thumb has a red value of 180.
                    Assert.Equal(180, image.GetPixel(cursor.X + 6, cursor.Y + 6).R);
                }
            }
        }

        [Fact]
        public void NumberBox_AcceptsIntegersInRange_AndRevertsOtherEdits()
        {
            NumberBox box = new NumberBox { MinValue = -5, MaxValue = 50 };
            int notified = 0;
            box.NumberChanged += (s, e) => notified++;
            using (TestForms.Show(box))
            {
                box.Text = "42";
                Assert.Equal(42, box.Value);
                // 51 is above MaxValue, "4x" is not an integer, and "-3" is refused while
                // AllowNegative is false. Each of these reverts the text to 42.
                box.Text = "51";
                Assert.Equal("42", box.Text);
                box.Text = "4x";
                Assert.Equal("42", box.Text);
                box.Text = "-3";
                Assert.Equal("42", box.Text);
                box.AllowNegative = true;
                box.Text = "-3";
                Assert.Equal(-3, box.Value);
                // With negatives allowed, -3 is accepted but -6 falls below MinValue -5 and
                // reverts.
                box.Text = "-6";
                Assert.Equal("-3", box.Text);
                Assert.Equal(6, notified);
                box.MinValue = 10;
                // After MinValue rises to 10, the text "1" stays in the box without changing the
                // count of NumberChanged events. Then 15 is accepted as the value and adds one
                // event.
                box.Text = "1";
                Assert.Equal("1", box.Text);
                box.Text = "15";
                Assert.Equal(15, box.Value);
                Assert.Equal(7, notified);
            }
        }

        [Fact]
        public void UpDownControl_KeepsItsWidthOnceSizeIsSet()
        {
            UpDownControl upDown = new UpDownControl();
            using (TestForms.Show(upDown))
            {
                upDown.Width = 90;
                Assert.Equal(90, upDown.Width);
                // Once Size has been set, later Width and SetBounds calls leave the width at 60.
                upDown.Size = new Size(60, upDown.Height);
                upDown.Width = 120;
                upDown.SetBounds(0, 0, 200, upDown.Height);
                Assert.Equal(60, upDown.Width);
            }
        }

        [Fact]
        public void DisablableTextBox_SwitchesBetweenTextBoxAndLabel_AndReportsKeyPresses()
        {
            DisablableTextBox box = new DisablableTextBox { Size = new Size(100, 24) };
            using (TestForms.Show(box))
            {
                // Text typed into the inner TextBox shows through as the box's Text.
                box.Controls.OfType<TextBox>().Single().Text = "7";
                Assert.Equal("7", box.Text);
                box.Text = "12.5";
                // Disabling swaps the TextBox for a Label that shows the same text. Enabling swaps
                // them back and keeps the text.
                box.IsEnabled = false;
                Label label = box.Controls.OfType<Label>().Single();
                TextBox textBox = box.Controls.OfType<TextBox>().Single();
                Assert.True(label.Visible && !textBox.Visible);
                Assert.Equal("12.5", label.Text);

                box.IsEnabled = true;
                Assert.True(textBox.Visible && !label.Visible);
                Assert.Equal("12.5", box.Text);

                char pressed = '\0';
                box.KeyPressInTextBox += (s, e) => pressed = e.KeyChar;
                // A key press on the inner TextBox is passed on through KeyPressInTextBox with the
                // same character.
                ControlInput.Raise(textBox, "OnKeyPress", new KeyPressEventArgs('7'));
                Assert.Equal('7', pressed);
            }
        }
    }
}
