/*
 * Draws one button per titled panel in TabPages and shows only the panel whose button was last
 * clicked. Page changes rebuild ButtonList, which GetButtonSize turns into hit rectangles in
 * txtRect and uses to resize the control. OnMouseClick tests those rectangles and sets
 * SelectedIndex, whose event hides every other panel. Painting happens in OnPaintBackground into
 * an offscreen bitmap. When isVertical is true, buttons run side by side along X; when it is
 * false, they stack along Y.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    public class PanelSwitcher : Control
    {
        /// <summary>
        /// Gap between buttons and padding around them, used both for layout and for text offsets
        /// when painting. Changing it does not re-run layout until another property calls
        /// GetButtonSize.
        /// </summary>
        private Size tabSpacing = new Size(8,8);
        /// <summary>
        /// Current drawing font. Painting swaps it per tab, so it may not be the instance last
        /// assigned through Font.
        /// </summary>
        private Font ft = new Font("Tahoma", 8, FontStyle.Regular);

        /// <summary>
        /// Text layout for labels. Vertical text direction suits stacked buttons, and the
        /// IsVertical setter swaps in NoWrap when buttons run side by side.
        /// </summary>
        private StringFormat frm = new StringFormat(StringFormatFlags.DirectionVertical);

        private string bmName = "ButtonsTab";

        private List<string> btnList;

        private List<string> prevList;

        /// <summary>
        /// spaceR offsets stacked tab images from the left edge and lifts two-row labels off the
        /// image bottom; margin is subtracted from the control width when sizing tab images.
        /// </summary>
        const int spaceR = 4;
        const int margin = 8;

        // Vertical or horizontal, depends on the width and height of the control
        bool isVertical;

        private BindingList<Panel> tabPages = new BindingList<Panel>();

        public override System.Drawing.Font Font
        {
            get
            {
                return ft;
            }
            set
            {
                base.Font = value;
                ft = value;
                // Layout and refresh are skipped in the designer, so a font set there is measured
                // only when another property lays out the buttons.
                if (!this.DesignMode)
                {
                    GetButtonSize();
                    ZaltaNix.Utils.ThreadSafeAccess.InvokeRefresh(this);
                }
            }
        }

        public ECustomControlColorScheme ColorScheme
        {
            get
            {
                return colorScheme;
            }
            set
            {
                colorScheme = value;
            }
        }

        ECustomControlColorScheme colorScheme;

        public bool UseFixedTabSize
        {
            get
            {
                return useFixedTabSize;
            }
            set
            {
                useFixedTabSize = value;
                GetButtonSize();
            }
        }

        public Size FixedTabSize
        {
            get
            {
                return fixedTabSize;
            }
            set
            {
                fixedTabSize = value;
                GetButtonSize();
            }
        }

        bool useFixedTabSize = false;

        Size fixedTabSize;


        public Size TabSpacing
        {
            get
            {
                return tabSpacing;
            }
            set
            {
                tabSpacing = value;
            }
        }

        public bool CenterTabs { get; set; }

        [Localizable(false)]
        [Browsable(false)]
        public List<string> ButtonList
        {
            get
            {
                return btnList;
            }
            set
            {
                btnList = value;
                GetButtonSize();
                ZaltaNix.Utils.ThreadSafeAccess.InvokeRefresh(this);
            }
        }

        List<string> buttonIcons;

        List<Image> iconsList;

        [System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, " + "Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        
        public List<string> ButtonIcons
        {
            get
            {
                return buttonIcons;
            }
            set
            {
                buttonIcons = value;
                // A null list returns before iconsList is rebuilt, so images loaded for an earlier
                // list remain in use.
                if (value == null)
                    return;
                iconsList = new List<Image>();
                for (int i = 0; i < buttonIcons.Count; i++)
                {
                    // Icons are matched to buttons by position; painting draws an icon only for
                    // buttons whose index falls within this list.
                    iconsList.Add(ControlImages.GetImage(buttonIcons[i]));
                }
            }
        }

        public Point IconLocation { get; set; }

        public Size IconSize { get; set; }

        public bool TwoRows { get; set; }

        /// <summary>
        /// Measures each label with the current font, raised to FixedTabSize when that is on (only
        /// the height in the stacked layout), and places the rectangles in sequence with tabSpacing
        /// between them. For example, with isVertical true, widths 40 and 60, height 14 and spacing
        /// 8, the rectangles sit at x 0 and 48 and the control becomes 116 by 30.
        /// </summary>
        private void GetButtonSize()
        {
            if (btnList == null)
                return;
            var offsetX = 0;
            // Stacked buttons start one spacing below the top edge; side-by-side buttons start at
            // the top.
            var offsetY = isVertical ? 0 : tabSpacing.Height;
            var lastWidth = 0;
            var lastHeight = 0;

            txtRect = new Rectangle[btnList.Count];
            for (int i = 0; i < btnList.Count; i++)
            {
                string name = btnList[i];
                Size rect = TextRenderer.MeasureText(name, ft);
                
                if (UseFixedTabSize)
                {
                    if (isVertical)
                    {
                        rect.Width = Math.Max(rect.Width, FixedTabSize.Width);
                        rect.Height = Math.Max(rect.Height, FixedTabSize.Height);
                    }
                    else
                    {
                        rect.Height = Math.Max(rect.Height, FixedTabSize.Height);
                    }
                }
                    
                txtRect[i] = new Rectangle(new Point(offsetX, offsetY), rect);
                // In vertical mode height holds the tallest button; in the stacked case it adds
                // each height below.
                if (isVertical && lastHeight < rect.Height)
                    lastHeight = rect.Height;

                if (isVertical)
                {
                    lastWidth += rect.Width;
                    offsetX += rect.Width + tabSpacing.Width;
                }
                else
                {
                    lastHeight += rect.Height;
                    offsetY += rect.Height + tabSpacing.Height;
                }
            }

            if (isVertical)
            {
                lastWidth += tabSpacing.Width * btnList.Count;
                lastHeight += tabSpacing.Height * 2;
            }
            else
            {
                lastWidth += tabSpacing.Width * 2;
                lastHeight += tabSpacing.Height * btnList.Count;
            }

            Size = new Size(lastWidth, lastHeight);
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BindingList<Panel> TabPages
        {
            get
            {
                return tabPages;
            }
            set
            {
                if (value == null)
                {
                    // A null assignment empties the current list rather than replacing it. That
                    // raises ListChanged and clears the buttons through NewTabPageAdded.
                    tabPages.Clear();
                    return;
                }
    
                tabPages = value;
                // The handler keeps buttons in step with later edits to the new list. The direct
                // call below builds buttons for the pages the list already holds, since assigning
                // a list raises no ListChanged.
                tabPages.ListChanged += NewTabPageAdded;
                if (value.Count > 0) 
                    NewTabPageAdded(this, null);
            }
        }

        public bool IsSelectedTabBold
        {
            get
            {
                return isSelectedTabBold;
            }
            set
            {
                isSelectedTabBold = value;
            }
        }
        bool isSelectedTabBold = true;

        public Control SelectedTab
        {
            // There is no range check: with no pages, or an index past the end, the BindingList
            // indexer throws.
            get { return tabPages[selectedIndex]; }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabPages == null)
                return;

            for (int i = 0; i < tabPages.Count; i++)
            {
                Control control = tabPages[i];
                // Hides every panel except the one at SelectedIndex; an index out of range hides
                // them all.
                control.Visible = SelectedIndex == i;
            }
        }
        
        int selectedIndex;

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Any int is accepted, and the event fires even when the value is unchanged,
                // passing null as the event arguments.
                selectedIndex = value;
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, null);
            }
        }

        public event EventHandler SelectedIndexChanged;

        public bool IsVertical
        {
            get
            {
                return isVertical;
            }
            set
            {
                isVertical = value;
                frm = new StringFormat(isVertical ? StringFormatFlags.NoWrap : StringFormatFlags.DirectionVertical);
            }
        }
        

        public PanelSwitcher(bool isVertical)
        {
            // IsVertical is set first so frm matches the orientation. The constructor then wires
            // page changes and selection to their handlers and turns on double-buffered user
            // painting.
            this.IsVertical = isVertical;
            InitializeComponent();
            tabPages.ListChanged += NewTabPageAdded;
            SelectedIndexChanged += OnSelectedIndexChanged;
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Runs on every ListChanged of tabPages, whatever the change. It applies the current
        /// selection to each panel's visibility and rebuilds ButtonList from the pages with
        /// non-empty Text.
        /// </summary>
        void NewTabPageAdded(object sender, ListChangedEventArgs e)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < tabPages.Count; i++)
            {
                Control control = tabPages[i];
                control.Visible = SelectedIndex == i;
                if (control.Text.Length > 0)
                    list.Add(control.Text);
            }
            // When pages exist but none has text, the button list is left as it was.
            if (list.Count > 0 || tabPages.Count == 0)
                ButtonList = list;
        }

        public PanelSwitcher(): this(true)
        {
        }
        Rectangle[] txtRect;
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            
            if (txtRect == null || txtRect.Length == 0)
                return;
            int x = e.X;
            int y = e.Y;

            for (int i = 0; i < txtRect.Length; i++)
            {
                Rectangle rc = txtRect[i];
                // The strict comparisons exclude the edges, and clicking the already selected
                // button does nothing, so no repaint happens.
                if (selectedIndex != i && x > rc.Left && x < rc.Right && y > rc.Top && y < rc.Bottom)
                {
                    this.SelectedIndex = i;
                    this.Refresh();
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Orientation is re-derived from the shape on each paint: wider than tall means side
            // by side. The frm set by IsVertical is left unchanged.
            isVertical = this.Width > Height;

            if (btnList == null || btnList.Count == 0)
                return;
            
            bool haveTabsChanged = prevList != null;

            if (haveTabsChanged)
                foreach (var tab in prevList)
                    if (! btnList.Contains(tab))
                    {
                        haveTabsChanged = false;
                        break;
                    }

            // Drawing into a bitmap and copying it once at the end keeps partial frames off the
            // screen.
            Bitmap bmp = new Bitmap(Width, Height);
            Form form = this.FindForm();
            // On a light form the selected tab is not bold and the text is drawn in black.
            bool haveLightFormBg = form != null && form.BackColor.GetBrightness() > 0.5;

            var currentY =0;
            var currentX = 0;

            Graphics g = Graphics.FromImage(bmp);
            using (Brush back = new SolidBrush(this.BackColor))
                g.FillRectangle(back, this.ClientRectangle);
            
            currentX = 0;
            currentY = 0;

                for (int i = 0; i < btnList.Count; i++)
                {
                    string name = btnList[i];
                    Size rect = txtRect[i].Size;

                    var direction = selectedIndex == i ? 1 : 2;

                    // Replaces the shared font on every tab, so ft keeps the last tab's style
                    // afterwards. The fonts made here are disposed when replaced; one assigned
                    // through Font is left to its owner.
                    Font previousFont = ft;
                    ft = new Font(ft, (selectedIndex == i && !haveLightFormBg && isSelectedTabBold ? FontStyle.Bold : FontStyle.Regular));
                    if (previousFont != base.Font)
                        previousFont.Dispose();

                    // Only the Light scheme uses the base image name; every other scheme adds the
                    // _Dark suffix.
                    var bmName2 = colorScheme == ECustomControlColorScheme.Light
                        ? bmName
                        : bmName + "_Dark";

                    // The tab image is sliced and joined to the fixed tab width, or to the control
                    // width less margin, at this button's measured height.
                    Bitmap bm2 = ControlImages.BuildJoinedControl(ControlImages.SliceImage(ControlImages.GetImage(bmName2, drawShadow : true, direction: direction)), 
                        new Size(this.UseFixedTabSize ? FixedTabSize.Width : this.Width - margin, rect.Height), false);
                    
                    // Side-by-side images are placed at their rectangle's X on the top edge;
                    // stacked images sit spaceR in from the left at their rectangle's Y.
                    g.DrawImage(bm2, new Point(txtRect[i].X + ( isVertical ? 0 : spaceR), isVertical ? 0 : txtRect[i].Y));

                    var textSize = TextRenderer.MeasureText(name, ft);

                    // TextRenderer and GDI+ MeasureString can disagree, so the larger width is
                    // used: 52 and 54.3 give 55.
                    var textFloatSize = (int)Math.Ceiling(g.MeasureString(name, ft).Width);

                    int textMaxWidth = Math.Max(textSize.Width,textFloatSize);

                    int textWithAnIconWidth = textMaxWidth;
                    bool drawIcon = this.iconsList != null && i < iconsList.Count;
                    // The 9 pixels are the gap between icon and text. The icon width here is the
                    // image's own width, not the scaled IconSize.
                    if (drawIcon)
                        textWithAnIconWidth += iconsList[i].Width + 9;

                    var scaledWidth = IconSize.Width * GraphicsUtils.DpiRatioX;
                    var scaledHeight = IconSize.Height * GraphicsUtils.DpiRatioX;
                    Size scaledIconSize = new Size((int)scaledWidth, (int)scaledHeight);

                    // A new brush is made only on dark forms and is disposed after the tab is
                    // drawn; the shared Brushes.Black is never disposed.
                    Brush br = !haveLightFormBg ? new SolidBrush(QuarevelConstants.ColorBackPanelLight) : Brushes.Black;

                    if (CenterTabs)
                    {
                        // Centres the text height in the tab image: an image 30 high and text 14
                        // high give an offset of 8 below currentY.
                        var offsetForCenter = currentY + (bm2.Height - textSize.Height) / 2;
                        if (drawIcon)
                        {
                            var iconHeight = scaledIconSize.Height;
                            if (TwoRows)
                            {
                                frm.Alignment = StringAlignment.Center;
                                // When the text is wider than the image, the layout box starts
                                // left by half the excess. For example, text 80 wide and an image
                                // 60 wide shift it 10 left, so the centred label overhangs both
                                // sides evenly.
                                var imageTextDiff = textMaxWidth - bm2.Width;
                                // In two-row mode the label sits at the image bottom, raised by
                                // spaceR, with the icon placed above it at IconLocation.Y.
                                g.DrawString(name, ft, br, new RectangleF(currentX - (imageTextDiff > 0 ? imageTextDiff / 2 : 0), currentY + bm2.Height - textSize.Height - spaceR, Math.Max(textMaxWidth, bm2.Width), rect.Height), frm);
                            }
                            else
                            {
                                // Icon, gap and text are centred as one group; the text starts
                                // after the scaled icon height and the 9-pixel gap.
                                g.DrawString(name, ft, br, new RectangleF(currentX + (bm2.Width - textWithAnIconWidth) / 2 + iconHeight + 9, offsetForCenter, textMaxWidth, rect.Height), frm);
                            }

                        }
                        else
                        {
                            frm.Alignment = StringAlignment.Center;
                            g.DrawString(name, ft, br, new RectangleF(currentX + tabSpacing.Width, isVertical ? offsetForCenter : currentY + tabSpacing.Height, rect.Width, rect.Height), frm);

                        }
                    }
                    else
                    {
                        // Without centring, the label is drawn at the tabSpacing offset with no
                        // layout box, so it is not clipped to the button.
                        g.DrawString(name, ft, br, new PointF(currentX + tabSpacing.Width, currentY + tabSpacing.Height), this.frm);
                    }


                    if (iconsList != null && i < iconsList.Count)
                    {
                        if (CenterTabs)
                        {
                            if (TwoRows)
                            {
                                g.DrawImage(iconsList[i], new Rectangle(currentX + tabSpacing.Width + (bm2.Width - scaledIconSize.Width) / 2, currentY + IconLocation.Y, scaledIconSize.Width, scaledIconSize.Height));
                            }
                            else
                            {
                                g.DrawImage(iconsList[i], new Rectangle(currentX + tabSpacing.Width + (bm2.Width - textWithAnIconWidth) / 2, currentY + (bm2.Height - scaledIconSize.Height) / 2,
                              scaledIconSize.Width, scaledIconSize.Height));
                            }
                        }
                        else
                        {
                            g.DrawImage(iconsList[i], new Rectangle(currentX + tabSpacing.Width + IconLocation.X, currentY + tabSpacing.Height + IconLocation.Y,
                              scaledIconSize.Width, scaledIconSize.Height));
                        }

                    }
                    if (!haveLightFormBg)
                        br.Dispose();

                    // Advances the text origin by one button and one spacing, the same stride
                    // GetButtonSize used for its offsets.
                    if (isVertical)
                        currentX += rect.Width + tabSpacing.Width;
                    else
                        currentY += rect.Height + tabSpacing.Height;
                }

            // The bitmap is copied at the control origin, then the Graphics and bitmap made for
            // this paint are disposed.
            e.Graphics.DrawImage(bmp, Point.Empty);
            g.Dispose();
            bmp.Dispose();
            prevList = new List<string>(btnList);
        }

       
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed with the control when disposing is true; base
            // cleanup follows.
            if (disposing && (components != null))
            {

                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code


        /// <summary>
        /// Created empty by InitializeComponent; nothing in this class adds to it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion



    }
}
