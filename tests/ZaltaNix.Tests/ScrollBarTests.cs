/*
 * Drives KScrollBar and KScrollablePanel inside shown forms. The tests set values in code, click
 * the arrows and channel, drag the thumb, send wheel events, draw the bar and pan it by touch.
 * Each bar is 217 px long and 17 px thick, with Maximum 99, LargeChange 10 and SmallChange 2, so
 * its reachable range is 0..90. The coordinates below are distances along that length. Input goes
 * through ControlInput, either as clicks or by raising the protected mouse handlers directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix.Win32;

namespace ZaltaNix.Tests
{
    public class ScrollBarTests
    {
        /// <summary>
        /// Both orientations get the same dimensions, so one set of distances along the bar serves
        /// both theory cases.
        /// </summary>
        private static KScrollBar NewBar(EScrollbarOrientation orientation)
        {
            KScrollBar bar = new KScrollBar();
            bar.Orientation = orientation;
            bar.Size = orientation == EScrollbarOrientation.Vertical ? new Size(17, 217) : new Size(217, 17);
            bar.Maximum = 99;
            bar.LargeChange = 10;
            bar.SmallChange = 2;
            return bar;
        }

        // A point at the given distance along the bar, in its middle across.
        private static Point At(KScrollBar bar, int along)
        {
            // Across the 17 px thickness, 8 is the middle pixel.
            return bar.Orientation == EScrollbarOrientation.Vertical ? new Point(8, along) : new Point(along, 8);
        }

        [Fact]
        public void Value_IsKeptWithinTheReachableRange_AndRaisesScrollAndValueChanged()
        {
            KScrollBar bar = NewBar(EScrollbarOrientation.Vertical);
            using (TestForms.Show(bar))
            {
                var scrolls = new List<int>();
                int changes = 0;
                bar.Scroll += (s, e) => scrolls.Add(e.NewValue);
                bar.ValueChanged += (s, e) => changes++;

                // Maximum 99 minus LargeChange 10, plus 1, gives 90 as the highest value, so 500
                // and -5 are pulled into 0..90.
                bar.Value = 500;
                Assert.Equal(90, bar.Value);
                bar.Value = -5;
                Assert.Equal(0, bar.Value);
                // Setting the current value again raises neither event, so the lists hold only the
                // two clamped changes.
                bar.Value = 0;

                Assert.Equal(new[] { 90, 0 }, scrolls);
                Assert.Equal(2, changes);
            }
        }

        [Theory]
        [InlineData(EScrollbarOrientation.Vertical)]
        [InlineData(EScrollbarOrientation.Horizontal)]
        public void ArrowsStepBySmallChange_ChannelByLargeChange(EScrollbarOrientation orientation)
        {
            KScrollBar bar = NewBar(orientation);
            using (TestForms.Show(bar))
            {
                var types = new List<ScrollEventType>();
                bar.Scroll += (s, e) => types.Add(e.Type);
                bar.Value = 50;
                // The Scroll raised by setting 50 is cleared, so only the events from the clicks
                // are checked.
                types.Clear();

                // Distances 5 and 212 lie in the 17 px arrows at each end; at value 50 the 18 px
                // thumb starts about 17 + 50 × 165 / 90 ≈ 109 px along, so 25 and 195 are channel
                // on either side of it.
                Point down = At(bar, 5), up = At(bar, 212), channelBefore = At(bar, 25), channelAfter = At(bar, 195);
                ControlInput.Click(bar, down.X, down.Y);
                // One down-arrow click takes 50 to 48 and two up-arrow clicks take it to 52; the
                // channel clicks then step by 10, to 42 and back to 52.
                Assert.Equal(48, bar.Value);
                ControlInput.Click(bar, up.X, up.Y);
                ControlInput.Click(bar, up.X, up.Y);
                Assert.Equal(52, bar.Value);
                ControlInput.Click(bar, channelBefore.X, channelBefore.Y);
                Assert.Equal(42, bar.Value);
                ControlInput.Click(bar, channelAfter.X, channelAfter.Y);
                Assert.Equal(52, bar.Value);
                Assert.Contains(ScrollEventType.SmallDecrement, types);
                Assert.Contains(ScrollEventType.LargeIncrement, types);
                // Every click ends its sequence with EndScroll.
                Assert.Equal(ScrollEventType.EndScroll, types[types.Count - 1]);
            }
        }

        [Theory]
        [InlineData(EScrollbarOrientation.Vertical)]
        [InlineData(EScrollbarOrientation.Horizontal)]
        public void DraggingTheThumb_MovesTheValueWithIt(EScrollbarOrientation orientation)
        {
            KScrollBar bar = NewBar(orientation);
            using (TestForms.Show(bar))
            {
                // Channel 183 px between the 17 px arrows, thumb 18 px, so 165 px of travel for 0..90.
                Point thumb = At(bar, 17 + 9);
                // Halfway along the 165 px of travel from the thumb's centre at 26, which maps to
                // about 45 of 90.
                Point middle = At(bar, 17 + 9 + 165 / 2);
                // Beyond the end of the bar, so the value stops at the top of its range.
                Point past = At(bar, 400);
                ControlInput.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, thumb.X, thumb.Y, 0));
                ControlInput.Raise(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, middle.X, middle.Y, 0));
                Assert.InRange(bar.Value, 44, 46);
                ControlInput.Raise(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, past.X, past.Y, 0));
                ControlInput.Raise(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, past.X, past.Y, 0));
                Assert.Equal(90, bar.Value);
            }
        }

        [Fact]
        public void MouseWheel_ScrollsOnlyWhenAllowed()
        {
            KScrollBar bar = NewBar(EScrollbarOrientation.Vertical);
            using (TestForms.Show(bar))
            {
                bar.Value = 50;
                // Delta -120 is one notch toward the user, which scrolls to higher values.
                MouseEventArgs notchBack = new MouseEventArgs(MouseButtons.None, 0, 8, 50, -120);
                ControlInput.Raise(bar, "OnMouseWheel", notchBack);
                Assert.Equal(50, bar.Value);

                bar.AllowMouseWheelEvents = true;
                ControlInput.Raise(bar, "OnMouseWheel", notchBack);
                // Each notch moves SmallChange (2) times the system's wheel scroll lines.
                Assert.Equal(50 + 2 * SystemInformation.MouseWheelScrollLines, bar.Value);
            }
        }

        [Fact]
        public void Drawing_UsesTheCallersColours_AndThicknessFollowsTheSize()
        {
            KScrollBar bar = NewBar(EScrollbarOrientation.Vertical);
            // With flat skin and both the channel image and the grip turned off, the bar paints
            // plain fills, so single pixels can be compared with the set colours.
            bar.UseFlatSkin = true;
            bar.IsChannelImageEnabled = false;
            bar.GripEnabled = false;
            bar.TrackColor = Color.FromArgb(255, 0, 0);
            bar.ChannelColorNormal = Color.FromArgb(0, 0, 255);
            using (TestForms.Show(bar))
            using (Bitmap image = new Bitmap(bar.Width, bar.Height))
            {
                bar.DrawToBitmap(image, new Rectangle(Point.Empty, bar.Size));
                // At value 0 the thumb spans 17..35, so (8, 26) is on the thumb and painted in
                // TrackColor, while (8, 150) is on the channel below it.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), image.GetPixel(8, 26).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), image.GetPixel(8, 150).ToArgb());

                int normal = bar.Thickness;
                // Thickness follows CustomControlSize, and Small gives a thinner bar than the
                // default.
                bar.CustomControlSize = ECustomControlSize.Small;
                Assert.True(bar.Thickness < normal);
            }
        }

        [Fact]
        public void ScrollablePanel_HoldsRunTimeChildren_ShowsItsBars_AndScrollsByBarAndPan()
        {
            KScrollablePanel panel = new KScrollablePanel();
            panel.Size = new Size(200, 150);
            using (Form form = TestForms.Show(panel))
            {
                // The 180 px width fits inside the 200 px panel, but the 600 px height is four
                // times its 150 px, so only the vertical bar is needed.
                Label content = new Label { AutoSize = false, Size = new Size(180, 600) };
                panel.Controls.Add(content);
                Application.DoEvents();

                // Children added at run time end up inside a child of the panel rather than in its
                // own Controls, yet they remain its descendants.
                Assert.DoesNotContain(content, panel.Controls.Cast<Control>());
                Assert.True(panel.Contains(content));
                Assert.True(panel.VerticalScrollVisible);
                Assert.False(panel.HorizontalScrollVisible);

                // Screen positions show the real scroll offset: value 100 moves the content 100 px
                // up.
                int top = content.PointToScreen(Point.Empty).Y;
                panel.VerticalScrollbar.Value = 100;
                Application.DoEvents();
                Assert.Equal(top - 100, content.PointToScreen(Point.Empty).Y);

                Point start = panel.PointToScreen(new Point(50, 100));
                // Dragging 40 px upward from (50, 100) scrolls 40 further, to 140, and the content
                // follows.
                TouchScreenStandIn.PostPan(panel, start, new Point(start.X, start.Y - 40), 2);
                Application.DoEvents();
                Assert.Equal(140, panel.VerticalScrollbar.Value);
                Assert.Equal(top - 140, content.PointToScreen(Point.Empty).Y);
            }
        }
    }
}
