/*
 * Checks TouchSupport and its helpers. A test control hands every window message to
 * TouchSupport.HandleEvent first and records only those it does not consume. Gestures posted
 * through TouchScreenStandIn come back as TouchZoom and TouchPan events. TouchAwareTextBox is
 * driven with raised clicks under each MouseEventSource, and GetWindowUnderCursor is checked
 * against real cursor positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZaltaNix.Win32;

namespace ZaltaNix.Tests
{
    public class TouchTests
    {
        private class GestureWindow : Control
        {
            public readonly TouchSupport Touch;
            public readonly List<Message> Passed = new List<Message>();

            public GestureWindow()
            {
                Touch = new TouchSupport(this, base.WndProc);
            }

            protected override void WndProc(ref Message m)
            {
                // Messages HandleEvent consumes stop here, so Passed ends up holding only the ones
                // it left alone.
                if (Touch.HandleEvent(ref m))
                    return;
                Passed.Add(m);
                base.WndProc(ref m);
            }
        }

        [Fact]
        public void TouchSupport_DecodesZoomAndTwoFingerPan_AndPassesOnOtherMessages()
        {
            GestureWindow window = new GestureWindow { Location = new Point(30, 20), Size = new Size(200, 100) };
            using (TestForms.Show(window))
            {
                var factors = new List<double>();
                var pans = new List<TouchPanEventArgs>();
                window.Touch.TouchZoom += (s, e) => factors.Add(e.Factor);
                window.Touch.TouchPan += (s, e) => pans.Add(e);

                // Gesture points are given in screen coordinates, while the events report
                // positions relative to the window, such as StartPosition (10,10) below.
                TouchScreenStandIn.PostZoom(window, window.PointToScreen(new Point(100, 50)), 1.5);
                Assert.Equal(new[] { 1.5 }, factors);

                // A two-finger pan from (10,10) to (30,50) in two steps gives four events. The
                // third reaches the end point with Offset (10,20), half of the whole (20,40) move,
                // and only the fourth is marked finished.
                TouchScreenStandIn.PostPan(window, window.PointToScreen(new Point(10, 10)), window.PointToScreen(new Point(30, 50)), 2, true);
                Assert.Equal(4, pans.Count);
                Assert.True(pans.TrueForAll(p => p.TwoFinger && p.StartPosition == new Point(10, 10)));
                Assert.Equal(new Point(30, 50), pans[2].NewPosition);
                Assert.Equal(new Point(10, 20), pans[2].Offset);
                Assert.True(pans[3].GestureFinished && !pans[2].GestureFinished);

                int passed = window.Passed.Count;
                // A message HandleEvent does not consume is delivered through WindowTarget, so it
                // runs through the overridden WndProc and must land in Passed.
                Message other = Message.Create(window.Handle, 0x0119, new IntPtr(4), new IntPtr(-1));
                window.WindowTarget.OnMessage(ref other);
                Assert.Equal(passed + 1, window.Passed.Count);
            }
        }

        [Fact]
        public void TouchAwareTextBox_OpensTheKeyboardOnceForTouchOrPen_AndClosesItOnLeaving()
        {
            TouchAwareTextBox box = new TouchAwareTextBox();
            TextBox other = new TextBox { Top = 40 };
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            using (TestForms.Show(box, other))
            {
                try
                {
                    // Source is static, so finally puts it back to Mouse for later tests.
                    TouchScreenStandIn.Source = TouchSupport.MouseEventSource.Mouse;
                    // A plain mouse click leaves the keyboard closed, while touch and pen clicks
                    // open it and losing focus closes it.
                    ControlInput.Raise(box, "OnMouseClick", click);
                    Assert.False(TouchScreenStandIn.KeyboardShown);

                    TouchScreenStandIn.Source = TouchSupport.MouseEventSource.Touchscreen;
                    ControlInput.Raise(box, "OnMouseClick", click);
                    Assert.True(TouchScreenStandIn.KeyboardShown);
                    ControlInput.Raise(box, "OnLostFocus", EventArgs.Empty);
                    Assert.False(TouchScreenStandIn.KeyboardShown);

                    TouchScreenStandIn.Source = TouchSupport.MouseEventSource.Pen;
                    ControlInput.Raise(box, "OnMouseClick", click);
                    Assert.True(TouchScreenStandIn.KeyboardShown);
                    // Once the keyboard has been hidden from code, a further pen click does not
                    // reopen it, so the box opens it only once.
                    TouchSupport.HideOnScreenKeyboard();
                    ControlInput.Raise(box, "OnMouseClick", click);
                    Assert.False(TouchScreenStandIn.KeyboardShown);
                }
                finally
                {
                    TouchScreenStandIn.Source = TouchSupport.MouseEventSource.Mouse;
                }
            }
        }

        [Fact]
        public void GetWindowUnderCursor_ReturnsTheControlUnderTheMouse()
        {
            Panel outer = new Panel { Location = new Point(10, 10), Size = new Size(200, 150) };
            Button inner = new Button { Location = new Point(50, 50), Size = new Size(80, 30) };
            outer.Controls.Add(inner);
            using (Form form = TestForms.Show(outer))
            {
                // The cursor is placed over the button and then over a corner of the panel outside
                // it. GetWindowUnderCursor gives the innermost control's handle each time.
                Cursor.Position = inner.PointToScreen(new Point(10, 10));
                Application.DoEvents();
                Assert.Equal(inner.Handle, NativeMethods.GetWindowUnderCursor());

                Cursor.Position = outer.PointToScreen(new Point(5, 5));
                Application.DoEvents();
                Assert.Equal(outer.Handle, NativeMethods.GetWindowUnderCursor());
            }
        }
    }
}
