/*
 * Draws a PhotoImage scaled by a zoom factor inside a client area, keeps a scroll position clamped
 * to the scaled photo, and converts between client points and photo pixels. Zoom, position, size
 * and margin changes all go through UpdateImageBounds, which clamps the position and recomputes
 * imageBounds; OnPaint then draws from those fields. The bitmap taken from the photo is cached
 * until forceRefresh is set. Mouse and touch input is raised twice, once in client coordinates and
 * once converted to photo pixels. WndProc can drop inertial pan gestures before TouchSupport sees
 * them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Quarevel.Imaging;
using ZaltaNix.Win32;

namespace ZaltaNix
{
    /// <summary>
    /// Shows a PhotoImage scaled by ZoomFactor, from an image position (the scaled pixel drawn at
    /// the top-left of the view) inside DrawingMargins, with an optional rectangle box over it
    /// given in photo pixels.
    /// </summary>
    public class DisplayableImageControl : Control, INotifyPropertyChanged
    {
        private const float MinZoom = 0.05f;
        private const float MaxZoom = 8f;
        /// <summary>
        /// Flag bit of GESTUREINFO.dwFlags tested by WndProc to find the pan steps that come from
        /// inertia.
        /// </summary>
        private const uint GF_INERTIA = 2;

        private PhotoImage photo;
        private Bitmap bitmap;
        private float zoomFactor = 1f;
        /// <summary>
        /// Scroll position in scaled pixels, not photo pixels; UpdateImageBounds keeps it between 0
        /// and the scaled size minus the drawing area.
        /// </summary>
        private int imageX;
        private int imageY;
        /// <summary>
        /// Given in photo pixels; Rectangle.Empty means no box, so a box of (0,0,0,0) is never
        /// drawn.
        /// </summary>
        private Rectangle boxRect = Rectangle.Empty;
        /// <summary>
        /// Kept even while HasBorder is false; BorderWidth reports 0 then.
        /// </summary>
        private int borderWidth = 1;
        private bool allowPanInertia = true;
        private TouchSupport touchSupport;

        /// <summary>
        /// Where the image, with its border, is drawn in client coordinates
        /// </summary>
        protected Rectangle imageBounds;

        /// <summary>
        /// Makes the next paint take the bitmap from the photo again
        /// </summary>
        protected bool forceRefresh;

        /// <summary>
        /// Mouse events in client coordinates
        /// </summary>
        public event MouseEventHandler ImageMouseMove;
        public event MouseEventHandler ImageMouseDown;
        public event MouseEventHandler ImageMouseUp;

        /// <summary>
        /// Mouse and pan events in photo pixels
        /// </summary>
        public event MouseEventHandler ImageAbsoluteMouseMove;
        public event MouseEventHandler ImageAbsoluteMouseDown;
        public event MouseEventHandler ImageAbsoluteMouseUp;
        public event TouchPanEventHandler ImageAbsoluteTouchPan;

        public event TouchPanEventHandler TouchPanned;
        public event TouchZoomEventHandler TouchZoomed;
        public event PropertyChangedEventHandler PropertyChanged;

        public DisplayableImageControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            // TouchSupport is given the base window procedure rather than this class's WndProc
            // override.
            touchSupport = new TouchSupport(this, base.WndProc);
            touchSupport.TouchPan += delegate(object sender, TouchPanEventArgs args)
            {
                if (TouchPanned != null)
                    TouchPanned(this, args);
                if (ImageAbsoluteTouchPan != null)
                    ImageAbsoluteTouchPan(this, new TouchPanEventArgs(Screen2Pixel(args.NewPosition), args.Offset, args.TwoFinger, args.GestureFinished));
            };
            touchSupport.TouchZoom += delegate(object sender, TouchZoomEventArgs args)
            {
                if (TouchZoomed != null)
                    TouchZoomed(this, args);
            };
        }

        protected override void WndProc(ref Message m)
        {
            // Without inertia, the pan steps that the system adds after the finger lifts are dropped.
            if (!allowPanInertia && m.Msg == NativeMethods.WM_GESTURE)
            {
                NativeMethods.GESTUREINFO info = new NativeMethods.GESTUREINFO();
                if (NativeMethods.GetGestureInfo(m.LParam, ref info) && info.dwID == NativeMethods.GID_PAN
                    && (info.dwFlags & GF_INERTIA) != 0)
                {
                    // The message is not passed on to the base window procedure, so its gesture
                    // info handle is closed here.
                    NativeMethods.CloseGestureInfoHandle(m.LParam);
                    return;
                }
            }

            // A message TouchSupport handles never reaches the base window procedure.
            if (touchSupport.HandleEvent(ref m))
                return;

            base.WndProc(ref m);
        }

        #region Properties

        public PhotoImage Photo
        {
            get { return photo; }
        }

        /// <summary>
        /// Get/Set the zoom factor, kept between MinimumZoomFactor and MaximumZoomFactor
        /// </summary>
        public virtual float ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                float old = zoomFactor;
                SetZoomWithoutRefresh(value);
                Invalidate();
                // Compared after clamping, so setting 10 while already at 8 repaints but raises no
                // PropertyChanged.
                if (old != zoomFactor && PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ZoomFactor"));
            }
        }

        public float MinimumZoomFactor
        {
            get { return MinZoom; }
        }

        public float MaximumZoomFactor
        {
            get { return MaxZoom; }
        }

        /// <summary>
        /// Size of the whole photo at the current zoom
        /// </summary>
        public Size ScaledSize
        {
            get
            {
                if (photo == null)
                    return Size.Empty;
                // Rounds to nearest: a 1000-pixel photo at zoom 0.3335 is 333.5, plus .5 gives
                // 334.
                return new Size((int)(photo.Width * zoomFactor + .5f), (int)(photo.Height * zoomFactor + .5f));
            }
        }

        public int ImageWidth
        {
            get { return ScaledSize.Width; }
        }

        public int ImageHeight
        {
            get { return ScaledSize.Height; }
        }

        [DefaultValue(false)]
        public bool HasBorder { get; set; }

        /// <summary>
        /// Width of the border, 0 when there is none
        /// </summary>
        public int BorderWidth
        {
            get { return HasBorder ? borderWidth : 0; }
            set { borderWidth = value; }
        }

        [DefaultValue(false)]
        public bool CenterImageVertical { get; set; }

        [DefaultValue(false)]
        public bool CenterImageHorizontal { get; set; }

        public bool AllowPanInertia
        {
            set { allowPanInertia = value; }
        }

        public bool EnableDoubleBuffering
        {
            get { return DoubleBuffered; }
            set { DoubleBuffered = value; }
        }

        /// <summary>
        /// Room around the drawing area left to other parts of the control
        /// </summary>
        protected virtual Padding DrawingMargins
        {
            get { return Padding.Empty; }
        }

        #endregion

        #region Image and position

        public virtual void SetPhotoImage(PhotoImage photoImage)
        {
            photo = photoImage;
            // Makes OnPaint replace its cached bitmap from the new photo.
            forceRefresh = true;
            // Re-applies the current position so it is clamped against the new photo's scaled
            // size.
            SetNewImagePosition(imageX, imageY);
        }

        /// <summary>
        /// Does not invalidate, and does not rescale imageX and imageY; they are only clamped to
        /// the new scaled size.
        /// </summary>
        protected void SetZoomWithoutRefresh(float factor)
        {
            if (factor < MinZoom)
                factor = MinZoom;
            else if (factor > MaxZoom)
                factor = MaxZoom;
            zoomFactor = factor;
            UpdateImageBounds();
        }

        protected void SetZoomAndImagePosition(float factor, int x, int y)
        {
            // Zoom goes first so the new position is clamped against the new scaled size.
            SetZoomWithoutRefresh(factor);
            SetNewImagePosition(x, y);
        }

        /// <summary>
        /// Move the view to the scaled pixel x, y of the image, kept within reach
        /// </summary>
        protected void SetNewImagePosition(int x, int y)
        {
            imageX = x;
            imageY = y;
            UpdateImageBounds();
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            UpdateImageBounds();
            base.OnSizeChanged(e);
        }

        private void UpdateImageBounds()
        {
            Padding margins = DrawingMargins;
            int border = BorderWidth;
            int areaWidth = Math.Max(0, ClientSize.Width - margins.Horizontal - 2 * border);
            int areaHeight = Math.Max(0, ClientSize.Height - margins.Vertical - 2 * border);
            Size scaled = ScaledSize;

            // Example: scaled width 1000, area 400, imageX 800 gives min(800, 600) = 600; a photo
            // narrower than the area makes the inner value negative and the outer Max gives 0.
            imageX = Math.Max(0, Math.Min(imageX, scaled.Width - areaWidth));
            imageY = Math.Max(0, Math.Min(imageY, scaled.Height - areaHeight));

            // The drawn part is never larger than the area, so an image smaller than the area
            // leaves room that centring splits evenly.
            int width = Math.Min(scaled.Width, areaWidth);
            int height = Math.Min(scaled.Height, areaHeight);
            int left = margins.Left;
            int top = margins.Top;
            if (CenterImageHorizontal)
                left += (areaWidth - width) / 2;
            if (CenterImageVertical)
                top += (areaHeight - height) / 2;
            // imageBounds takes in the border on both sides; OnPaint removes it again to get the
            // picture's rectangle.
            imageBounds = new Rectangle(left, top, width + 2 * border, height + 2 * border);
        }

        /// <summary>
        /// Client point where the image position is drawn
        /// </summary>
        private Point ImageOrigin
        {
            // This is where scaled pixel (0,0) falls, so it lies left of or above the drawing area
            // once the view is scrolled.
            get { return new Point(imageBounds.Left + BorderWidth - imageX, imageBounds.Top + BorderWidth - imageY); }
        }

        #endregion

        #region Coordinates

        /// <summary>
        /// The photo pixel under a client point
        /// </summary>
        public Point Screen2Pixel(Point p)
        {
            Point origin = ImageOrigin;
            // Floor rather than truncation keeps points left of the origin negative: at zoom 2, an
            // offset of -1 gives -0.5 and so -1, not 0.
            return new Point((int)Math.Floor((p.X - origin.X) / zoomFactor), (int)Math.Floor((p.Y - origin.Y) / zoomFactor));
        }

        /// <summary>
        /// A client rectangle in photo pixels; the size may be negative
        /// </summary>
        public Rectangle GetImageRectangle(Point location, Size size)
        {
            // The location is floored through Screen2Pixel while the size is rounded on its own,
            // so the result can differ by a pixel from converting both corners.
            return new Rectangle(Screen2Pixel(location),
                new Size((int)Math.Round(size.Width / zoomFactor), (int)Math.Round(size.Height / zoomFactor)));
        }

        /// <summary>
        /// A rectangle in photo pixels in client coordinates
        /// </summary>
        public Rectangle PixelRectToScreen(Rectangle pixelRect)
        {
            Point origin = ImageOrigin;
            // Does the inverse of Screen2Pixel, scaling by the zoom and adding the image origin,
            // rounded to whole client pixels.
            return Rectangle.Round(new RectangleF(origin.X + pixelRect.X * zoomFactor, origin.Y + pixelRect.Y * zoomFactor,
                pixelRect.Width * zoomFactor, pixelRect.Height * zoomFactor));
        }

        #endregion

        #region Rectangle box

        public void ShowRectangleBox(Rectangle pixelRect)
        {
            boxRect = pixelRect;
            Invalidate();
        }

        public void HideRectangleBox()
        {
            boxRect = Rectangle.Empty;
            Invalidate();
        }

        /// <summary>
        /// Remove the box from the screen at once
        /// </summary>
        public void UnDrawBox()
        {
            HideRectangleBox();
            // Update paints at once instead of waiting for the queued invalidation.
            Update();
        }

        #endregion

        #region Painting and input

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Without a photo or its buffer nothing is drawn beyond the base paint, and the cached
            // bitmap is left as it was.
            if (photo == null || !photo.HasBuffer)
                return;

            if (forceRefresh || bitmap == null)
            {
                // The previous bitmap is owned here and released before being replaced.
                if (bitmap != null)
                    bitmap.Dispose();
                bitmap = photo.GetAsBitmap();
                forceRefresh = false;
            }

            Graphics g = e.Graphics;
            int border = BorderWidth;
            Rectangle dest = new Rectangle(imageBounds.Left + border, imageBounds.Top + border,
                imageBounds.Width - 2 * border, imageBounds.Height - 2 * border);
            // Source rectangle in photo pixels: at zoom 2, imageX 600 and a 400-pixel-wide dest
            // give x 300, width 200.
            RectangleF src = new RectangleF(imageX / zoomFactor, imageY / zoomFactor, dest.Width / zoomFactor, dest.Height / zoomFactor);
            // Nearest neighbour keeps photo pixels as sharp blocks when enlarging; bilinear
            // smooths when shrinking.
            g.InterpolationMode = zoomFactor >= 1 ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(bitmap, dest, src, GraphicsUnit.Pixel);
            // Reset so the border and box outlines below are drawn on whole pixel positions.
            g.PixelOffsetMode = PixelOffsetMode.Default;

            if (border > 0)
            {
                using (Pen pen = new Pen(ForeColor, border))
                {
                    // Inset keeps the whole border width inside imageBounds, over the room
                    // UpdateImageBounds left for it.
                    pen.Alignment = PenAlignment.Inset;
                    g.DrawRectangle(pen, imageBounds);
                }
            }

            if (boxRect != Rectangle.Empty)
            {
                Rectangle box = PixelRectToScreen(boxRect);
                // A white line under a black dashed line leaves alternating black and white
                // dashes, so the box shows on both light and dark photos.
                g.DrawRectangle(Pens.White, box);
                using (Pen dash = new Pen(Color.Black))
                {
                    dash.DashStyle = DashStyle.Dash;
                    g.DrawRectangle(dash, box);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            RaiseImageMouseEvent(ImageMouseMove, ImageAbsoluteMouseMove, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            RaiseImageMouseEvent(ImageMouseDown, ImageAbsoluteMouseDown, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            RaiseImageMouseEvent(ImageMouseUp, ImageAbsoluteMouseUp, e);
        }

        /// <summary>
        /// The client handler gets the original arguments; the absolute one gets a copy with the
        /// location in photo pixels and the same buttons, clicks and wheel delta.
        /// </summary>
        private void RaiseImageMouseEvent(MouseEventHandler client, MouseEventHandler absolute, MouseEventArgs e)
        {
            if (client != null)
                client(this, e);
            if (absolute != null)
            {
                Point p = Screen2Pixel(e.Location);
                absolute(this, new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && bitmap != null)
            {
                // Releases the cached photo bitmap, which this control owns.
                bitmap.Dispose();
                bitmap = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
