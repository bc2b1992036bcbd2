/*
 * Provides a panel whose content is scrolled with two KScrollBar controls instead of native
 * scrollbars. Controls added at run time are moved into pnlInner, an auto-sizing panel inside
 * pnlOuter, which has AutoScroll on and is sized wider than this control so its right part is
 * clipped. Dragging a bar sets pnlOuter.AutoScrollPosition in ScrollChanged, while pnlInnerResize
 * and OnPaint copy pnlOuter's position and content size back into the bars; prevScroll keeps the
 * two directions from feeding each other. SetEnability shows a bar only when content overflows in
 * that direction, and touch pans shift the bars by the pan offset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;
using ZaltaNix.Win32;

namespace ZaltaNix
{
    public class KScrollablePanel : System.Windows.Forms.Panel
    {
        private TouchSupport touchSupport;

        private int eventsCounter = 0;
        private bool resizeEvent = false;

        /// <summary>
        /// Used for both the inner and outer panel. Wheel input is swallowed, and ScrollToControl
        /// returns the current display location, so focusing a child never scrolls the panel by
        /// itself.
        /// </summary>
        private class KNonScrollablePanel : Panel
        {
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                return;
            }

            protected override System.Drawing.Point ScrollToControl(Control activeControl)
            {
                return this.DisplayRectangle.Location;
            }
        }

        /// <summary>
        /// A message that TouchSupport reports as handled is not passed on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // intercept messages from touch pad:
            if (touchSupport.HandleEvent(ref m))
            {
                return;
            }

            base.WndProc(ref m);
        }


        /// <summary>
        /// These flags are read only by SetEnability. A disabled direction keeps its bar hidden
        /// even when the content overflows.
        /// </summary>
        public bool VerticalScrollEnabled { get; set; }
        public bool HorizontalScrollEnabled { get; set; }
        public bool Flipped { get; set; }

        public KScrollBar VerticalScrollbar { get { return scrollVertical; } }
        public KScrollBar HorizontalScrollbar { get { return scrollHorizontal; } }

        public ECustomControlSize VerticalScrollSize
        {
            get
            {
                return scrollVertical.CustomControlSize;
            }
            set
            {
                scrollVertical.CustomControlSize = value;
            }
        }


        public int VerticalScrollThickness
        {
            get
            {
                return scrollVertical.Thickness;
            }
        }


        public ECustomControlSize HorizontalScrollSize
        {
            get
            {
                return scrollHorizontal.CustomControlSize;
            }
            set
            {
                scrollHorizontal.CustomControlSize = value;
            }
        }


        public int HorizontalScrollThickness
        {
            get
            {
                return scrollHorizontal.Thickness;
            }
        }

        public bool VerticalScrollVisible
        {
            get
            {
                return scrollVertical.Visible;
            }
            set
            {
                scrollVertical.Visible = value;
            }
        }

        public bool HorizontalScrollVisible
        {
            get
            {
                return scrollHorizontal.Visible;
            }
            set
            {
                scrollHorizontal.Visible = value;
            }
        }

 

        /// <summary>
        /// Constructor
        /// </summary>
        public KScrollablePanel()
        {
            VerticalScrollEnabled = true;
            HorizontalScrollEnabled = true;

            InitializeComponent();

            touchSupport = new TouchSupport(this, base.WndProc);
            // Subtracts the pan offset from each visible bar's Value. An axis whose bar is hidden
            // is not scrolled.
            touchSupport.TouchPan += delegate(object sender, TouchPanEventArgs args)
            {
                if (VerticalScrollVisible)
                {
                    scrollVertical.Value -= args.Offset.Y;
                }

                if (HorizontalScrollVisible)
                {
                    scrollHorizontal.Value -= args.Offset.X;
                }
            };

            this.ResizeRedraw = true;

            // Subscribed after InitializeComponent, so the two bars and pnlOuter added there stay
            // direct children while every later addition is redirected.
            this.ControlAdded +=new ControlEventHandler(KScrollablePanel_ControlAdded);

            Flipped = false;
        }

        /// <summary>
        /// Outside the designer, each added control is reparented into pnlInner, whose auto-size
        /// then drives the bar ranges. In DesignMode the control stays a direct child.
        /// </summary>
        private void KScrollablePanel_ControlAdded(object sender, ControlEventArgs e)
        {
            // note that event handlers are called at design time too. 
            // we want to use some code by Microsoft that adds and picks up Button controls from the Designer form:
            if (DesignMode)
            {
                return;
            }

            // controls added to this control are contained within the inner panel:
            pnlInner.Controls.Add(e.Control);
            Controls.Remove(e.Control);
        }



        private void KScrollablePanel_ControlRemoved(object sender, ControlEventArgs e)
        {
            // note that event handlers are called at design time too. 
            // we want to use some code by Microsoft that adds and picks up Button controls from the Designer form:
            if (DesignMode)
            {
                return;
            }

            // controls removed from this control are removed from the inner panel:
            pnlInner.Controls.Remove(e.Control);
        }

        /// <summary>
        /// AutoScrollPosition is set with positive coordinates but reads back negative. prevScroll
        /// stores the read-back value so OnPaint sees no change and does not push it back into the
        /// bars. Refresh and DoEvents repaint at once while a bar is dragged.
        /// </summary>
        private void ScrollChanged(object sender, System.EventArgs e)
        {
            pnlOuter.AutoScrollPosition = new Point(scrollHorizontal.Value, scrollVertical.Value);
            prevScroll = pnlOuter.AutoScrollPosition;
            scrollVertical.Invalidate();
            scrollHorizontal.Invalidate();
            this.Refresh();
            Application.DoEvents();
        }

        private void pnlInnerResize(object sender, System.EventArgs e)
        {
            // OnResize resets the counter and sets resizeEvent, so only the first pnlInner resize
            // raised during OnResize is skipped. Once OnResize clears resizeEvent, every resize is
            // handled.
            if ((eventsCounter++) == 0 && resizeEvent)
            {
                // don't handle initial resize event
                return;
            }
            Point outerScroll = pnlOuter.AutoScrollPosition;
            prevScroll = new Point(outerScroll.X, pnlOuter.AutoScrollPosition.Y);

            scrollVertical.Minimum = 0;
            // The range spans the content height with a page of this control's height. The value
            // is the absolute position because AutoScrollPosition reads back negative, e.g. -120
            // gives 120.
            scrollVertical.Maximum = pnlInner.Height;
            scrollVertical.LargeChange = this.Height;
            scrollVertical.SmallChange = pnlOuter.VerticalScroll.SmallChange;
            scrollVertical.Value = Math.Abs(pnlOuter.AutoScrollPosition.Y);

            scrollHorizontal.Minimum = 0;
            scrollHorizontal.Maximum = pnlInner.Width-34;
            scrollHorizontal.LargeChange = this.Width;
            scrollHorizontal.SmallChange = pnlOuter.HorizontalScroll.SmallChange;
            scrollHorizontal.Value = Math.Abs(pnlOuter.AutoScrollPosition.X);
            SetEnability();

        }

        /// <summary>
        /// Copies into the bars any scrolling of pnlOuter that did not come from them. The
        /// prevScroll comparison limits this to real changes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Point outerScroll = pnlOuter.AutoScrollPosition;

            Point pnlScroll = new Point(outerScroll.X, pnlOuter.AutoScrollPosition.Y);


            if (pnlScroll.X != prevScroll.X ||
                pnlScroll.Y != prevScroll.Y)
            {
                scrollVertical.Value = Math.Abs(pnlScroll.Y);
                scrollHorizontal.Value = Math.Abs(pnlScroll.X);
                prevScroll = pnlScroll;
            }
        }


        private void SetEnability()
        {
            // A bar is shown only when pnlInner exceeds this control in that direction, by more
            // than 50 px horizontally, and that direction is enabled. Overflow also turns
            // pnlOuter.AutoScroll on, and nothing here turns it off.
            if (pnlInner.Height <= this.Height)
            {
                scrollVertical.Visible = false;
            }
            else
            {
                pnlOuter.AutoScroll = true;

                if (VerticalScrollEnabled)
                    scrollVertical.Visible = true;
                else
                    scrollVertical.Visible = false;
            }

            if (pnlInner.Width <= this.Width+50)
            {
                scrollHorizontal.Visible = false;
            }
            else
            {
                pnlOuter.AutoScroll = true;

                if (HorizontalScrollEnabled)
                    scrollHorizontal.Visible = true;
                else
                    scrollHorizontal.Visible = false;
            }

            // With no overflow in either direction, the bars keep their previous size and
            // location.
            if (pnlInner.Height <= this.Height && 
                pnlInner.Width <= this.Width + 50)
            {
                return;
            }

            // The vertical bar runs the full client height at the right edge, and the horizontal
            // bar spans the full width along the bottom, shifted down by 6 px.
            scrollVertical.Size = new System.Drawing.Size(scrollVertical.Thickness, this.ClientRectangle.Height);
            scrollVertical.Location = new System.Drawing.Point(this.ClientRectangle.Width - scrollVertical.Thickness, 0);

            scrollHorizontal.Size = new System.Drawing.Size(this.ClientRectangle.Width, scrollHorizontal.Thickness);
            scrollHorizontal.Location = new System.Drawing.Point(0, this.ClientRectangle.Height - scrollHorizontal.Thickness + 6);
        }


        
        protected override void OnResize(EventArgs eventargs)
        {
            // Layout is suspended here and resumed in OnSizeChanged, whose base call raises
            // OnResize, so the size changes below are laid out together.
            this.SuspendLayout();
            eventsCounter = 0;
            resizeEvent = true;

            base.OnResize(eventargs);

            // Enlarging pnlInner raises pnlInnerResize, and the flags set above make it skip this
            // first event.
            pnlInner.Size = new Size(pnlInner.Width + 150, pnlInner.Height + 150);
            // pnlOuter is wider than this control by 50 px scaled for DPI, so its right part falls
            // outside this control's bounds.
            pnlOuter.Size = new System.Drawing.Size(Width + (int)(50 * GraphicsUtils.DpiRatioX), Height);


            resizeEvent = false;
            SetEnability();
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            this.ResumeLayout();
            // Here resizeEvent is already false, so with the counter back at 0 the next pnlInner
            // resize is still handled.
            eventsCounter = 0;
        }

        /// <summary>
        /// These members act on pnlInner, where run-time additions end up, not on this control's
        /// own Controls.
        /// </summary>
        public void ClearControls()
        {
            pnlInner.Controls.Clear();
        }

        public void RemoveControl(Control control)
        {
            pnlInner.Controls.Remove(control);
        }

        public bool Contains(Control control)
        {
            return pnlInner.Contains(control);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// <param name="disposing"></param>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnlOuter is the scrolling viewport, and pnlInner is the auto-sized content holder inside
        /// it.
        /// </summary>
        private KNonScrollablePanel pnlOuter;
        private KNonScrollablePanel pnlInner;

        private KScrollBar scrollVertical;
        /// <summary>
        /// The last pnlOuter.AutoScrollPosition seen or set, in its negative read-back form, which
        /// OnPaint compares against.
        /// </summary>
        private Point prevScroll;
        private KScrollBar scrollHorizontal;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            pnlOuter = new KNonScrollablePanel();
            pnlInner = new KNonScrollablePanel();
            scrollVertical = new ZaltaNix.KScrollBar();
            scrollHorizontal = new ZaltaNix.KScrollBar();
            SuspendLayout();

            pnlOuter.SuspendLayout();
            pnlInner.SuspendLayout();


            this.BackColor = Color.Transparent;
            this.Controls.Add(scrollVertical);
            this.Controls.Add(scrollHorizontal);
            this.Controls.Add(pnlOuter);
            this.AutoScroll = false;

            // 
            // pnlOuter
            // 
            pnlOuter.Location = new System.Drawing.Point(0, 0);
            pnlOuter.Name = "pnlOuter";
            pnlOuter.Size = new System.Drawing.Size(200, 100);
            pnlOuter.AutoScroll = true;
            pnlOuter.TabStop = false;
            pnlOuter.Controls.Add(pnlInner);

            // 
            // pnlInner
            // 
            pnlInner.Location = new System.Drawing.Point(0, 0);
            pnlInner.Name = "pnlInner";
            pnlInner.Size = new System.Drawing.Size(200, 100);
            pnlInner.AutoSize = true;
            pnlInner.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlInner.AutoScroll = false;
            pnlInner.TabStop = false;
            pnlInner.Resize += new System.EventHandler(pnlInnerResize);


            // 
            // scrollVertical
            // 
            this.scrollVertical.Anchor = (System.Windows.Forms.AnchorStyles.Top |
                                        System.Windows.Forms.AnchorStyles.Bottom |
                                        System.Windows.Forms.AnchorStyles.Right);
            this.scrollVertical.Location = new System.Drawing.Point(0, 0);
            this.scrollVertical.Name = "scrollVertical";
            this.scrollVertical.Size = new System.Drawing.Size(17, 320);
            this.scrollVertical.TabIndex = 1;
            this.scrollVertical.Scroll += new ScrollEventHandler(this.ScrollChanged);

            // 
            // scrollHorizontal
            // 

            this.scrollHorizontal.Anchor = (System.Windows.Forms.AnchorStyles.Top |
                                            System.Windows.Forms.AnchorStyles.Bottom |
                                            System.Windows.Forms.AnchorStyles.Right);
            this.scrollHorizontal.Location = new System.Drawing.Point(0, 0);
            this.scrollHorizontal.Name = "scrollHorizontal";
            this.scrollHorizontal.Size = new System.Drawing.Size(17, 320);
            this.scrollHorizontal.TabIndex = 1;
            this.scrollHorizontal.Orientation = EScrollbarOrientation.Horizontal;
            this.scrollHorizontal.Scroll += new ScrollEventHandler(this.ScrollChanged);

            pnlInner.ResumeLayout(false);
            pnlOuter.ResumeLayout(false);

            ResumeLayout(false);
        }
        #endregion
    }
}
