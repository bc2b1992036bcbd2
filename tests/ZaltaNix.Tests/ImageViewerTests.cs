/*
 * Tests the scrollable image viewer on a shown form: scrollbars, zoom limits, plain and Ctrl wheel
 * input, drag and touch panning, PanTo and centring, and the RequestControlSize event. MakePhoto
 * encodes each pixel's position in its colour, so Shown can tell which photo pixel a client point
 * displays. Ctrl state and wheel messages are injected through the WinForms X11 driver by
 * reflection, and Dispose releases Ctrl and closes the form. CropTests reuses ShowViewer,
 * MakePhoto and Shown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Imaging;
using ZaltaNix.Win32;
using Xunit;

namespace ZaltaNix.Tests
{
    /// <summary>
    /// The viewer with its protected mouse handlers reachable, as WinForms calls them.
    /// </summary>
    internal class TestViewer : ScrollableDisplayableImageControl
    {
        /// <summary>
        /// The wrappers call the protected mouse handlers directly. Wheel passes no button and the
        /// given delta; Down and Up pass the left button with one click; Move passes the left
        /// button with no click.
        /// </summary>
        public void Wheel(int x, int y, int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, x, y, delta)); }
        public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
        public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
    }

    public class ImageViewerTests : IDisposable
    {
        internal Form form;

        /// <summary>
        /// A photo whose pixel x, y is (x, y, 128) in RGB, opened from a temp file
        /// </summary>
        internal static PhotoImage MakePhoto(int width, int height)
        {
            // A fresh GUID in the name keeps each call's file distinct, so photos made in one test
            // never overwrite another's.
            string path = Path.Combine(Path.GetTempPath(), "viewer" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bm = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bm.SetPixel(x, y, Color.FromArgb(x % 256, y % 256, 128));
                bm.Save(path, ImageFormat.Png);
            }
            return new PhotoImage(path, true);
        }

        internal TestViewer ShowViewer(int photoWidth, int photoHeight, int width, int height)
        {
            TestViewer viewer = new TestViewer { Size = new Size(width, height) };
            form = TestForms.Show(viewer);
            // The form's client area is 20 pixels larger on each axis, so the whole viewer fits
            // inside it.
            form.ClientSize = new Size(width + 20, height + 20);
            viewer.SetPhotoImage(MakePhoto(photoWidth, photoHeight));
            Application.DoEvents();
            return viewer;
        }

        /// <summary>
        /// The colour the control shows at a client point
        /// </summary>
        internal static Color Shown(Control c, int x, int y)
        {
            using (Bitmap bm = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bm, new Rectangle(0, 0, c.Width, c.Height));
                return bm.GetPixel(x, y);
            }
        }

        /// <summary>
        /// Holds the Ctrl key down or lets it go in the window system's key state
        /// </summary>
        internal static void SetCtrl(bool down)
        {
            // Reaches the X11 driver's private keyboard table by reflection. The WinForms assembly
            // in use must contain that type, or x11 is null and the next line throws.
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object instance = x11.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object keyboard = x11.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(instance);
            byte[] keys = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // Sets the Ctrl entry to 0x80 to hold the key and to 0 to let it go.
            keys[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        /// <summary>
        /// Posts a wheel message at a screen point to a window, as the window system does
        /// </summary>
        private static void PostWheel(Control target, Point screen, int delta)
        {
            Assembly wf = typeof(Form).Assembly;
            Type msg = wf.GetType("System.Windows.Forms.Msg");
            MethodInfo post = wf.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static,
                null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            // Packs the message as the window system does. wParam carries the delta in its high 16
            // bits, so 240 becomes 15728640. lParam carries the screen point with Y high and X
            // low, so (300, 200) becomes 13107500. Because the message is posted, not sent, it
            // passes through the queue and any message filters while the following DoEvents runs.
            post.Invoke(null, new object[] { target.Handle, Enum.ToObject(msg, 0x020a), (IntPtr)(delta << 16), (IntPtr)((screen.Y << 16) | screen.X) });
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Releasing Ctrl first keeps a Ctrl key held by a failing test from affecting the next
            // one.
            SetCtrl(false);
            if (form != null)
                form.Dispose();
        }

        [Fact]
        public void ShowsPhotoWithBarsAndZoomByCodeStaysInLimits()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            // A 400×300 photo at zoom 1 overflows a 200×150 control on both axes, and client (10,
            // 20) shows photo pixel (10, 20).
            Assert.True(viewer.HasHorizontalScrollbar && viewer.HasVerticalScrollbar);
            Assert.Equal(Color.FromArgb(10, 20, 128), Shown(viewer, 10, 20));

            viewer.ZoomFactor = 0.25f;
            // At zoom 0.25 the photo is 100×75, so both bars go away and client (10, 20) shows
            // roughly photo pixel (40, 80), with a tolerance of 4 for filtering.
            Assert.Equal(new Size(100, 75), viewer.ScaledSize);
            Assert.False(viewer.HasHorizontalScrollbar || viewer.HasVerticalScrollbar);
            Color scaled = Shown(viewer, 10, 20);
            Assert.True(Math.Abs(scaled.R - 40) < 4 && Math.Abs(scaled.G - 80) < 4);

            viewer.ZoomFactor = 1000;
            Assert.Equal(viewer.MaximumZoomFactor, viewer.ZoomFactor);
            viewer.ZoomFactor = 0.0001f;
            Assert.Equal(viewer.MinimumZoomFactor, viewer.ZoomFactor);
        }

        [Fact]
        public void WheelFilterZoomsWithCtrlOverTheViewerOnlyAndIsRemovedOnDispose()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            int raised = 0;
            viewer.MouseWheelScrolled += delegate { raised++; };
            Point inside = viewer.PointToScreen(new Point(50, 50));

            // The cursor sits 50 pixels right of the 200-wide viewer, so a Ctrl wheel posted with
            // an inside point must not zoom: the filter goes by where the cursor is, not by the
            // message's point.
            Cursor.Position = viewer.PointToScreen(new Point(250, 50));
            Application.DoEvents();
            SetCtrl(true);
            PostWheel(form, inside, 240);
            Assert.Equal(1f, viewer.ZoomFactor);

            Cursor.Position = inside;
            Application.DoEvents();
            PostWheel(form, inside, 240);
            // With the cursor over the viewer, the same 240 delta zooms to 1/0.81 ≈ 1.235 and
            // raises MouseWheelScrolled once.
            Assert.Equal(1 / 0.81f, viewer.ZoomFactor, 3);
            Assert.Equal(1, raised);

            SetCtrl(false);
            int value = viewer.VerticalScrollbar.Value;
            PostWheel(form, inside, -120);
            // Without Ctrl, a -120 delta scrolls instead, moving the vertical bar 120 further
            // down.
            Assert.Equal(value + 120, viewer.VerticalScrollbar.Value);

            object filter = typeof(ScrollableDisplayableImageControl).GetField("eventPreFilter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
            // message_filters is Application's private list of message filters; disposing the
            // viewer must remove the viewer's filter from it.
            ArrayList filters = (ArrayList)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(filters.Contains(filter));
            viewer.Dispose();
            Assert.False(filters.Contains(filter));
        }

        [Fact]
        public void PlainWheelScrollsVerticalFirstElseHorizontal()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            viewer.Wheel(50, 50, -120);
            Assert.Equal(120, viewer.VerticalScrollbar.Value);
            Assert.Equal(0, viewer.HorizontalScrollbar.Value);
            Assert.Equal(new Point(0, 120), viewer.ViewPort.Location);
            viewer.Wheel(50, 50, -480);
            // Further wheeling stops at the bottom, where the value is the photo height of 300
            // minus the visible image height.
            Assert.Equal(300 - viewer.ClientImageSize.Height, viewer.VerticalScrollbar.Value);

            viewer.SetPhotoImage(MakePhoto(400, 100));
            Assert.False(viewer.HasVerticalScrollbar);
            // A 400×100 photo fits vertically, so the wheel scrolls the horizontal bar instead,
            // and client (10, 20) then shows photo pixel (130, 20).
            viewer.Wheel(50, 50, -120);
            Assert.Equal(120, viewer.HorizontalScrollbar.Value);
            Assert.Equal(Color.FromArgb(130, 20, 128), Shown(viewer, 10, 20));
        }

        [Fact]
        public void DraggingPansOnlyWhenAllowed()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            viewer.Down(100, 100);
            viewer.Move(60, 70);
            viewer.Up(60, 70);
            Assert.Equal(Point.Empty, viewer.ViewPort.Location);

            viewer.AllowDragging = true;
            viewer.Down(100, 100);
            viewer.Move(80, 85);
            viewer.Move(60, 70);
            viewer.Up(60, 70);
            // The pointer moved 40 left and 30 up over two moves, so the view moved 40 right and
            // 30 down, and client (10, 20) shows photo pixel (50, 50).
            Assert.Equal(new Point(40, 30), viewer.ViewPort.Location);
            Assert.Equal(Color.FromArgb(50, 50, 128), Shown(viewer, 10, 20));
        }

        [Fact]
        public void PanToAndCenterPlaceTheView()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            viewer.PanTo(100, 50);
            Assert.Equal(new Point(100, 50), viewer.ViewPort.Location);
            // PanTo sets the view's top-left corner in photo pixels, so client (10, 20) then shows
            // (110, 70).
            Assert.Equal(Color.FromArgb(110, 70, 128), Shown(viewer, 10, 20));

            viewer.CenterPreviewInScrollbars();
            Rectangle vp = viewer.ViewPort;
            Assert.InRange(vp.X + vp.Width / 2, 199, 201);
            Assert.InRange(vp.Y + vp.Height / 2, 149, 151);
        }

        [Fact]
        public void ZoomKeepsTheCentreAndViewPortAndClientImageSizeReportIt()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            Size client = viewer.ClientImageSize;
            Assert.Equal(new Size(200 - viewer.VerticalScrollbar.Width, 150 - viewer.HorizontalScrollbar.Height), client);
            viewer.PanTo(100, 50);
            viewer.ZoomFactor = 2;
            Rectangle vp = viewer.ViewPort;
            // At zoom 2 the view covers half the client size in photo pixels, rounded. Its centre
            // stays where it was, at (100 + half the width, 50 + half the height), within one
            // pixel.
            Assert.Equal(new Size((int)(client.Width / 2f + .5f), (int)(client.Height / 2f + .5f)), vp.Size);
            Assert.InRange(vp.X + vp.Width / 2, 100 + client.Width / 2 - 1, 100 + client.Width / 2 + 1);
            Assert.InRange(vp.Y + vp.Height / 2, 50 + client.Height / 2 - 1, 50 + client.Height / 2 + 1);

            viewer.SetPhotoImage(MakePhoto(400, 100));
            viewer.ZoomFactor = 1;
            // The visible height is limited to the 100-pixel photo, and the width is the full 200
            // because no vertical bar is shown.
            Assert.Equal(new Size(200, 100), viewer.ClientImageSize);
        }

        [Fact]
        public void TouchPanScrollsOrDragsAndTouchZoomZooms()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            viewer.AllowDragging = true;
            // With the default behaviour, a touch pan from (100, 100) to (60, 70) pans like a
            // mouse drag, by (40, 30).
            TouchScreenStandIn.PostPan(viewer, viewer.PointToScreen(new Point(100, 100)), viewer.PointToScreen(new Point(60, 70)), 2);
            Assert.Equal(new Point(40, 30), viewer.ViewPort.Location);

            int downs = 0;
            viewer.MouseDown += delegate { downs++; };
            viewer.TouchPanBehaviour = ScrollableDisplayableImageControl.TouchPanBehaviourType.MouseDrag;
            TouchScreenStandIn.PostPan(viewer, viewer.PointToScreen(new Point(100, 100)), viewer.PointToScreen(new Point(80, 90)), 2);
            // In MouseDrag mode the pan arrives as mouse events, with one MouseDown, and the 20 by
            // 10 movement adds to the earlier (40, 30).
            Assert.Equal(new Point(60, 40), viewer.ViewPort.Location);
            Assert.Equal(1, downs);

            TouchScreenStandIn.PostZoom(viewer, viewer.PointToScreen(new Point(90, 70)), 1.5);
            Assert.Equal(1.5f, viewer.ZoomFactor, 3);
        }

        [Fact]
        public void RequestControlSizeLetsTheHostResizeOnZoom()
        {
            TestViewer viewer = ShowViewer(400, 300, 200, 150);
            float asked = 0;
            viewer.RequestControlSize += delegate(object sender, ScrollableDisplayableImageControl.RequestControlSizeEventArgs e)
            {
                asked = e.NewFactor;
                // The handler sees the factor being applied and answers with a size large enough
                // for the 200×150 scaled photo. The viewer adopts that size, so no bars are
                // needed.
                e.NewSize = new Size(450, 350);
            };
            viewer.ZoomFactor = 0.5f;
            Assert.Equal(0.5f, asked);
            Assert.Equal(new Size(450, 350), viewer.Size);
            Assert.False(viewer.HasHorizontalScrollbar || viewer.HasVerticalScrollbar);
        }
    }
}
