/*
 * Wraps an image display control with two custom scroll bars and a corner panel, and turns scroll
 * bar moves, wheel turns, mouse drags and touch gestures into panning and zooming of the shown
 * image. An application-wide message filter catches wheel messages over the control and passes
 * them to RaiseMouseWheelEvent. That method either changes ZoomFactor, when Control is held, or
 * moves a scroll bar. The ZoomFactor setter runs SetZoom, which keeps the centre of the view
 * fixed, rebuilds the scroll ranges through SetScrollValues and pans to the new offset. The
 * ignoreScrollEvents and dragging flags stop ScrollValueChanged from panning while code sets bar
 * values itself. ScrollHorizontalValue and ScrollVerticalValue map bar values to pixel offsets in
 * the zoomed image.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Security.Permissions;

using Quarevel.Imaging;
using Quarevel.Utils;
using Quarevel.Misc;
using System.Runtime.InteropServices;
using ZaltaNix.Win32;

namespace ZaltaNix
{
    /// <summary>
    /// Implements INotifyPropertyChanged through its own PropertyChanged event, which the
    /// ZoomFactor setter raises after each accepted change.
    /// </summary>
    public class ScrollableDisplayableImageControl : DisplayableImageControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the user scrolls with the mouse wheel
        /// </summary>
        public event EventHandler MouseWheelScrolled = null;

        /// <summary>
        /// Raised when an interested party fails to gracefully handle zoom changes, and
        /// requests the scrollable preview be resized to ensure correct behavior
        /// </summary>
        public event RequestControlSizeEventHandler RequestControlSize = null;
        
        #region IMessageFilter Implementation

        /// <summary>
        /// Determines whether a MouseWheel has taken place and raise the event
        /// </summary>
        /// <param name="e"></param>
        public bool RaiseMouseWheelEvent(MouseEventArgs e)
        {
            // The filter passes screen coordinates, so they are converted to client coordinates
            // here; the bounds test below then uses the same space as the scroll bar positions.
            Point p = this.PointToClient(new Point(e.X, e.Y));

            // The left edge of the vertical bar and the top edge of the horizontal bar end the
            // image area. A wheel turn over a bar or outside the control, or any turn while
            // scrolling is off, returns false so the message goes on to normal dispatch.
            if (!allowScrolling || p.X < 0 || p.X >= scrollVertical.Left
                || p.Y < 0 || p.Y >= scrollHorizontal.Top)
                return false;

            KScrollBar scroll = null;
            // Only Control on its own selects zoom; Control with Shift or Alt added is not equal
            // to Keys.Control and falls through to scrolling.
            if (Control.ModifierKeys == Keys.Control)
            {
                Int32 charsToScroll = SystemInformation.MouseWheelScrollLines;

                float factor = 1.0F;
                // Each full notch of 120 units multiplies the factor by 1.1 when the wheel turns
                // toward the user and by 0.9 when it turns away; a delta under 120 gives zero
                // passes and leaves the factor at 1. Example: Delta -240 gives 1.21, so ZoomFactor
                // is divided by 1.21 and the view zooms out; Delta 120 gives 0.9, which zooms in
                // by about 11%.
                for (int i = 0; i < Math.Abs(e.Delta / 120); i++)
                {
                    factor *= e.Delta < 0 ? 1.1F : .9F;
                }

                float newZoom = ZoomFactor / factor;
                // The value is clamped before assignment, and the setter then drops any change
                // smaller than 0.001.
                if (newZoom < MinimumZoomFactor)
                    newZoom = MinimumZoomFactor;
                else if (newZoom > MaximumZoomFactor)
                    newZoom = MaximumZoomFactor;
                ZoomFactor = newZoom;

                // raise event
                if (this.MouseWheelScrolled != null)
                {
                    // Only the zoom branch raises MouseWheelScrolled; plain scrolling does not
                    // raise it.
                    this.MouseWheelScrolled(this, new EventArgs());
                }

                // True tells the filter that the wheel message was consumed.
                return true;
            }
            else
            {
                // With one bar visible the wheel drives that bar, and with both visible it drives
                // the vertical bar. With neither visible, scroll stays null and the method returns
                // false.
                if (this.scrollHorizontal.Visible && !scrollVertical.Visible)
                    scroll = scrollHorizontal;
                else if (!scrollHorizontal.Visible && this.scrollVertical.Visible)
                    scroll = scrollVertical;
                else if (scrollHorizontal.Visible && scrollVertical.Visible)
                    scroll = scrollVertical;
            }

            if (scroll != null)
            {
                // Subtracts the raw delta, so a notch away from the user (+120) moves the bar 120
                // units toward its start. The result is held between Minimum and Maximum -
                // LargeChange, the highest value that keeps a full page visible. Example: Value
                // 50, Delta -120, Maximum 1000, LargeChange 400 gives 170, and a result of 650
                // would be cut to 600.
                int newValue = scroll.Value - e.Delta;
                if (newValue < scroll.Minimum)
                    newValue = scroll.Minimum;
                if (newValue > (scroll.Maximum - scroll.LargeChange))
                    newValue = scroll.Maximum - scroll.LargeChange;

                if (scroll.Visible)
                {
                    // Setting Value raises ValueChanged, and ScrollValueChanged then pans the
                    // image unless dragging or ignoreScrollEvents is set.
                    scroll.Value = newValue;
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Created and registered in the constructor and removed in Dispose; it holds a reference
        /// back to this control.
        /// </summary>
        private MouseMessageFilter eventPreFilter;

        #region Quick MouseMessageFilter
        /// <summary>
        /// Sees every message taken from the thread's message queue before dispatch, which lets
        /// wheel messages for the window under the cursor reach this control even when it does not
        /// have focus.
        /// </summary>
        private class MouseMessageFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_MOUSEMOVE = 0x0200;
            private const int WM_MOUSEWHEEL = 0x020a;
            /// <summary>
            /// The control whose wheel handling this filter feeds; PreFilterMessage casts it back
            /// to ScrollableDisplayableImageControl.
            /// </summary>
            private Control parent;

            public MouseMessageFilter(Control ctrl)
            {
                parent = ctrl;
            }

            /// <summary>
            /// Returns true only when RaiseMouseWheelEvent handled the turn, which stops further
            /// dispatch of that message.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                // make sure we still have a valid parent
                if (parent == null || parent.Parent == null) return false;

                // make sure we are visible
                if (!parent.Parent.Visible || !parent.Enabled) return false;

                // are we in the correct window
                if (m.Msg == WM_MOUSEWHEEL
                    && parent.Handle == NativeMethods.GetWindowUnderCursor())
                {
                    // For WM_MOUSEWHEEL the LParam holds the screen position, x in the low word
                    // and y in the high word; the short cast keeps x signed, so positions on a
                    // monitor left of the primary one stay negative.
                    int x = (short)(m.LParam.ToInt32() & 0xffff);
                    int y = m.LParam.ToInt32() >> 16;

                    // are we in the correct window
                    Point topLeft = parent.PointToScreen(Point.Empty);
                    // Tests the pointer against the control's screen rectangle, with the right and
                    // bottom edges included.
                    if (x >= topLeft.X && y >= topLeft.Y
                        && x <= topLeft.X + parent.Width
                        && y <= topLeft.Y + parent.Height)
                    {
                        // raise event
                        int delta;
                        // delta data is HIWORD of wParam
                        if (RegistryAccess.IsPlatform64Bits)
                            delta = (int)m.WParam.ToInt64() >> 16;
                        else
                            delta = m.WParam.ToInt32() >> 16;
                        // The new arguments carry screen coordinates, which RaiseMouseWheelEvent
                        // turns into client coordinates; the delta comes from the high word of
                        // WParam, and an arithmetic shift keeps its sign.
                        MouseEventArgs args = new MouseEventArgs(MouseButtons.None,
                            0, x, y, delta);
                        // The cast relies on the filter having been built with this control type,
                        // as the constructor does.
                        return ((ScrollableDisplayableImageControl)parent).RaiseMouseWheelEvent(args);
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Carries the requested zoom factor and the control's current size to RequestControlSize
        /// handlers; a handler may replace NewSize, and SetZoom then assigns it to the control's
        /// Size.
        /// </summary>
        public class RequestControlSizeEventArgs : EventArgs
        {
            public float NewFactor;
            public Size NewSize;

            public RequestControlSizeEventArgs(float newFactor, Size newSize)
            {
                NewFactor = newFactor;
                NewSize = newSize;
            }
        }

        /// <summary>
        /// Signature for an event that fires when the control needs to be resized to insure proper
        /// scrolling
        /// </summary>
        /// <param name="e"></param>
        public delegate void RequestControlSizeEventHandler(object sender, RequestControlSizeEventArgs e);

        /// <summary>
        /// Initialize the scrollable display
        /// </summary>
        public ScrollableDisplayableImageControl()
        {
            // Written to the field, not the property, because the property setter touches the
            // scroll bars, which InitializeComponent has not created yet.
            allowScrolling = true;

            InitializeComponent();
            // The filter is added only after the bars exist, since wheel handling reads their
            // positions and visibility.
            eventPreFilter = new MouseMessageFilter(this);
            Application.AddMessageFilter(eventPreFilter);
            // Subscribing ScrollFromTouchPan here matches the enum default Scroll held in
            // touchPanBehaviour, so touch panning scrolls until TouchPanBehaviour is changed.
            TouchPanned += this.ScrollFromTouchPan;

            // Pinch zoom multiplies the current zoom by the gesture factor; for example zoom 2.0
            // with factor 1.5 requests 3.0, clamped to the limits before it is assigned.
            TouchZoomEventHandler delZoom = new TouchZoomEventHandler((object sender, TouchZoomEventArgs args) =>
            {
                // adjust the zoom by the factor
                float newZoom = ZoomFactor * (float)args.Factor;
                if (newZoom < MinimumZoomFactor)
                    newZoom = MinimumZoomFactor;
                else if (newZoom > MaximumZoomFactor)
                    newZoom = MaximumZoomFactor;
                ZoomFactor = newZoom;
            });
            TouchZoomed += delZoom;
        }

        #region Windows Form Designer generated code
        private KScrollBar scrollHorizontal;
        private KScrollBar scrollVertical;
        private System.Windows.Forms.Panel pnlCorner;
        private Label lblFactor;
        /// <summary>
        /// Checked on mouse down and on every drag step; turning it off during a drag ends that
        /// drag on the next move.
        /// </summary>
        private bool allowDragging;
        /// <summary>
        /// True from an allowed mouse down until mouse up, or while a touch scroll gesture runs;
        /// while set, ScrollValueChanged does not pan, because HandleDragging pans itself.
        /// </summary>
        private bool dragging;
        private bool allowScrolling;
        private bool touchPanning;
        private TouchPanBehaviourType touchPanBehaviour;
        /// <summary>
        /// Pointer position at mouse down; later moves are measured from it.
        /// </summary>
        private System.Drawing.Point dragPoint;
        /// <summary>
        /// Pixel offsets of the image at mouse down, used as the base that the pointer's movement
        /// is subtracted from.
        /// </summary>
        private int dragImageX;
        private int dragImageY;
        /// <summary>
        /// Set while code writes bar values in UpdateScrollbars, PanTo and SetZoom, so the
        /// ValueChanged handler does not pan in the middle of those changes.
        /// </summary>
        private bool ignoreScrollEvents;
        /// <summary>
        /// When true, SetZoom leaves the scroll ranges alone and the caller must call
        /// UpdateScrollbars afterwards.
        /// </summary>
        private bool manualScrollbarRefreshOnZoom;

        /// <summary>
        /// Initialize the components of the control
        /// </summary>
        private void InitializeComponent()
        {
            this.scrollHorizontal = new KScrollBar();
            this.scrollVertical = new KScrollBar();
            this.pnlCorner = new System.Windows.Forms.Panel();
            this.lblFactor = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // scrollHorizontal
            // 
            this.scrollHorizontal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.scrollHorizontal.Location = new System.Drawing.Point(0, 321);
            this.scrollHorizontal.Name = "scrollHorizontal";
            this.scrollHorizontal.Size = new System.Drawing.Size(473, 15);
            this.scrollHorizontal.TabIndex = 5;
            this.scrollHorizontal.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
            this.scrollHorizontal.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollScrolled);
            this.scrollHorizontal.Orientation = EScrollbarOrientation.Horizontal;
            // 
            // scrollVertical
            // 
            this.scrollVertical.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.scrollVertical.Location = new System.Drawing.Point(473, 0);
            this.scrollVertical.Name = "scrollVertical";
            this.scrollVertical.Size = new System.Drawing.Size(15, 321);
            this.scrollVertical.TabIndex = 4;
            this.scrollVertical.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
            this.scrollVertical.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollScrolled);
            // 
            // pnlCorner
            // 
            this.pnlCorner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCorner.Location = new System.Drawing.Point(473, 321);
            this.pnlCorner.Name = "pnlCorner";
            this.pnlCorner.Size = new System.Drawing.Size(15, 15);
            this.pnlCorner.TabIndex = 7;
            //
            // Controls
            //
            this.Controls.Add(this.pnlCorner);
            this.Controls.Add(this.scrollHorizontal);
            this.Controls.Add(this.scrollVertical);
            //
            // Scrollable Displayable Image Control
            //
            this.ForeColor = Color.FromArgb(255, 255, 192);
            this.Name = "ScrollableDisplayableImageControl2";
            this.Size = new System.Drawing.Size(488, 336);
            this.ImageMouseMove += new System.Windows.Forms.MouseEventHandler(this.TranslateImageMouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TranslateImageMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TranslateImageMouseUp);
            this.SizeChanged += new System.EventHandler(this.ControlSizeChanged);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Refresh the Scroll-bar regardless of automatic scroll-bar refresh on zoom
        /// setting
        /// </summary>
        public void UpdateScrollbars()
        {
            // Rebuilds the scroll ranges with ValueChanged panning turned off, then pans once so
            // the image and the bars agree.
            try
            {
                ignoreScrollEvents = true;
                SetScrollValues(false);
            }
            finally
            {
                ignoreScrollEvents = false;
            }
            // The offsets are read after the ranges have changed; PanTo clamps them to what the
            // new ranges can reach.
            PanTo(ScrollHorizontalValue, ScrollVerticalValue);
        }

        /// <summary>
        /// Is the horizontal scrollbar visible
        /// </summary>
        public bool HasHorizontalScrollbar
        {
            get { return scrollHorizontal.Visible; }
        }

        /// <summary>
        /// Is the vertical scroll-bar visible
        /// </summary>
        public bool HasVerticalScrollbar
        {
            get { return scrollVertical.Visible; }
        }

        /// <summary>
        /// Return a reference to the vertical scrollbar
        /// </summary>
        public KScrollBar VerticalScrollbar
        {
            get { return scrollVertical; }
        }

        /// <summary>
        /// Return a reference to the horizontal scrollbar
        /// </summary>
        public KScrollBar HorizontalScrollbar
        {
            get { return scrollHorizontal; }
        }

        /// <summary>
        /// When true and the control has no border, SetScrollValues and DrawingMargins place the
        /// bars against the edge of the scaled image rather than the edge of the control.
        /// </summary>
        public bool ShowScrollbarsAtTheEdgeOfImage { get; set; }

        /// <summary>
        /// Get set the zoom factor
        /// </summary>
        public override float ZoomFactor
        {
            get
            {
                return base.ZoomFactor;
            }
            set
            {
                // Changes under 0.001 return at once, so there is no zoom work and no
                // PropertyChanged for values that are nearly equal.
                if (Math.Abs(ZoomFactor - value) < .001)
                    return;

                // SetZoom moves to the UI thread when needed, clamps the factor and keeps the view
                // centred.
                SetZoom(value);

                MiscUtils.TraceMsg("Setting Zoom to {0}", value);
                // raise changed event
                this.OnPropertyChanged(new PropertyChangedEventArgs("ZoomFactor"));
            }
        }

        public override bool Focused
        {
            get
            {
                // The control also counts as focused while either of its scroll bars has focus.
                return base.Focused || scrollHorizontal.Focused || scrollVertical.Focused;
            }
        }

        /// <summary>
        /// Can the user drag the preview to pan around
        /// </summary>
        public bool AllowDragging
        {
            get { return allowDragging; }
            set { allowDragging = value; }
        }

        /// <summary>
        /// Should we respond to scroll wheels
        /// </summary>
        public bool AllowScrolling
        {
            get { return allowScrolling; }
            set
            {
                // The bars' own wheel handling is switched along with this control's, so turning
                // scrolling off also stops wheel input over the bars.
                allowScrolling = value;
                scrollHorizontal.AllowMouseWheelEvents = value;
                scrollVertical.AllowMouseWheelEvents = value;
            }
        }

        public enum TouchPanBehaviourType
        {
            Scroll,
            MouseDrag
        };

        /// <summary>
        /// Specifies behaviour when the a finger is swiped across the image when zoomed in
        /// with multi-touch enabled.
        /// </summary>
        public TouchPanBehaviourType TouchPanBehaviour
        {
            get { return this.touchPanBehaviour; }
            set
            {
                touchPanBehaviour = value;
                // The other behaviour's handler is removed before this one is added, and pan
                // inertia is turned off for the drag mode and on for the scroll mode.
                if (value == TouchPanBehaviourType.MouseDrag)
                {
                    // simulate mouse dragging
                    TouchPanned -= ScrollFromTouchPan;
                    TouchPanned += SimulateMouseDragFromTouchPan;

                    // Implement our own form of panning inertia
                    this.AllowPanInertia = false;
                }
                else
                {
                    // use built-in scroll functionality
                    TouchPanned -= SimulateMouseDragFromTouchPan;
                    TouchPanned += ScrollFromTouchPan;

                    // utilize built-in panning intertia when scrolling
                    this.AllowPanInertia = true;
                }
            }
        }

        public DisplayableImageControl DisplayImage
        {
            // Returns the control itself, typed as its base class.
            get { return this; }
        }

        /// <summary>
        /// Hidden from designer serialization, so designer code never writes this property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ManualScrollbarRefreshOnZoom
        {
            get { return manualScrollbarRefreshOnZoom; }
            set
            {
                manualScrollbarRefreshOnZoom = value;
                // Turning manual refresh off rebuilds the scroll ranges at once, to catch up with
                // zoom changes made while it was on.
                if (!manualScrollbarRefreshOnZoom)
                    SetScrollValues(false);
            }
        }

        #region Viewport Computation
        /// <summary>
        /// Return the viewing range
        /// </summary>
        public Rectangle ViewPort
        {
            get
            {
                // Returns the visible area in image pixels. Scroll offsets and the client size are
                // in zoomed pixels, so each is divided by ZoomFactor and rounded with +0.5.
                // Example: horizontal offset 300, zoom 2 and viewing width 400 give x 150 and
                // width 200.
                return new Rectangle(scrollHorizontal.Visible ? (int)(ScrollHorizontalValue / ZoomFactor + .5f) : 0,
                    scrollVertical.Visible ? (int)(ScrollVerticalValue / ZoomFactor + .5f) : 0,
                    (int)(ClientImageWidth / ZoomFactor + .5f),
                    (int)(ClientImageHeight / ZoomFactor + .5f)
                    );
            }
        }
        #endregion

        #region Drawing Implementation

        /// <summary>
        /// Compute the drawing margins for the control
        /// </summary>
        protected override Padding DrawingMargins
        {
            get
            {
                // When bars sit at the image edge, each axis leaves half its spare space as
                // margin, and room for a bar is kept only when that margin is thinner than the
                // bar; otherwise the bar fits inside the margin. Example: Width 500 and scaled
                // width 480 give horizMargins 10, so a visible vertical bar 15 thick takes a right
                // margin of 15.
                if (!HasBorder && ShowScrollbarsAtTheEdgeOfImage)
                {
                    int vertMargins = (Height - (Photo != null ? this.DisplayImage.ScaledSize.Height : 0)) / 2;
                    int horizMargins = (Width - (Photo != null ? this.DisplayImage.ScaledSize.Width : 0)) / 2;
                    int realVert = scrollVertical.Visible ? horizMargins < scrollVertical.Thickness ? scrollVertical.Thickness : 0 : 0;
                    int realHoriz = scrollHorizontal.Visible ? vertMargins < scrollHorizontal.Thickness ? scrollHorizontal.Thickness : 0 : 0;
                    return new Padding(0, 0, realVert, realHoriz);
                }
                // Without a border, each visible bar takes its thickness less one pixel on the
                // right or bottom.
                if (!HasBorder)
                    return new Padding(0, 0,
                        scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                        scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
                // With a border, the right margin is the full control width when scrolling is
                // allowed and zero otherwise.
                return new Padding(0, 0,
                    AllowScrolling ? this.Width : 0,
                    0);
            }
        }

        /// <summary>
        /// Compute the non-scrollbar borders
        /// </summary>
        protected Padding BorderBounds
        {
            get
            {
                // Used by ScrollFromTouchPan to decide whether a touch lies in the image area; in
                // both cases each visible bar takes its thickness less one pixel.
                if (!HasBorder)
                    return new Padding(0, 0,
                        scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                        scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
                return new Padding(0, 0,
                    scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                    scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
            }
        }
        #endregion

        #region Public & Private Events/Properties

        /// <summary>
        /// Set & Refresh the preview
        /// </summary>
        /// <param name="photoImage"></param>
        public override void SetPhotoImage(PhotoImage photoImage)
        {
            // make sure we are on the same thread as the control
            if (InvokeRequired)
            {
                // Invoke runs the call synchronously on the UI thread, and the return keeps the
                // body from running a second time on the caller's thread.
                this.Invoke(new SetPhotoHandler(SetPhotoImage), new object[] { photoImage });
                return;
            }

            // Bar positions are reset when the photo is cleared, set for the first time or
            // replaced by one of a different size; a replacement of the same size keeps the
            // current scroll position.
            if (photoImage == null || Photo == null || photoImage.Size != Photo.Size)
            {
                scrollHorizontal.Value = 0;
                scrollVertical.Value = 0;
            }
            base.SetPhotoImage(photoImage);

            // The scroll ranges are rebuilt after the base class stores the photo, because they
            // depend on the image's width and height.
            SetScrollValues(false);
        }

        /// <summary>
        /// Handle a scroll change 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Handles wheel events that reach the control in the normal way, whose coordinates are
            // already client coordinates. Zoom and scroll follow the same rules as
            // RaiseMouseWheelEvent, but this path raises no MouseWheelScrolled and reports no
            // result.
            if (!allowScrolling || e.X < 0 || e.X >= scrollVertical.Left
                || e.Y < 0 || e.Y >= scrollHorizontal.Top)
                return;

            // The base handler runs only for wheel turns inside the image area.
            base.OnMouseWheel(e);

            KScrollBar scroll = null;
            if (Control.ModifierKeys == Keys.Control)
            {
                Int32 charsToScroll = SystemInformation.MouseWheelScrollLines;

                float factor = 1.0F;
                for (int i = 0; i < Math.Abs(e.Delta / 120); i++)
                {
                    factor *= e.Delta < 0 ? 1.1F : .9F;
                }

                float newZoom = ZoomFactor / factor;
                if (newZoom < MinimumZoomFactor)
                    newZoom = MinimumZoomFactor;
                else if (newZoom > MaximumZoomFactor)
                    newZoom = MaximumZoomFactor;
                ZoomFactor = newZoom;
            }
            else
            {
                if (this.scrollHorizontal.Visible && !scrollVertical.Visible)
                    scroll = scrollHorizontal;
                else if (!scrollHorizontal.Visible && this.scrollVertical.Visible)
                    scroll = scrollVertical;
                else if (scrollHorizontal.Visible && scrollVertical.Visible)
                    scroll = scrollVertical;
            }

            if (scroll != null)
            {
                int newValue = scroll.Value - e.Delta;
                if (newValue < scroll.Minimum)
                    newValue = scroll.Minimum;
                if (newValue > (scroll.Maximum - scroll.LargeChange))
                    newValue = scroll.Maximum - scroll.LargeChange;

                if (scroll.Visible)
                {
                    scroll.Value = newValue;
                }
            }
        }

        /// <summary>
        /// Handle the case of the mouse down being pressed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The base handler runs first, so MouseDown subscribers, including
            // TranslateImageMouseDown, run even when dragging is off.
            base.OnMouseDown(e);

            if (!AllowDragging)
                return;

            // The anchor point and the starting offsets are captured together, and OnMouseMove
            // measures every drag step against them.
            dragging = true;
            dragPoint = new Point(e.X, e.Y);
            dragImageX = ScrollHorizontalValue;
            dragImageY = ScrollVerticalValue;

            MiscUtils.TraceMsg("Point is: {0}", dragPoint);
            MiscUtils.TraceMsg("Horiz: {0}  Vert: {1}", ScrollHorizontalValue, ScrollVerticalValue);
        }


        /// <summary>
        /// Manage the dragging course 
        /// </summary>
        /// <param name="newX"></param>
        /// <param name="newY"></param>
        private void HandleDragging(int newX, int newY)
        {
            // Clamps the requested offsets to the range from each bar's Minimum to the image size
            // less the viewing area, then writes them only to enabled bars.
            if (!AllowDragging)
            {
                dragging = false;
                return;
            }

            if (newX > this.ScrollHorizontalMaximum)
                newX = ScrollHorizontalMaximum;
            else if (newX < scrollHorizontal.Minimum)
                newX = scrollHorizontal.Minimum;
            if (newY > ScrollVerticalMaximum)
                newY = ScrollVerticalMaximum;
            else if (newY < scrollVertical.Minimum)
                newY = scrollVertical.Minimum;

            // Setting the values raises ValueChanged, but while dragging is set ScrollValueChanged
            // skips its pan and the explicit PanToImpl below does the work.
            if (scrollHorizontal.Enabled)
                ScrollHorizontalValue = newX;
            if (scrollVertical.Enabled)
                ScrollVerticalValue = newY;
            MiscUtils.TraceMsg("Horiz: {0}  Vert: {1}", ScrollHorizontalValue, ScrollVerticalValue);
            // Pans using the values read back from the bars, so the image follows any rounding in
            // the value mapping.
            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }


        /// <summary>
        /// Handle the case of the mouse being moved
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (dragging)
            {
                // The offset moves against the pointer: dragging 30 pixels to the right from
                // dragImageX 200 gives 170, which shows content further left, as if the image were
                // being pulled.
                int x = dragImageX - (e.X - dragPoint.X);
                int y = dragImageY - (e.Y - dragPoint.Y);

                HandleDragging(x, y);
            }
        }


        /// <summary>
        /// Handle the case of the mouse button being lifted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Clears the drag state whether or not dragging was allowed.
            dragging = false;
        }
        #endregion

        #region Public Events
        /// <summary>
        /// These events hide base events of the same names and are raised by the Translate handlers
        /// with coordinates converted by Screen2Pixel.
        /// </summary>
        public new event MouseEventHandler ImageAbsoluteMouseMove = null;
        public new event MouseEventHandler ImageAbsoluteMouseDown = null;
        public new event MouseEventHandler ImageAbsoluteMouseUp = null;
        public new event TouchPanEventHandler ImageAbsoluteTouchPan = null;

        /// <summary>
        /// Subscriptions go straight to MouseDown, so these handlers get untranslated control
        /// coordinates.
        /// </summary>
        public new event MouseEventHandler ImageMouseDown
        {
            add { base.MouseDown += value; }
            remove { base.MouseDown -= value; }
        }

        public new event MouseEventHandler ImageMouseUp
        {
            add { base.MouseUp += value; }
            remove { base.MouseUp -= value; }
        }


        /// <summary>
        /// Hides the base event; OnPropertyChanged raises this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// A handler may set NewSize on the arguments, and SetZoom reads it back after this call
        /// returns.
        /// </summary>
        protected void OnRequestControlSize(RequestControlSizeEventArgs e)
        {
            if (RequestControlSize != null)
                RequestControlSize(this, e);
        }
        #endregion

        #region Scroll-Bar Events
        /// <summary>
        /// Handle the a scroll bar being scrolled by the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollScrolled(object sender, ScrollEventArgs e)
        {
            // Runs on direct interaction with a bar and pans whatever the drag and ignore flags
            // are; SetScrollbarPosition detaches it while it sets values.
            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }


        /// <summary>
        /// Handle a change in the scroll bar value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollValueChanged(object sender, EventArgs e)
        {
            // ValueChanged also fires for values set by code, so the flags keep drags and
            // code-driven changes from panning twice.
            if (!dragging && !ignoreScrollEvents)
                PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }
        #endregion

        /// <summary>
        /// Handle the case of the control being resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlSizeChanged(object sender, EventArgs e)
        {
            // HasBorder is passed as resizeEvent: with a border, SetScrollValues leaves bar sizes
            // alone and repaints, and UpdateScrollsWithBorder lays the bars out; without one,
            // SetScrollValues sizes the bars itself.
            SetScrollValues(this.HasBorder);
            UpdateScrollsWithBorder(false);
        }

        /// <summary>
        /// Update the scrolls to take the border into account
        /// </summary>
        public void UpdateScrollsWithBorder(bool refresh)
        {
            // Applies only to bordered controls and fits the bars inside the border next to the
            // image bounds.
            if (!HasBorder)
                return;
            if (scrollVertical.Visible && !scrollHorizontal.Visible)
            {
                // A lone vertical bar aligns with the right edge of the image bounds, spans the
                // height inside the borders, and moves back inside the control if it would stick
                // out on the right.
                scrollVertical.Left = imageBounds.Left + imageBounds.Width - this.scrollVertical.Width - BorderWidth;
                scrollVertical.Top = this.BorderWidth;
                scrollVertical.Height = Height - 2 * BorderWidth;
                if (scrollVertical.Right > Width)
                    scrollVertical.Left = Width - scrollVertical.Width;
            }
            else if (!scrollVertical.Visible && scrollHorizontal.Visible)
            {
                // A lone horizontal bar aligns with the bottom of the image bounds, spans the
                // width inside the borders, and moves back up if it would pass the bottom edge.
                scrollHorizontal.Top = imageBounds.Top + imageBounds.Height - scrollHorizontal.Height - BorderWidth;
                scrollHorizontal.Left = this.BorderWidth;
                scrollHorizontal.Width = Width - 2 * BorderWidth;
                if (scrollHorizontal.Bottom > Height)
                    scrollHorizontal.Top = Height - scrollHorizontal.Height;
            }
            else if (scrollVertical.Visible && scrollHorizontal.Visible)
            {
                // With both bars visible, top is the image's top offset when it is centred
                // vertically. When DpiRatioX is above 1.001 the bars are shortened by 2 pixels,
                // the corner panel moves in by 4, and the horizontal bar's top comes from the
                // image bounds rather than the control height.
                int top = CenterImageVertical ? imageBounds.Top : 0;
                scrollVertical.Left = Width - scrollVertical.Width - BorderWidth - imageBounds.Left;
                scrollVertical.Top = BorderWidth + top;
                scrollVertical.Height = Height - 2 * BorderWidth - scrollVertical.Thickness - 2 * top - ((GraphicsUtils.DpiRatioX > 1.001f) ? 2 : 0);
                scrollHorizontal.Top = GraphicsUtils.DpiRatioX > 1.001f ? top + imageBounds.Height - scrollHorizontal.Height - BorderWidth
                                        : top + Height - scrollHorizontal.Height - BorderWidth;
                scrollHorizontal.Left = BorderWidth + imageBounds.Left;
                scrollHorizontal.Width = Width - 2 * BorderWidth - scrollHorizontal.Thickness - 2 * imageBounds.Left - ((GraphicsUtils.DpiRatioX > 1.001f) ? 2 : 0);
                pnlCorner.Left = Width - scrollVertical.Thickness - BorderWidth - imageBounds.Left - (GraphicsUtils.DpiRatioX > 1.001f ? 4 : 0);
                pnlCorner.Top = Height - scrollHorizontal.Thickness - BorderWidth - top - (GraphicsUtils.DpiRatioX > 1.001f ? 4 : 0);
            }
            // Sets the base class's forceRefresh flag before repainting.
            if (refresh)
            {
                forceRefresh = true;
                Refresh();
            }
        }

        /// <summary>
        /// Handle translation of client mouse coordinates relative to the image rather than
        /// the border area.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="sender"></param>
        /// <param name="me"></param>
        private void TranslateMouseEvent(MouseEventHandler evt, object sender,
            MouseEventArgs me)
        {
            // Converts the client point with Screen2Pixel and keeps button, clicks and delta, so
            // subscribers see image-relative positions.
            Point p = Screen2Pixel(new Point(me.X, me.Y));
            MouseEventArgs me2 = new MouseEventArgs(me.Button,
                me.Clicks, p.X, p.Y, me.Delta);
            if (evt != null)
                evt(sender, me2);
        }

        private void TranslateImageMouseMove(object sender, MouseEventArgs e)
        {
            // Writes every translated move to the console before raising ImageAbsoluteMouseMove.
            Console.WriteLine("TranslateMouseMove: {0},{1}", e.X, e.Y);
            TranslateMouseEvent(this.ImageAbsoluteMouseMove, sender, e);
        }

        private void TranslateImageMouseUp(object sender, MouseEventArgs e)
        {
            TranslateMouseEvent(this.ImageAbsoluteMouseUp, sender, e);
        }

        private void TranslateImageMouseDown(object sender, MouseEventArgs e)
        {
            TranslateMouseEvent(this.ImageAbsoluteMouseDown, sender, e);
        }

        private void TranslateImagePan(object sender, TouchPanEventArgs e)
        {
            // Converts only the touch position; the offset, two-finger flag and finished flag pass
            // through unchanged.
            Point p = Screen2Pixel(new Point(e.NewPosition.X, e.NewPosition.Y));
            TouchPanEventArgs e2 = new TouchPanEventArgs(p, e.Offset, e.TwoFinger, e.GestureFinished);
            if (ImageAbsoluteTouchPan != null)
                ImageAbsoluteTouchPan(sender, e2);
        }

        private void ScrollFromTouchPan(object sender, TouchPanEventArgs args)
        {
            // Pans only when the touch lies inside the image area, excluding the bars and a
            // 2-pixel strip at the right and bottom. The gesture offset is subtracted from the
            // bars' current values, and dragging stays set until the gesture finishes, so
            // ValueChanged does not pan a second time.
            if (args.NewPosition.X >= this.BorderBounds.Left && args.NewPosition.X <= this.Width - this.BorderBounds.Right - 2 &&
                args.NewPosition.Y >= this.BorderBounds.Top && args.NewPosition.Y <= this.Height - this.BorderBounds.Bottom - 2)
            {
                if (!dragging)
                    dragPoint = args.StartPosition;

                HandleDragging(scrollHorizontal.Value - args.Offset.X, scrollVertical.Value - args.Offset.Y);
                if (args.GestureFinished)
                    dragging = false;
                else
                    dragging = true;
            }
        }

        private void SimulateMouseDragFromTouchPan(object sender, TouchPanEventArgs args)
        {
            // Turns a pan gesture into mouse events with the left button: the first event of a
            // gesture sends a mouse down, every event sends a move, and a finished gesture sends a
            // mouse up.
            var mouseArgs = new MouseEventArgs(MouseButtons.Left, 0, args.NewPosition.X, args.NewPosition.Y, 0);

            // touchPanning records that the mouse down for the current gesture has been sent.
            if (!touchPanning)
            {
                touchPanning = true;
                OnMouseDown(mouseArgs);
            }

            OnMouseMove(mouseArgs);

            // if the gesture is finished, reset the touch panning to trigger a
            // mouse down event on the next gesture
            if (args.GestureFinished)
            {
                // Cleared before the mouse up, so the next gesture starts with a fresh mouse down.
                touchPanning = false;
                OnMouseUp(mouseArgs);
            }
        }

        /// <summary>
        /// Return size of the image
        /// </summary>
        private int ClientImageWidth
        {
            get
            {
                // The viewing width is the client width less a visible vertical bar and never goes
                // below zero.
                int width = ClientSize.Width - (scrollVertical.Visible ? scrollVertical.Width : 0);
                return width > 0 ? width : 0;
            }
        }

        /// <summary>
        /// Return the width & height of the image viewing area
        /// </summary>
        private int ClientImageHeight
        {
            get
            {
                // The viewing height is the client height less a visible horizontal bar and never
                // goes below zero.
                int height = ClientSize.Height - (scrollHorizontal.Visible ? scrollHorizontal.Height : 0);
                return height > 0 ? height : 0;
            }
        }

        /// <summary>
        /// Return the width & height of the image within the borders of the control
        /// </summary>
        public Size ClientImageSize
        {
            get
            {
                // Along an axis whose bar is visible this uses the viewing area; otherwise it uses
                // the photo's size plus a border on each side, so Photo must be set whenever a bar
                // is hidden.
                return new Size(this.HasHorizontalScrollbar ? ClientImageWidth : this.Photo.Width + 2 * BorderWidth,
                    this.HasVerticalScrollbar ? ClientImageHeight : Photo.Height + 2 * BorderWidth);
            }
        }

        /// <summary>
        /// Compute the horiz. scrollbar value
        /// </summary>
        private int ScrollHorizontalValue
        {
            get
            {
                // Maps the bar's range 0..Maximum-LargeChange onto pixel offsets
                // 0..ImageWidth-ClientImageWidth. Because SetHorizontalScrollValue sets Maximum to
                // the image width and LargeChange to the viewing width, the scale is usually 1.
                // Example: image 1000, view 400 and value 300 give 300*600/600 = 300.
                if (!scrollHorizontal.Visible) return 0;

                if (this.ClientImageWidth <= this.ImageWidth)
                {
                    return (int)((float)scrollHorizontal.Value * (float)(this.ImageWidth - ClientImageWidth) / (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // The inverse mapping; when the image fits the view, the bar is put back at 0.
                if (ClientImageWidth <= this.ImageWidth)
                    scrollHorizontal.Value = (int)((float)value / (this.ImageWidth - ClientImageWidth)
                        * (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
                else
                    scrollHorizontal.Value = 0;
            }
        }

        /// <summary>
        /// Compute the horiz. scrollbar max value based upon the size of the image & the client window
        /// </summary>
        private int ScrollHorizontalMaximum
        {
            // The highest horizontal offset; it is negative when the image is narrower than the
            // viewing area.
            get { return this.ImageWidth - this.ClientImageWidth; }
        }

        /// <summary>
        /// Compute the vertical scrollbar value
        /// </summary>
        private int ScrollVerticalValue
        {
            get
            {
                // A hidden bar always reports offset 0, whatever value it holds.
                if (!scrollVertical.Visible) return 0;

                if (ClientImageHeight <= ImageHeight)
                {
                    // Same linear mapping as the horizontal case, using heights.
                    return (int)(((float)scrollVertical.Value * (ImageHeight - ClientImageHeight)) /
                        ((float)(scrollVertical.Maximum - scrollVertical.LargeChange)));
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // The inverse mapping; when the image fits the view, the bar is put back at 0.
                if (ClientImageHeight <= this.ImageHeight)
                    scrollVertical.Value = (int)(((float)value / (this.ImageHeight - ClientImageHeight)) *
                        (scrollVertical.Maximum - scrollVertical.LargeChange));
                else
                    scrollVertical.Value = 0;
            }
        }

        /// <summary>
        /// Compute the vertical scroll maximum value
        /// </summary>
        private int ScrollVerticalMaximum
        {
            // The highest vertical offset; it is negative when the image is shorter than the
            // viewing area.
            get { return this.ImageHeight - this.ClientImageHeight; }
        }

        /// <summary>
        /// Pan to a new location within image
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void PanTo(int x, int y)
        {
            // With ValueChanged panning turned off, this pans to the requested point, then clamps
            // and syncs the bars, which pans again to the clamped position.
            try
            {
                ignoreScrollEvents = true;
                PanToImpl(x, y);

                SetScrollbarPosition(x, y);
            }
            finally
            {
                ignoreScrollEvents = false;
            }
        }

        private void SetScrollbarPosition(int x, int y)
        {
            // Clamps to offsets the bars can reach before writing them.
            if (x > this.ScrollHorizontalMaximum)
                x = ScrollHorizontalMaximum;
            else if (x < scrollHorizontal.Minimum)
                x = scrollHorizontal.Minimum;
            if (y > ScrollVerticalMaximum)
                y = ScrollVerticalMaximum;
            else if (y < scrollVertical.Minimum)
                y = scrollVertical.Minimum;

            // if we set the scroll values directly, then we don't need to call SetNewImagePosition
            scrollHorizontal.Scroll -= new ScrollEventHandler(ScrollScrolled);
            scrollVertical.Scroll -= new ScrollEventHandler(ScrollScrolled);

            // Disabled bars keep their values, so a fitting axis stays at 0.
            if (scrollHorizontal.Enabled)
                ScrollHorizontalValue = x;
            if (scrollVertical.Enabled)
                ScrollVerticalValue = y;

            // Pans from the values read back, so the final position reflects clamping and
            // rounding.
            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);

            // Reattached so later user scrolling pans the image again.
            scrollHorizontal.Scroll += new ScrollEventHandler(ScrollScrolled);
            scrollVertical.Scroll += new ScrollEventHandler(ScrollScrolled);
        }

        /// <summary>
        /// Update the view
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void PanToImpl(int x, int y)
        {
            // Every pan in this class ends here, in the base class's SetNewImagePosition.
            SetNewImagePosition(x, y);
        }


        private void SetHorizontalScrollValue()
        {
            // adjust the horizontal scroll
            if (Photo != null && ClientImageWidth > 0 && ClientImageHeight > 0)
            {
                MiscUtils.TraceMsg("ImageWidth={0}, ClientWidth={1}", ImageWidth, ClientImageWidth);
                // Shows the bar only when the scaled image is wider than the viewing area. Maximum
                // equals the image width and LargeChange the viewing width, so bar values are
                // pixel offsets and the thumb shows the visible share. The cached
                // scrollHorizontalVisible flag is kept in step with Visible.
                if (ImageWidth > ClientImageWidth)
                {
                    scrollHorizontal.Maximum = ImageWidth;
                    scrollHorizontal.LargeChange = ClientImageWidth;
                    scrollHorizontal.Enabled = true;
                    scrollHorizontalVisible = scrollHorizontal.Visible = true;

                    // scroll the scroll-bar to the max value is not currently reachable
                    if (scrollHorizontal.Value + scrollHorizontal.LargeChange > scrollHorizontal.Maximum)
                        scrollHorizontal.Value = scrollHorizontal.Maximum - scrollHorizontal.LargeChange;
                }
                else
                {
                    // When the image fits, the bar is reset to the start before it is disabled and
                    // hidden.
                    scrollHorizontal.Value = 0;
                    scrollHorizontal.Enabled = false;
                    scrollHorizontalVisible = scrollHorizontal.Visible = false;
                }
            }
        }

        /// <summary>
        /// Center the photo in the scrollbars
        /// </summary>
        public void CenterPreviewInScrollbars()
        {
            // Halfway between 0 and the highest offset on each visible axis. Example: image height
            // 1200 and view 400 give 400. The assignments raise ValueChanged, which pans unless a
            // flag holds it back.
            if (scrollVertical != null && scrollVertical.Visible)
                ScrollVerticalValue = ScrollVerticalMaximum / 2;
            if (scrollHorizontal != null && scrollHorizontal.Visible)
                ScrollHorizontalValue = ScrollHorizontalMaximum / 2;
        }


        private void SetVerticalScrollValue()
        {
            // adjust the vertical scroll
            MiscUtils.TraceMsg("ImageHeight={0}, ClientHeight={1}", ImageHeight, ClientImageHeight);
            // The vertical counterpart of SetHorizontalScrollValue, with no check for a photo or
            // for a viewing area above zero; SetScrollValues makes those checks before calling it.
            if (ImageHeight > ClientImageHeight)
            {
                scrollVertical.Maximum = ImageHeight;
                scrollVertical.LargeChange = ClientImageHeight;
                scrollVertical.Enabled = true;
                scrollVerticalVisible = scrollVertical.Visible = true;

                // scroll the scroll-bar to the max value is not currently reachable
                if (scrollVertical.Value + scrollVertical.LargeChange > scrollVertical.Maximum)
                    scrollVertical.Value = scrollVertical.Maximum - scrollVertical.LargeChange;
            }
            else
            {
                scrollVertical.Value = 0;
                scrollVertical.Enabled = false;
                scrollVerticalVisible = scrollVertical.Visible = false;
            }
        }

        /// <summary>
        /// Get/Set the background color of the corner
        /// </summary>
        public Color CornerBackColor
        {
            // The corner panel fills the square where the two bars meet.
            get { return pnlCorner.BackColor; }
            set { pnlCorner.BackColor = value; }
        }

        /// <summary>
        /// Set the internal values for the scroll bars
        /// </summary>
        private void SetScrollValues(bool resizeEvent)
        {
            // While disableSetScrollValues is true the whole recalculation is skipped.
            if (disableSetScrollValues)
                return;
            // make sure we are running on the same thread as the control
            if (InvokeRequired)
            {
                // Invoke runs the call synchronously on the UI thread, and the return keeps the
                // body from running a second time on the caller's thread.
                this.Invoke(new SetScrollValuesHandler(SetScrollValues),
                    new object[] { resizeEvent });
                return;
            }

            // Does nothing without a photo or when the viewing area has collapsed to zero on
            // either axis.
            if (Photo != null && ClientImageWidth > 0 && ClientImageHeight > 0)
            {
                // scrollExpanded marks the first pass; on that pass, unless it comes from a
                // resize, a Graphics object is created for the window handle and disposed, and
                // each bar's thickness is assigned to itself.
                if (!scrollExpanded)
                {
                    if (!resizeEvent)
                    {
                        Graphics gdi = Graphics.FromHwnd(this.Handle);
                        gdi.Dispose();
                        scrollVertical.Width = scrollVertical.Width;
                        scrollHorizontal.Height = scrollHorizontal.Height;
                    }
                    scrollExpanded = true;
                }

                // When the image fits the full client area, ignoring bars, both bars are reset and
                // hidden first, so the checks below start with no space taken by bars.
                if (ImageHeight <= ClientSize.Height)
                {
                    if (ImageWidth <= ClientSize.Width)
                    {
                        scrollVertical.Value = 0;
                        scrollHorizontal.Value = 0;

                        scrollVertical.Enabled = scrollVertical.Visible = scrollVerticalVisible = false;
                        scrollHorizontal.Enabled = scrollHorizontal.Visible = scrollHorizontalVisible = false;
                    }
                }

                // Two passes are needed because showing one bar narrows the other axis's viewing
                // area. Example: client 500x400 and image 490x420: horizontal fits; vertical 420 >
                // 400 shows its bar and cuts the width to 485; the second horizontal pass finds
                // 490 > 485 and shows that bar, and the second vertical pass updates LargeChange.
                SetHorizontalScrollValue();
                SetVerticalScrollValue();
                SetHorizontalScrollValue();
                SetVerticalScrollValue();

                // When bars sit at the image edge and both are visible, they go to the control's
                // right and bottom edges. A single bar follows the scaled image, or moves to the
                // control edge when the centring margin is thinner than the bar. Example: Height
                // 400, scaled height 360, thickness 15, centred: margin 20 gives top 380.
                if (!HasBorder && ShowScrollbarsAtTheEdgeOfImage)
                {
                    if (scrollHorizontalVisible || scrollVerticalVisible)
                    {
                        if (scrollHorizontalVisible && scrollVerticalVisible)
                        {
                            this.scrollVertical.Left = this.Width - this.scrollVertical.Thickness;
                            this.scrollHorizontal.Top = this.Height - this.scrollHorizontal.Thickness;
                        }
                        else
                        {
                            if (scrollHorizontalVisible)
                            {
                                int top = this.DisplayImage.ScaledSize.Height;
                                if (CenterImageVertical)
                                {
                                    int vertMargins = (Height - this.DisplayImage.ScaledSize.Height) / 2;
                                    if (vertMargins < scrollHorizontal.Thickness)
                                        top = this.Height - scrollHorizontal.Thickness;
                                    else
                                        top += vertMargins;
                                }
                                this.scrollHorizontal.Top = top;
                            }
                            if (scrollVerticalVisible)
                            {
                                int left = this.DisplayImage.ScaledSize.Width;
                                if (CenterImageHorizontal)
                                {
                                    int horzMargins = (Width - this.DisplayImage.ScaledSize.Width) / 2;
                                    if (horzMargins < scrollVertical.Thickness)
                                        left = this.Width - scrollVertical.Thickness;
                                    else
                                        left += horzMargins;
                                }
                                scrollVertical.Left = left;
                            }
                        }
                    }
                }

                if (scrollHorizontalVisible && scrollVerticalVisible)
                {
                    // The corner is 15 pixels scaled by the DPI ratios; at a ratio of 1.5 it
                    // becomes 22 pixels, because 22.5 is truncated.
                    pnlCorner.Size = new Size((int)(15 * GraphicsUtils.DpiRatioX), (int)(15 * GraphicsUtils.DpiRatioY));
                    if (!resizeEvent)
                    {
                        // Outside a resize, each bar's length leaves room for the corner and, with
                        // a border, for a border on both sides; the corner sits where the bars
                        // end, pulled in by the same amount.
                        int additional = HasBorder ? 2 * BorderWidth : 0;
                        scrollVertical.Height = this.ClientSize.Height - this.pnlCorner.Height - additional;
                        scrollHorizontal.Width = this.ClientSize.Width - pnlCorner.Width - additional;
                        pnlCorner.Left = scrollHorizontal.Right - additional;
                        pnlCorner.Top = scrollVertical.Bottom - additional;
                    }
                    pnlCorner.Visible = true;
                }
                else
                {
                    pnlCorner.Visible = false;
                    // A single bar spans the full client width or height, except during a resize,
                    // when its size is left as it is.
                    if (scrollHorizontalVisible)
                    {
                        if (!resizeEvent)
                            scrollHorizontal.Width = this.ClientSize.Width;
                    }
                    else if (scrollVerticalVisible)
                    {
                        if (!resizeEvent)
                            scrollVertical.Height = this.ClientSize.Height;
                    }
                }

                if (resizeEvent)
                {
                    // The resize path sets the base class's forceRefresh flag and repaints at
                    // once.
                    forceRefresh = true;
                    Refresh();
                }
            }

        }

        /// <summary>
        /// When true, SetScrollValues returns at once and leaves the bars as they are.
        /// </summary>
        bool disableSetScrollValues = false;
        /// <summary>
        /// Cached visibility, written together with each bar's Visible and read when the bars are
        /// laid out.
        /// </summary>
        private bool scrollHorizontalVisible;
        private bool scrollVerticalVisible;
        /// <summary>
        /// Set on the first full pass of SetScrollValues so the one-time block there runs only
        /// once.
        /// </summary>
        private bool scrollExpanded;


        /// <summary>
        /// Handle cleanup
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Removes the application-wide filter so it no longer holds this control or sends
            // wheel messages to it after disposal.
            Application.RemoveMessageFilter(eventPreFilter);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Define handler that will be called in new thread
        /// </summary>
        /// <param name="image"></param>
        private delegate void SetPhotoHandler(PhotoImage image);

        private delegate void SetScrollValuesHandler(bool resizeEvent);

        /// <summary>
        /// Handler called on new thread
        /// </summary>
        /// <param name="factor"></param>
        private delegate void SetZoomHandler(float factor);

        /// <summary>
        /// Zooms about the centre of the view. It lets handlers resize the control, finds the
        /// visible centre in image pixels, works out the offset that keeps that centre at the new
        /// zoom and clamps it to the image. It then applies the zoom without a repaint, rebuilds
        /// the bars, positions the image and bars, and repaints once.
        /// </summary>
        private void SetZoom(float factor)
        {
            // make sure we are on the same thread as the control
            if (InvokeRequired)
            {
                // Invoke runs the call synchronously on the UI thread, and the return keeps the
                // body from running a second time on the caller's thread.
                Invoke(new SetZoomHandler(SetZoom), new object[] { factor });
                return;
            }

            // save off viewable rect before we's start monkeying with anything
            SizeF oldSize = SizeF.Empty;
            Int32 xScrollVal = 0;
            Int32 yScrollVal = 0;

            // In all cases, if we are zooming in or out, we want to stay focused on the current center of
            // image
            if (Photo != null)
            {
                // give interested parties a chance to resize the control for the new zoom
                if (RequestControlSize != null)
                {
                    RequestControlSizeEventArgs sizeArgs = new RequestControlSizeEventArgs(factor, Size);
                    OnRequestControlSize(sizeArgs);
                    // The handler's NewSize is assigned even when unchanged; a real size change
                    // raises SizeChanged, and ControlSizeChanged rebuilds the scroll ranges.
                    Size = sizeArgs.NewSize;
                }

                PointF center;
                Rectangle vpRect = this.ViewPort;
                // The centre of the current view in image pixels.
                center = new PointF(vpRect.Left + vpRect.Width / 2f, vpRect.Top +
                     vpRect.Height / 2f);

                Rectangle vp = this.ViewPort;
                // The image pixels visible after zooming: vp.Width is ClientImageWidth/ZoomFactor,
                // so this comes to ClientImageWidth/factor. Example: view 400 and zoom going from
                // 1 to 2 give 200.
                oldSize = new SizeF(vp.Width * ZoomFactor / factor, vp.Height * ZoomFactor / factor);

                // The new offset in zoomed pixels is the centre less half the new visible span,
                // times factor. Example: centre 500, visible width 200, factor 2 give (500-100)*2
                // = 800.
                xScrollVal = (Int32)(((center.X - (oldSize.Width / 2.0f)) * factor) + 0.5f);
                yScrollVal = (Int32)(((center.Y - (oldSize.Height / 2.0f)) * factor) + 0.5f);
                // When the view would run past the right or bottom edge, the offset is pulled back
                // so the view ends at that edge; for example width 1000, visible 200 and factor 2
                // give 1600. Negative offsets are then raised to 0.
                if (xScrollVal / factor + oldSize.Width > Photo.Width)
                    xScrollVal = (Int32)((Photo.Width - (Int32)oldSize.Width) * factor);
                if (yScrollVal / factor + oldSize.Height > Photo.Height)
                    yScrollVal = (Int32)((Photo.Height - (Int32)oldSize.Height) * factor);
                if (xScrollVal < 0)
                    xScrollVal = 0;
                if (yScrollVal < 0)
                    yScrollVal = 0;
            }


            // Holds the factor within the zoom limits before it is applied.
            if (factor < MinimumZoomFactor)
                factor = MinimumZoomFactor;
            else if (factor > MaximumZoomFactor)
                factor = MaximumZoomFactor;

            // no need to refresh until after changing scroll bars
            SetZoomWithoutRefresh(factor);

            if (Photo != null)
            {
                // Scroll to the new size
                ignoreScrollEvents = true;
                // Rebuilds the bars for the new image size while ValueChanged panning is off, so
                // values set along the way do not move the image.
                try
                {
                    if (!manualScrollbarRefreshOnZoom)
                        SetScrollValues(false);
                }
                finally
                {
                    ignoreScrollEvents = false;
                }
                // Hands the factor and the computed offsets to the base class, and PanTo then
                // brings the bars to the same offsets.
                SetZoomAndImagePosition(factor, xScrollVal, yScrollVal);

                // set the position of the scroll based upon the center of our new image (which is the old centere of the
                // image * the zoom factor since we want teh center to stay consistent
                PanTo(xScrollVal, yScrollVal);
                // The single repaint once zoom, bars and position all agree.
                Refresh();
            }
            else
            {
                // force the scroll bar to adjust even if no image set
                if (!manualScrollbarRefreshOnZoom)
                    SetScrollValues(false);
                // With no photo there is nothing to centre, so the factor is stored on the base
                // class directly.
                base.ZoomFactor = factor;
            }
        }

        /// <summary>
        /// Handle a touch zoom start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTouchZoom(object sender, TouchZoomEventArgs args)
        {
            // adjust the zoom by the factor
            float newZoom = ZoomFactor * (float)args.Factor;
            // Multiplies the current zoom by the gesture factor and clamps it to the limits, as
            // the pinch handler set up in the constructor does.
            if (newZoom < MinimumZoomFactor)
                newZoom = MinimumZoomFactor;
            else if (newZoom > MaximumZoomFactor)
                newZoom = MaximumZoomFactor;
            ZoomFactor = newZoom;
        }
    }
}
