/*
 * An owner-drawn drop-down-list combo box painted from skin sprite sheets, whose items may be
 * MenuItem entries that act as commands. SliceImages cuts the box sheet into four state sets and
 * loads the glyph and check images the first time they are needed; OnPaint and OnDrawItem both
 * call it first. CleanupSkinImages makes it slice again after a colour scheme change. OnPaint
 * joins the chosen state set into the closed box and draws the glyph and the selected text, while
 * OnDrawItem draws each list row on an off-screen bitmap before copying it out. When the user
 * commits a selection, an enabled MenuItem is clicked, and a disabled one makes the selection
 * return to the last accepted index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Quarevel.Utils;
using ZaltaNix;
using Quarevel.Misc;

namespace ZaltaNix
{
    public class KComboBox : ComboBox, IQuarevelControl
    {
        private const int buttonRightWidth = 13;            // button region of the combo box for normal font size
        private const int buttonRightWidthSmall = 11;       // button region of the combo box for small font

        /// <summary>
        /// The four state sets cut by SliceImages are normal, sunken, active and disabled. Whether
        /// images is null decides whether slicing has to run.
        /// </summary>
        private Bitmap[] images;
        private Bitmap[] imagesSunken;
        private Bitmap[] imagesActive;
        private Bitmap[] imagesDisabled;
        /// <summary>
        /// Holds the same four sets in sheet order 0 to 3.
        /// </summary>
        private Bitmap[][] allImages;
        /// <summary>
        /// Size of the first normal slice, recorded when slicing.
        /// </summary>
        private int cWidth, cHeight;
        /// <summary>
        /// Item height captured in the constructor; OnMeasureItem compares it with
        /// DropDownItemHeight when the DPI ratio is above 1.
        /// </summary>
        private int scaledItemHeight;

        /// <summary>
        /// Glyph states taken from sheet rows 0 to 3; OnPaint only ever draws imgGlyph or
        /// imgGlyphDisabled.
        /// </summary>
        private Bitmap imgGlyph;
        private Bitmap imgGlyphActive;
        private Bitmap imgGlyphPressed;
        private Bitmap imgGlyphDisabled;
        /// <summary>
        /// Check mark drawn beside checked MenuItem rows in the list.
        /// </summary>
        private Bitmap imgCheck;
        private Size imgCheckSize;
        /// <summary>
        /// Size at which the glyph is drawn: the sheet width and a quarter of its height, each
        /// multiplied by DpiRatioX.
        /// </summary>
        private Size sizeToRenderGlyph;

        private ECustomControlColorScheme colorScheme;
        /// <summary>
        /// Set by OnDropDown and cleared by OnLostFocus; while it is true, OnPaint uses the sunken
        /// set unless the control is disabled.
        /// </summary>
        private bool isSunken;

        public ECustomControlSize CustomControlSize { get; set; }
        public ECustomControlColorScheme ColorScheme
        {
            get
            {
                return colorScheme;
            }
            set
            {
                colorScheme = value;
                // Only the four state sets are cleared. A null images is enough for SliceImages to
                // run again, and it then disposes the old glyph copies itself.
                CleanupSkinImages();
            }
        }
        /// <summary>
        /// Height OnMeasureItem gives each dropdown row, since the control uses OwnerDrawVariable.
        /// </summary>
        public int DropDownItemHeight { get; set; }
        public new int ItemHeight
        {
            get
            {
                return base.ItemHeight;
            }
            set
            {
                // The setter multiplies by DpiRatioX and truncates: 15 at ratio 1.5 is stored as
                // 22, and the getter returns that scaled value.
                base.ItemHeight = (int)(value * GraphicsUtils.DpiRatioX);
            }
        }

        public void CleanupSkinImages()
        {
            images = null;
            imagesSunken = null;
            imagesActive = null;
            imagesDisabled = null;
        }

        // Issue#2008: In skin manager, Dropdown controls are updated while they are invisible, thus their Text is not properly refreshed
        public override string Text
        {
            get
            {
                // Returns the selected item's string whenever the index is in range, so the
                // painted text follows the selection; otherwise it falls back to the base Text.
                if (SelectedIndex >= 0
                    && Items != null
                    && Items.Count > SelectedIndex)
                {
                    return Items[SelectedIndex].ToString();
                }
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// When true and any item is a MenuItem, every row gets a wider left margin to hold the
        /// check column.
        /// </summary>
        public bool ItemsCanBeChecked { get; set; }

        /// <summary>
        /// selectionValid is cleared by TriggerMenuItem when a disabled MenuItem is chosen;
        /// lastSelectedIndex is the last accepted index to go back to.
        /// </summary>
        private bool selectionValid = true;
        private int lastSelectedIndex = -1;

        private Rectangle RectangleListBox
        {
            get
            {
                // The visible row count, capped by MaxDropDownItems, times the row height: 3 items
                // with MaxDropDownItems 8 and rows of 20 give 60.
                int height = Math.Min(MaxDropDownItems, Items.Count) * (DrawMode == DrawMode.OwnerDrawVariable ? DropDownItemHeight : ItemHeight);
                int width = DropDownWidth;
                return new Rectangle(0, 0, width, height);
            }
        }

        // List of elements of the listbox
        private Rectangle RectangleListAndText
        {
            get
            {
                // Adds the display height of the closed box below the list area.
                Rectangle rect = RectangleListBox;
                rect.Height += (this.DisplayRectangle.Height);
                return rect;
            }
        }

        public KComboBox()
        {
            // UserPaint sends all painting of the closed box through OnPaint.
            SetStyle(ControlStyles.UserPaint, true);
            // When RegistryAccess.IsXpOrLower is true, classic double buffering with all painting
            // in WM_PAINT is used; otherwise the optimized buffer is used.
            if (RegistryAccess.IsXpOrLower)
            {
                SetStyle(ControlStyles.DoubleBuffer, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            }
            else
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            }

            ResizeRedraw = true;
            // OwnerDrawVariable makes the list call OnMeasureItem and OnDrawItem for each row.
            // Both row heights start from the default ItemHeight, before any DPI scaling.
            this.DrawMode = DrawMode.OwnerDrawVariable;
            this.DropDownItemHeight = ItemHeight;
            this.scaledItemHeight = ItemHeight;
            // DropDownList keeps the text area from being editable, so painting the text from Text
            // in OnPaint covers everything that is shown. It is set before the transparent back
            // colour, which an editable text area refuses.
            DropDownStyle = ComboBoxStyle.DropDownList;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            this.Font = new Font("Tahoma", 9, FontStyle.Regular, GraphicsUnit.Point);

            ItemsCanBeChecked = true;
        }

        // Returns true if the Parent form has a dark background color
        private bool IsDark()
        {
            // Walks up the parents to the first Form; with no Form ancestor the result is false. A
            // brightness under 0.5 counts as dark.
            Control f = Parent;
            while (f != null && !(f is Form))
            {
                f = f.Parent;
            }

            if (f != null)
            {
                return f.BackColor.GetBrightness() < 0.5f;
            }

            return false;
        }

        // Manages the glyph (clickable toggle on right of control)
        private Bitmap[] GlyphImages
        {
            get
            {
                return new Bitmap[] { imgGlyph, 
                    imgGlyphActive, 
                    imgGlyphDisabled, 
                    imgGlyphPressed 
                                    };
            }
        }

        private void SliceImages()
        {
            // Builds every skin bitmap once: it returns straight away while images is non-null,
            // and runs under a lock on this control.
            lock (this)
            {
                if (images != null)
                {
                    return;
                }

                IsDark();
                // The small size picks the Small variant of each sheet name.
                bool isSmall = CustomControlSize == ECustomControlSize.ccsSmall;

                string comboBoxFileName = isSmall ? "ComboBoxSmall" : "ComboBox";
                string glyphFileName = isSmall ? "ComboGlyphSmall" : "ComboGlyph";
                string checkFileName = isSmall ? "CheckBoxSmall" : "CheckBox";

                if (ColorScheme == ECustomControlColorScheme.ccsLightStyle)
                {
                    // Light style
                    comboBoxFileName = ControlImages.GetSkinDependentFileName(comboBoxFileName, true);
                    glyphFileName = ControlImages.GetSkinDependentFileName(glyphFileName, true);
                    checkFileName = ControlImages.GetSkinDependentFileName(checkFileName, true);
                }

                Bitmap bmOff = ControlImages.GetImage(comboBoxFileName);
                allImages = new Bitmap[4][];
                // The right padding keeps the button area out of the slices; it is scaled in the
                // same DPI bands as the glyph.
                int reducedWidth = GetRightButtonWidth(isSmall);

                // The sheet stacks four states, each a quarter of its height. Each one is sliced
                // with one scaled pixel of padding on the left, top and bottom.
                for (int i = 0; i < 4; i++)
                {
                    allImages[i] = ControlImages.SliceImage(bmOff, true, i,
                        new Size(bmOff.Width, bmOff.Height / 4),        // size of the subimage
                        new Padding(
                            (int)(1 * GraphicsUtils.DpiRatioX),
                            (int)(1 * GraphicsUtils.DpiRatioX),
                            reducedWidth,
                            (int)(1 * GraphicsUtils.DpiRatioX)));
                }

                // Set off images
                images = allImages[0];
                cWidth = images[0].Width;
                cHeight = images[0].Height;

                imagesSunken = allImages[1];
                imagesActive = allImages[2];
                imagesDisabled = allImages[3];

                // The base glyph is 5x8 and is multiplied by DPI band: ratio 1.25 gives 10x16, 2.5
                // gives 15x24, and anything above 3 gives 20x32.
                Size glyphSize = new Size(5, 8);
                if (GraphicsUtils.DpiRatioX > 1)
                {
                    if (GraphicsUtils.DpiRatioX <= 2)
                    {
                        glyphSize.Width *= 2;
                        glyphSize.Height *= 2;
                    }
                    else if (GraphicsUtils.DpiRatioX <= 3)
                    {
                        glyphSize.Width *= 3;
                        glyphSize.Height *= 3;
                    }
                    else
                    {
                        glyphSize.Width *= 4;
                        glyphSize.Height *= 4;
                    }
                }

                // Load glyphs
                Size tmpGlyphSize = ControlImages.GetImage(glyphFileName, -1, false).Size;
                // The height is divided by four before scaling: a 10x40 sheet at ratio 1.5 gives
                // 15x15.
                sizeToRenderGlyph = new Size((int)(tmpGlyphSize.Width * GraphicsUtils.DpiRatioX),
                    (int)(tmpGlyphSize.Height / 4 * GraphicsUtils.DpiRatioX));
                // These are copies and are owned by this control; Dispose releases them through
                // GlyphImages, as does a new slicing the copies it replaces.
                foreach (Bitmap bmp in GlyphImages)
                {
                    if (bmp != null)
                    {
                        bmp.Dispose();
                    }
                }
                // Sheet rows 0 to 3 become normal, active, pressed and disabled, in that order.
                imgGlyph = new Bitmap(ControlImages.GetImage(glyphFileName, true, 0, glyphSize));
                imgGlyphActive = new Bitmap(ControlImages.GetImage(glyphFileName, true, 1, glyphSize));
                imgGlyphPressed = new Bitmap(ControlImages.GetImage(glyphFileName, true, 2, glyphSize));
                imgGlyphDisabled = new Bitmap(ControlImages.GetImage(glyphFileName, true, 3, glyphSize));

                // Checkbox images
                Size checkBoxSize = ControlImages.GetImage(checkFileName, -1, false).Size;
                // The sprite size comes from the file the check is drawn from, which holds six
                // states.
                imgCheckSize = new Size(checkBoxSize.Width, checkBoxSize.Height / 6);
                // Row 5 of the check sheet is the image drawn beside checked menu items.
                imgCheck = ControlImages.GetImage(checkFileName, true, 5);

            }
        }
        /// <summary>
        /// The button width is scaled in the same DPI bands as the glyph size. At ratio 2.5, a
        /// normal-size control gets 13 * 3 = 39 pixels.
        /// </summary>
        private int GetRightButtonWidth(bool isSmall)
        {
            // Bands: a ratio of 1 or less keeps 13 or 11; above 1 up to 2 doubles; up to 3
            // triples; anything higher quadruples. A small control at ratio 1.5 gets 22.
            int reducedWidth = isSmall ? buttonRightWidthSmall : buttonRightWidth;
            if (GraphicsUtils.DpiRatioX > 1)
            {
                if (GraphicsUtils.DpiRatioX <= 2)
                {
                    reducedWidth *= 2;
                }
                else if (GraphicsUtils.DpiRatioX <= 3)
                {
                    reducedWidth *= 3;
                }
                else
                {
                    reducedWidth *= 4;
                }
            }
            return reducedWidth;
        }

        /// <summary>
        /// Called for each line of the listbox when it is painted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            try
            {
                // Slicing is done here too, in case a row is drawn before the first OnPaint.
                SliceImages();

                Rectangle luRect = e.Bounds;            // upper left corner of our rectangle

                Brush b = new SolidBrush(Color.Red);
                // The edit portion is painted by OnPaint, so only list rows with a valid index are
                // drawn here.
                bool isEditor = (e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit;
                bool isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
                bool focused = (e.State & DrawItemState.Focus) == DrawItemState.Focus;
                bool validItem = (e.Index >= 0);

                if (isEditor || !validItem)         // the second condition ignores the -1 item
                {
                    if (b != null)
                    {
                        b.Dispose();
                    }
                    return;
                }

                // The off-screen bitmap is sized for the largest possible dropdown plus the box
                // height, so each row can be drawn at its own e.Bounds coordinates.
                int bmHeight = MaxDropDownItems * (DrawMode == DrawMode.OwnerDrawVariable ? DropDownItemHeight : ItemHeight) + DisplayRectangle.Height;
                int bmWidth = DropDownWidth;

                // The light colours apply only when the registry light skin is on and the scheme
                // is ccsDefault.
                bool LightMode = RegistryAccess.UseLightUISkin
                    && ColorScheme == ECustomControlColorScheme.ccsDefault;

                using (Bitmap smallImage = new Bitmap(bmWidth, bmHeight))
                using (Graphics smallGr = Graphics.FromImage(smallImage))
                {

                    // Fill background with back color
                    using (Brush backColor = new SolidBrush(LightMode ? Color.White : Color.FromArgb(59, 59, 59)))
                    {
                        using (Brush fillBrush = new SolidBrush(LightMode ? Color.FromArgb(51, 55, 61) : Color.FromArgb(71, 75, 81)))
                        {
                            // Only this row's bounds are filled. The rest of the new bitmap stays
                            // transparent, so copying the whole bitmap to the origin later changes
                            // only this row.
                            smallGr.FillRectangle(backColor, e.Bounds);

                            var item = Items[e.Index];
                            var item_str = item.ToString();

                            // An item whose text is exactly "-" is drawn as a horizontal rule and
                            // is never highlighted.
                            bool isSeparator = item_str == "-";

                            // The highlight needs both the Selected and the Focus state.
                            bool isSelectedFocused = isSelected && focused && !isSeparator;
                            // Draw these in the correct order
                            if (isSelectedFocused)
                            {
                                smallGr.FillRectangle(fillBrush, luRect);
                            }
                            else
                            {
                                smallGr.FillRectangle(backColor, luRect);
                            }

                            MiscUtils.TraceMsg("Building element #{1} state='{2}' txt='{3}' in {0}", e.Bounds, e.Index, e.State, item_str);

                            // Draw text
                            StringFormat sf = new StringFormat();
                            sf.Alignment = StringAlignment.Near;
                            sf.FormatFlags |= StringFormatFlags.NoWrap;

                            bool containsMenuItems = false;
                            // A single MenuItem anywhere in the list moves every row's text right,
                            // plain strings included.
                            foreach (var x in Items)
                            {
                                if (x is MenuItem)
                                {
                                    containsMenuItems = true;
                                    break;
                                }
                            }

                            // The margin is 15 pixels with a check column and 1 otherwise, scaled
                            // and rounded up: 15 at ratio 1.25 is 18.75, which becomes 19.
                            int leftPadding = (int)Math.Ceiling((containsMenuItems && ItemsCanBeChecked ? 15 : 1) * GraphicsUtils.DpiRatioX);

                            SizeF textSize = smallGr.MeasureString(item_str, Font);
                            // The text is centred vertically in the row using its measured height.
                            Rectangle textRect = new Rectangle(luRect.X + leftPadding, luRect.Y + (int)(luRect.Height - textSize.Height) / 2,
                                luRect.Width - leftPadding, luRect.Height);

                            Color color = LightMode ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
                            if (isSelectedFocused)
                            {
                                color = LightMode ? QuarevelConstants.ColorForeLight3 : QuarevelConstants.ColorForeLight3;
                            }

                            if (item is MenuItem)
                            {
                                MenuItem mi = item as MenuItem;

                                if (mi.Checked)
                                {
                                    // The check is centred across the scaled 15-pixel column and
                                    // vertically in the row, and drawn at the sprite size times
                                    // DpiRatioX.
                                    Size imgSize = new Size((int)(imgCheckSize.Width * GraphicsUtils.DpiRatioX), (int)(imgCheckSize.Height * GraphicsUtils.DpiRatioX));
                                    Rectangle checkGlyphRect = new Rectangle(
                                        new Point(((int)(Math.Ceiling(15 * GraphicsUtils.DpiRatioX)) - imgCheck.Width) / 2,
                                            luRect.Y + (luRect.Height - imgCheck.Height) / 2),
                                        imgSize);

                                    smallGr.DrawImage(imgCheck, checkGlyphRect,
                                        new Rectangle(0, 0, imgCheck.Width, imgCheck.Height),
                                        GraphicsUnit.Pixel);
                                }
                                // Disabled menu items stay in the list but are greyed; choosing
                                // one is turned back by TriggerMenuItem.
                                if (!mi.Enabled)
                                {
                                    color = Color.Gray;
                                }
                            }

                            if (isSeparator)
                            {
                                // The rule runs at mid-height from x 5 to 10 pixels short of the
                                // row width.
                                smallGr.DrawLine(Pens.Black, 5, luRect.Y + luRect.Height / 2, luRect.Width - 10, luRect.Y + luRect.Height / 2);
                            }
                            else
                            {
                                using (Brush textBrush = new SolidBrush(color))
                                {
                                    smallGr.DrawString(item_str,
                                        e.Font, textBrush,
                                        textRect, sf);
                                }
                            }

                            if (sf != null)
                            {
                                sf.Dispose();
                            }
                            if (b != null)
                            {
                                b.Dispose();
                            }

                            // Add smallImage to Graphics
                            e.Graphics.DrawImage(smallImage, System.Drawing.Point.Empty);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any drawing failure is traced and swallowed, so no exception leaves OnDrawItem.
                MiscUtils.TraceMsg("Got exception in DrawItem of KComboBox: {0}", ex);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SliceImages();

            Graphics gr = e.Graphics;

            Console.WriteLine("ClipRect={0}", e.ClipRectangle);

            // The code reads Parent.BackColor, so it expects the control to have a parent; a
            // transparent parent colour leaves the surface uncleared.
            if (Parent.BackColor != Color.Transparent)
            {
                gr.Clear(Parent.BackColor);
            }

            // Later assignments win: disabled beats sunken, sunken beats focused, and focused
            // beats normal.
            Bitmap[] imgs = images;

            if (Focused)
            {
                imgs = imagesActive;
            }

            if (isSunken)
            {
                imgs = imagesSunken;
            }

            if (!Enabled)
            {
                imgs = imagesDisabled;
            }

            Rectangle rect = this.DisplayRectangle;

            // The slices are joined to fill the display size, which forms the whole closed box.
            Bitmap bm = ControlImages.BuildJoinedControl(imgs, rect.Size, false);

            Bitmap img = (Enabled ? imgGlyph : imgGlyphDisabled);

            // Draw image of combo
            bool isSmall = CustomControlSize == ECustomControlSize.ccsSmall;
            // The glyph is centred in the right button area: with a width of 100, a button of 13
            // and a glyph of 6, x is 100 - 19 / 2 = 91.
            Rectangle glyphRect = new Rectangle(rect.Width - ( GetRightButtonWidth(isSmall) + sizeToRenderGlyph.Width) / 2, 
                (rect.Height - sizeToRenderGlyph.Height) / 2,
                sizeToRenderGlyph.Width,
                sizeToRenderGlyph.Height);

            Rectangle srcGlyphRect = new Rectangle(new Point(0, 0), img.Size);

            // Draw box
            gr.DrawImage(bm, 0, 0);

            // Draw glyph
            gr.DrawImage(img, glyphRect, srcGlyphRect, GraphicsUnit.Pixel);

            // Draw text

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.FormatFlags |= StringFormatFlags.NoWrap;

            SizeF textSize = e.Graphics.MeasureString(Text, Font);
            // The text starts 5 pixels in, leaves 20 pixels clear on the right for the button, and
            // is centred on its measured height.
            Rectangle textRect = new Rectangle(5, (int)(this.Height - textSize.Height) / 2,
                this.DisplayRectangle.Width - 20, this.DisplayRectangle.Height);

            // Initialize font brush
            bool LightMode = RegistryAccess.UseLightUISkin
                && ColorScheme == ECustomControlColorScheme.ccsDefault;

            Color color = LightMode ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
            Brush brush = new SolidBrush(color);

            // Disabled text uses the shared Gray brush; the brush created here is disposed in both
            // cases.
            gr.DrawString(Text,
                Font, Enabled ? brush : Brushes.Gray, textRect, sf);
            brush.Dispose();
            sf.Dispose();
        }


        // For better performance when dynamic combo
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // The 1.0001 threshold treats ratios within rounding of 1 as unscaled. Only a larger
            // captured height is taken over, so this step never shrinks the rows.
            if (GraphicsUtils.DpiRatioX > 1.0001
                && scaledItemHeight > this.DropDownItemHeight)
            {
                // When we switch to higher DPI, ItemHeight setter is not used, so we must detect and adapt
                this.DropDownItemHeight = scaledItemHeight;
            }

            e.ItemHeight = this.DropDownItemHeight;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Focus, enter, location and drop-down changes each call Refresh, which repaints at
            // once so the state images are current.
            base.OnGotFocus(e);
            Refresh();
        }
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            Refresh();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Losing focus ends the sunken look that OnDropDown set.
            this.isSunken = false;
            Refresh();
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            Console.WriteLine("In dropdown DroppedDown: {0}", DroppedDown);
            this.isSunken = true;

            Refresh();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            Refresh();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Every key is marked handled with its KeyPress suppressed, and base is not called, so
            // KeyDown subscribers are never raised.
            e.SuppressKeyPress = true;
        }

        private void TriggerMenuItem()
        {
            // Acts only on an in-range selected MenuItem: an enabled one is clicked, and a
            // disabled one marks the selection invalid so the caller goes back to the previous
            // index.
            if (this.SelectedIndex >= 0
                && Items != null
                && Items.Count > SelectedIndex
                && Items[SelectedIndex] is MenuItem)
            {
                var mi = Items[SelectedIndex] as MenuItem;
                if (mi.Enabled)
                {
                    mi.PerformClick();
                }
                else
                {
                    selectionValid = false;
                }

                Refresh();
            }
        }

        /// <summary>
        /// Set by SetSelectedIndex so that the change it causes does not click a menu item; both
        /// selection handlers clear it again.
        /// </summary>
        bool menuClicksDisabled;

        public void SetSelectedIndex(int index)
        {
            // Equal indices are skipped, so the flag is raised only when a change will follow.
            if (SelectedIndex != index)
            {
                menuClicksDisabled = true;
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// Selects the first checked MenuItem without clicking it; if none is checked, the
        /// selection stays as it is.
        /// </summary>
        public void UpdateSelectedMenuIndex()
        {
            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i] is MenuItem)
                    {
                        var option = Items[i] as MenuItem;
                        if (option.Checked)
                        {
                            SetSelectedIndex(i);
                            return;
                        }
                    }
                }
            }
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            // The selection counts as valid until TriggerMenuItem says otherwise, so this has to
            // be reset before the trigger runs.
            selectionValid = true;
            base.OnSelectionChangeCommitted(e);
            Refresh();

            // Changes made through SetSelectedIndex skip the click, and the flag is cleared
            // afterwards for the next user commit.
            if (!menuClicksDisabled)
            {
                TriggerMenuItem();
            }

            menuClicksDisabled = false;

            // An accepted index is remembered. A rejected one goes back to lastSelectedIndex while
            // that is below Items.Count, otherwise the selection is cleared: choosing disabled
            // item 4 after item 2 sets the index back to 2.
            if (selectionValid)
            {
                lastSelectedIndex = SelectedIndex;
            }
            else if (Items != null && lastSelectedIndex < Items.Count)
            {
                SetSelectedIndex(lastSelectedIndex);
            }
            else
            {
                SetSelectedIndex(-1);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Clears menuClicksDisabled after every index change, including the one
            // SetSelectedIndex causes, and records the new index unless selectionValid was cleared
            // in the meantime.
            selectionValid = true;
            base.OnSelectedIndexChanged(e);
            Refresh();
            menuClicksDisabled = false;

            if (selectionValid)
            {
                lastSelectedIndex = SelectedIndex;
            }
            else if (Items != null && lastSelectedIndex < Items.Count)
            {
                SetSelectedIndex(lastSelectedIndex);
            }
            else
            {
                SetSelectedIndex(-1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The glyph copies belong to this control and are released after the base disposal;
            // the sliced state sets are not disposed here.
            base.Dispose(disposing);

            foreach (Bitmap bmp in GlyphImages)
            {
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }
        }
    }
}
