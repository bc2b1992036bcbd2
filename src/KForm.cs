/*
 * Turns a borderless Windows Forms window into a skinned one whose frame is made of child panels:
 * a title bar docked at the top, black strips on the left, right and bottom, and a main panel that
 * fills the rest. Controls added once the main panel exists are moved into it, so content is
 * placed as if on a plain form. A mouse press on a frame panel records the press point and sets a
 * drag or resize mode. Mouse moves then shift or resize the form by the distance from that point,
 * and release clears both modes. Activation toggles the title bar's Enabled state, which picks its
 * skin.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;

namespace ZaltaNix
{
    /// <summary>
    /// Form subclass whose frame is drawn by its own panels rather than by the operating system.
    /// </summary>
    public class KForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Border strips on the left, right and bottom. Each is docked, so only its thickness comes
        /// from the border fields; its position follows the form.
        /// </summary>
        private Panel pnLeft;
        private Panel pnRight;
        private Panel pnBottom;
        /// <summary>
        /// Receives every control added after construction; see OnControlAdded.
        /// </summary>
        private Panel mainPanel;
        private TitleBar titlePanel;
        /// <summary>
        /// Only assigned by BuildCloseButton; the title bar builds its own close, minimize and
        /// maximize buttons.
        /// </summary>
        private KButton btnClose;
        private KButton btnMin;
        private KButton btnMax;
        /// <summary>
        /// Close button images: frame 0 of the strip is shown normally, frame 1 while the mouse
        /// hovers.
        /// </summary>
        private Bitmap bmCloseActive;
        private Bitmap bmCloseHover;

        /// <summary>
        /// Press point in the coordinates of the panel that was pressed. Point.Empty counts as no
        /// start, so a press exactly at (0,0) of a panel starts neither a drag nor a resize.
        /// </summary>
        private Point mouseStart = Point.Empty;
        /// <summary>
        /// Border thicknesses in pixels; borderTop is also the title bar height.
        /// </summary>
        private int borderRight = 3;
        private int borderLeft = 3;
        private int borderBottom = 3;
        private int borderTop = 20;
        /// <summary>
        /// Height of the strip along the top of the title bar that resizes the top edge instead of
        /// dragging the form.
        /// </summary>
        private int borderTopSizable = 3;

        /// <summary>
        /// Set by PanelMouseDown and cleared together by PanelMouseUp.
        /// </summary>
        private bool inDragMode = false;
        private bool inSizeMode = false;
        /// <summary>
        /// Edge fixed by the press that started resizing, so the resized edge doesn't change while
        /// the mouse wanders off the border.
        /// </summary>
        private Quarevel.Misc.EBorderLocation sizeLocation = Quarevel.Misc.EBorderLocation.None;

        /// <summary>
        /// Cached client area; Rectangle.Empty means it has not been computed yet.
        /// </summary>
        private Rectangle clientRect = Rectangle.Empty;

        public Rectangle CRectangle
        {
            get
            {
                // Computed once, on first read, from the size at that moment; later resizes don't
                // update it. With a 300 x 300 form it is X 3, Y 20, width 294, height 277.
                if (clientRect == Rectangle.Empty)
                {
                    clientRect = new Rectangle(borderRight, borderTop, this.Width - borderLeft - borderRight,
                                                this.Height - borderBottom - borderTop);
                }
                return clientRect;
            }
        }

        /// <summary>
        /// Builds a flat, text-less close button whose image swaps on hover; the button is not
        /// added to any control here.
        /// </summary>
        private void BuildCloseButton()
        {
            btnClose = new KButton();
            btnClose.ControlType = Quarevel.Misc.ECustomControlType.FormCommandClose;

            bmCloseActive = ZaltaNix.ControlImages.GetImage("Windowframe_Close_buttons", true, 0);
            bmCloseHover = ZaltaNix.ControlImages.GetImage("Windowframe_Close_buttons", true, 1);

            btnClose.Text = "";
            btnClose.Image = bmCloseActive;
            btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            btnClose.FlatStyle = FlatStyle.Flat;
            // The button is the image plus 4 pixels in each dimension, right-aligned inside the
            // right border and centred in the top strip. A 16 x 16 image gives a 20 x 20 button at
            // Y (20 - 20) / 2 = 0.
            Size size = bmCloseActive.Size;
            size.Width += 4;
            size.Height += 4;
            btnClose.Size = size;
            btnClose.Location = new Point(this.Width - borderRight - size.Width, (borderTop - size.Height) / 2);

            btnClose.MouseHover += new System.EventHandler(ButtonCloseMouseHover);
            btnClose.MouseLeave += new System.EventHandler(ButtonCloseMouseLeave);
        }

        // A title bar with min/max/close buttons.
        private void BuildTitlePanel()
        {
            // The title bar receives the form so it can follow its activation and change its
            // window state. Its mouse events go to the same handlers as the border strips, so
            // DetermineMouseLocation treats its top and side edges as resize zones and the rest as
            // a drag handle.
            titlePanel = new TitleBar(this);

            titlePanel.Location = new Point(0, 0);
            titlePanel.Size = new Size(this.Width, borderTop);

            titlePanel.MouseDown += new MouseEventHandler(PanelMouseDown);
            titlePanel.MouseMove += new MouseEventHandler(PanelMouseMove);
            titlePanel.MouseUp += new MouseEventHandler(PanelMouseUp);
            titlePanel.MouseLeave += new EventHandler(PanelMouseLeave);
        }

        private void BuildSidePanels()
        {
            // Dock overrides the Location and Size set on each strip, except for thickness: the
            // width of the left and right strips and the height of the bottom one.
            pnLeft = new Panel();
            pnLeft.BackColor = Color.Black;
            pnLeft.Location = new Point(0, borderTop);
            pnLeft.Size = new Size(borderLeft, this.Height - borderTop);
            pnLeft.Dock = DockStyle.Left;
            this.Controls.Add(pnLeft);

            pnRight = new Panel();
            pnRight.BackColor = Color.Black;
            pnRight.Location = new Point(this.Width - borderRight, borderTop);
            pnRight.Size = new Size(borderRight, this.Height - borderTop);
            pnRight.Dock = DockStyle.Right;
            this.Controls.Add(pnRight);

            pnBottom = new Panel();
            pnBottom.BackColor = Color.Black;
            pnBottom.Location = new Point(0, this.Height - borderBottom);
            pnBottom.Size = new Size(this.Width, borderBottom);
            pnBottom.Dock = DockStyle.Bottom;
            this.Controls.Add(pnBottom);

            // Hook up event handlers
            pnLeft.MouseMove += new MouseEventHandler(PanelMouseMove);
            pnRight.MouseMove += new MouseEventHandler(PanelMouseMove);
            pnBottom.MouseMove += new MouseEventHandler(PanelMouseMove);

            // All three strips share the title bar's handlers; the handlers tell them apart by the
            // sender.
            pnLeft.MouseLeave += new EventHandler(PanelMouseLeave);
            pnRight.MouseLeave += new EventHandler(PanelMouseLeave);
            pnBottom.MouseLeave += new EventHandler(PanelMouseLeave);

            pnLeft.MouseDown += new MouseEventHandler(PanelMouseDown);
            pnRight.MouseDown += new MouseEventHandler(PanelMouseDown);
            pnBottom.MouseDown += new MouseEventHandler(PanelMouseDown);

            pnLeft.MouseUp += new MouseEventHandler(PanelMouseUp);
            pnRight.MouseUp += new MouseEventHandler(PanelMouseUp);
            pnBottom.MouseUp += new MouseEventHandler(PanelMouseUp);
        }

        /// <summary>
        /// Builds a top panel, and side panels
        /// </summary>
        private void BuildNonClient()
        {
            // The title bar and strips are added before the main panel exists, so OnControlAdded
            // leaves them on the form itself.
            this.BuildTitlePanel();
            titlePanel.Dock = DockStyle.Top;
            this.Controls.Add(titlePanel);
            this.BuildSidePanels();
        }

        /// <summary>
        /// Manages the Z-Order of the form components
        /// </summary>
        private void SetZOrder()
        {
            // Front to back, the result is right strip, left strip, main panel, title bar, bottom
            // strip. Windows Forms lays out docked controls by z-order, so reordering these calls
            // changes how the frame panels and the main panel share the form.
            titlePanel.BringToFront();
            mainPanel.BringToFront();
            pnLeft.BringToFront();
            pnRight.BringToFront();
        }

        public KForm()
		{
            // With no system frame, the title bar and border strips are what the user moves and
            // sizes the window with.
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            
            // Construct the form..
            this.BuildNonClient();
            
            // Hook up form's cancel button
            this.CancelButton = this.btnClose;
            
            // Build the main pane
            mainPanel = new Panel();
            // mainPanel is assigned only after the frame panels are added, because OnControlAdded
            // moves every control into it once it is non-null. Dock.Fill later overrides this
            // location and size.
            mainPanel.Location = this.CRectangle.Location;
            mainPanel.Size = this.CRectangle.Size;
            mainPanel.Dock = DockStyle.Fill;
            // Adding the main panel itself passes through OnControlAdded unchanged, since that
            // handler excludes it.
            this.Controls.Add(mainPanel);

            SetZOrder();

            // Double buffering and painting only during WM_PAINT reduce flicker when the skinned
            // panels are redrawn.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
        }
                
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
	        base.OnControlAdded(e);
            // Any control added after the main panel exists, for example by a derived form, is
            // taken off the form and put into the main panel, so its Location and Dock are
            // relative to that panel. The main panel is excluded so it is not moved into itself.
            if (e.Control != mainPanel && mainPanel != null)
            {
                this.Controls.Remove(e.Control);
                mainPanel.Controls.Add(e.Control);
            }
        }

        protected override void OnDeactivate(EventArgs e)
        {
	        base.OnDeactivate(e);
            // RoundedPanel paints the title bar's disabled image set while Enabled is false. The
            // title bar also sets the same value from the same activation events.
            titlePanel.Enabled = false;
        }

        protected override void OnActivated(EventArgs e)
        {
	        base.OnActivated(e);
            titlePanel.Enabled = true;
        }

        #region Event Handlers

        private void ButtonCloseMouseHover(object sender, EventArgs e)
        {
            // Refreshing both the button and the form repaints the new image at once rather than
            // on a later paint.
            btnClose.Image = bmCloseHover;
            btnClose.Refresh();
            this.Refresh();
        }

        private void ButtonCloseMouseLeave(object sender, EventArgs e)
        {
            btnClose.Image = bmCloseActive;
            btnClose.Refresh();
            this.Refresh();
        }

        /// <summary>
        /// Classifies a point given in the coordinates of the panel that raised the event. The side
        /// strips always give Left or Right. The bottom strip spans the form's width, so its X is
        /// compared with the form's edges: at width 300, X 1 gives BottomLeft, X 298 gives
        /// BottomRight and X 297 gives Bottom. On the title bar, the top 3 rows resize the top edge
        /// or a top corner, the outermost columns below them resize a side, and the rest gives
        /// None, meaning drag.
        /// </summary>
        private Quarevel.Misc.EBorderLocation DetermineMouseLocation(Panel panel, Point mouse)
        {
            Console.WriteLine("Panel={0}", panel.ToString());
            if (panel == pnLeft)
                return Quarevel.Misc.EBorderLocation.Left;

            if (panel == pnRight)
                return Quarevel.Misc.EBorderLocation.Right;

            if (panel == pnBottom)
            {
                if (mouse.X < this.borderLeft)
                    return Quarevel.Misc.EBorderLocation.BottomLeft;
                if(mouse.X > this.Width - borderRight)
                    return Quarevel.Misc.EBorderLocation.BottomRight;
                return Quarevel.Misc.EBorderLocation.Bottom;
            }

            if (panel == titlePanel)
            {
                // Near the top of the panel?
                if (mouse.Y < this.borderTopSizable)
                {
                    if(mouse.X < borderLeft)
                        return Quarevel.Misc.EBorderLocation.TopLeft;
                    if(mouse.X > this.Width - borderRight)
                        return Quarevel.Misc.EBorderLocation.TopRight;
                    else
                        return Quarevel.Misc.EBorderLocation.Top;
                }

                // Otherwise near the sides?
                if (mouse.X < this.borderLeft)
                    return Quarevel.Misc.EBorderLocation.Left;
                if (mouse.X > this.Width - borderRight)
                    return Quarevel.Misc.EBorderLocation.Right;
            }
           
           
            return Quarevel.Misc.EBorderLocation.None;
        }

        private void PanelMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Panel pnl = sender as Panel;
            Point location = new Point(e.X, e.Y);

            // Drag the whole window
            if (inDragMode && this.mouseStart != Point.Empty)
            {
                // The title bar moves with the form, so after the form shifts by the difference,
                // the press point is back under the cursor in panel coordinates. The assignment
                // below therefore leaves mouseStart as it was: a press at (50, 10) followed by a
                // move to (55, 12) moves the form by (5, 2) and keeps the start at (50, 10).
                int xDiff = e.X - this.mouseStart.X;
                int yDiff = e.Y - this.mouseStart.Y;

                // Drag the window if either X or Y has moved
                if (xDiff != 0 || yDiff != 0)
                    this.Location = new Point(this.Location.X + xDiff, this.Location.Y + yDiff);

                // This will keep the window under cusor while being dragged around
                this.mouseStart = new Point(e.X - xDiff, e.Y - yDiff);

                return;
            }

            // While resizing, the edge pressed stays the one resized, wherever the mouse has gone.
            Quarevel.Misc.EBorderLocation loc = this.inSizeMode ? this.sizeLocation : this.DetermineMouseLocation(pnl, location);
            Console.WriteLine("{3} ({0},{1}) ({2})", e.X, e.Y, this.mouseStart, loc);

            // During a resize this uses the pinned edge, so the cursor shape stays the same even
            // when the mouse is outside the border.
            if (loc != Quarevel.Misc.EBorderLocation.None)
            {
                if (loc == Quarevel.Misc.EBorderLocation.Bottom      // Size it up and down
                    || loc == Quarevel.Misc.EBorderLocation.Top)
                    this.Cursor = Cursors.SizeNS;

                if (loc == Quarevel.Misc.EBorderLocation.Left        // Size it east to west
                    || loc == Quarevel.Misc.EBorderLocation.Right)
                    this.Cursor = Cursors.SizeWE;

                if (loc == Quarevel.Misc.EBorderLocation.BottomLeft  // Size it across a dimension
                    || loc == Quarevel.Misc.EBorderLocation.TopRight)
                    this.Cursor = Cursors.SizeNESW;

                if (loc == Quarevel.Misc.EBorderLocation.BottomRight
                    || loc == Quarevel.Misc.EBorderLocation.TopLeft)
                    this.Cursor = Cursors.SizeNWSE;

            } else
                this.Cursor = Cursors.Default;

            // Resize the window
            if (this.inSizeMode && this.mouseStart != Point.Empty)
            {
                // Works on copies of the location and size and writes back only what changed. Left
                // and top edges move the origin and change the size by the opposite amount, so the
                // far edge stays put: dragging the left edge 10 pixels left gives xDiff -10, so X
                // drops by 10 and the width grows by 10.
                int iLocX = Location.X;
                int iLocY = Location.Y;
                int iWidth = Width;
                int iHeight = Height;
                int xDiff = e.X - this.mouseStart.X;
                int yDiff = e.Y - this.mouseStart.Y;

                // SE
                if (loc == Quarevel.Misc.EBorderLocation.BottomRight)
                {
                    if(xDiff != 0 || yDiff != 0)
                    {
                        iWidth += xDiff;
                        iHeight += yDiff;
                    }
                }

                // SW
                if (loc == Quarevel.Misc.EBorderLocation.BottomLeft)
                {
                    if(xDiff != 0 || yDiff != 0)
                    {
                        iLocX += xDiff;
                        iWidth -= xDiff;
                        iHeight += yDiff;
                    }
                }

                // NE
                if (loc == Quarevel.Misc.EBorderLocation.TopRight)
                {
                    if(xDiff != 0 || yDiff != 0)
                    {
                        iLocY += yDiff;
                        iHeight -= yDiff;
                        iWidth += xDiff;
                    }
                }

                // NW
                if (loc == Quarevel.Misc.EBorderLocation.TopLeft)
                {
                    if(xDiff != 0 || yDiff != 0)
                    {
                        iLocY += yDiff;
                        iHeight -= yDiff;
                        iLocX += xDiff;
                        iWidth -= xDiff;
                    }
                }

                // East side of form
                if (loc == Quarevel.Misc.EBorderLocation.Right && xDiff != 0)
                    iWidth += xDiff;

                // West side of form
                if (loc == Quarevel.Misc.EBorderLocation.Left && xDiff != 0)
                {
                    iLocX += xDiff;
                    iWidth -= xDiff;
                }

                // South side of form
                if (loc == Quarevel.Misc.EBorderLocation.Bottom && yDiff != 0)
                    iHeight += yDiff;

                // North side of form
                if (loc == Quarevel.Misc.EBorderLocation.Top && yDiff != 0)
                {
                    iLocY += yDiff;
                    iHeight -= yDiff;
                }

                // Location is applied before Size, and each assignment is skipped when its values
                // are unchanged.
                if (iLocX != Location.X || iLocY != Location.Y)
                    Location = new Point(iLocX, iLocY);

                if (iWidth != Width || iHeight != Height)
                    Size = new Size(iWidth, iHeight);

                // Panels spanning the width do not move with the right edge, so there the start
                // follows the mouse.
                if (pnl != pnRight && (loc == Quarevel.Misc.EBorderLocation.Right
                    || loc == Quarevel.Misc.EBorderLocation.BottomRight || loc == Quarevel.Misc.EBorderLocation.TopRight))
                    xDiff = 0;

                // A strip that moves with the edge it resizes brings the mouse back to the press
                // point, so its start is kept. The left strip and title bar move with the origin,
                // and the right and bottom strips with the far edges. Widening by 5 from X 1 on
                // the right strip moves that strip by 5, and the start stays at 1. On the bottom
                // strip, the X start becomes the current X instead.
                this.mouseStart = new Point(e.X - xDiff, e.Y - yDiff);
            }
        }

        private void PanelMouseLeave(object sender, EventArgs e)
        {
            // The next move over a frame panel sets the cursor again.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Chooses the mode for a press. Any border location starts a resize of that edge, and only
        /// the inner part of the title bar starts a drag. Every press on the left, right and bottom
        /// strips yields a border location, so those strips never drag.
        /// </summary>
        private void PanelMouseDown(object sender, MouseEventArgs e)
        {
            Panel pnl = sender as Panel;
            this.mouseStart = new Point(e.X, e.Y);

            Quarevel.Misc.EBorderLocation loc = this.DetermineMouseLocation(pnl, mouseStart);

            if (!(loc == Quarevel.Misc.EBorderLocation.None))
            {
                this.sizeLocation = loc;
                this.inSizeMode = true;
                return;
            }

            if(sender == this.titlePanel)
                this.inDragMode = true;
        }

        /// <summary>
        /// Starts a drag from any point with no edge test, unlike PanelMouseDown.
        /// </summary>
        private void TitlePanelMouseDown(object sender, MouseEventArgs e)
        {
            this.mouseStart = new Point(e.X, e.Y);
            this.inDragMode = true;
        }

        private void PanelMouseUp(object sender, MouseEventArgs e)
        {
            // sizeLocation is read only in size mode, which a press sets together with it, and
            // mouseStart is reset on every press.
            this.inDragMode = this.inSizeMode = false;
        }

        #endregion
    }
}
