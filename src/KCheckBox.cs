/*
 * Draws a check box whose box is a sprite cut from a skin image and whose label is painted by hand
 * beside it. Setting ColorScheme empties the bitmap cache, and the next OnPaint refills it through
 * LoadImages, so a scheme change shows on the following repaint. OnPaint picks a bitmap through
 * ImageOn or ImageOff from Checked, Enabled and CustomControlSize. It scales that bitmap into a
 * square at the left or right edge according to CheckAlign, then draws the text next to it.
 * Disabled text is drawn embossed against the first non-transparent background found up the parent
 * chain.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZaltaNix;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    public class KCheckBox : CheckBox, IQuarevelControl
    {
        public ECustomControlSize CustomControlSize { get; set; }
        private ECustomControlColorScheme colorScheme;

        public ECustomControlColorScheme ColorScheme
        {
            get
            {
                return colorScheme;
            }
            set
            {
                colorScheme = value;
                // Only drops the cached bitmaps and the loaded flag; nothing is repainted here,
                // and the next OnPaint reloads from the file that matches the new scheme.
                CleanupSkinImages();
            }
        }

        public KCheckBox()
        {
            // The control accepts a transparent BackColor only once this style is on, so the style
            // has to be set before the colour.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            this.Font = new Font("Tahoma", 9, FontStyle.Regular, GraphicsUnit.Point);
        }


        /// <summary>
        /// The eight sprite slices are filled together by LoadImages and cleared together by
        /// CleanupSkinImages; they stay null until the first paint.
        /// </summary>
        private Bitmap imgOff;
        private Bitmap imgOn;
        private Bitmap imgOffSmall;
        private Bitmap imgOnSmall;
        private Bitmap imgOffDisabled;
        private Bitmap imgOnDisabled;
        private Bitmap imgOffSmallDisabled;
        private Bitmap imgOnSmallDisabled;

        /// <summary>
        /// One sprite row: the full sheet width and a sixth of its height. OnPaint uses its width
        /// to limit the size of the drawn box.
        /// </summary>
        private Size imgSize;
        /// <summary>
        /// Stays false until LoadImages has run, and CleanupSkinImages sets it back to false;
        /// OnPaint checks it before it reads any bitmap.
        /// </summary>
        bool imagesLoaded;

        /// <summary>
        /// Picks the checked slice from Enabled and the size; every size other than ccsSmall uses
        /// the normal-size field.
        /// </summary>
        private Bitmap ImageOn
        {
            get
            {
                if (this.Enabled)
                {
                    if (CustomControlSize != ECustomControlSize.ccsSmall)
                    {
                        return imgOn;
                    }
                    else
                    {
                        return imgOnSmall;
                    }
                }
                else
                {
                    if (CustomControlSize != ECustomControlSize.ccsSmall)
                    {
                        return imgOnDisabled;
                    }
                    else
                    {
                        return imgOnSmallDisabled;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the same choice as ImageOn, but among the unchecked slices.
        /// </summary>
        private Bitmap ImageOff
        {
            get
            {
                if (this.Enabled)
                {
                    if (CustomControlSize != ECustomControlSize.ccsSmall)
                    {
                        return imgOff;
                    }
                    else
                    {
                        return imgOffSmall;
                    }
                }
                else
                {
                    if (CustomControlSize != ECustomControlSize.ccsSmall)
                    {
                        return imgOffDisabled;
                    }
                    else
                    {
                        return imgOffSmallDisabled;
                    }
                }
            }
        }

        /// <summary>
        /// Only drops the references; no bitmap is disposed here.
        /// </summary>
        public void CleanupSkinImages()
        {
            this.imgOff = null;
            this.imgOn = null;
            this.imgOffSmall = null;
            this.imgOnSmall = null;
            this.imgOffDisabled = null;
            this.imgOnDisabled = null;
            this.imgOffSmallDisabled = null;
            this.imgOnSmallDisabled = null;
            imagesLoaded = false;
        }

        private void LoadImages()
        {
            // Need to know the # of sprites in the file to compute the sprite height
            Size szCheckboxSprite = ControlImages.GetImage("CheckBox", -1, false).Size;
            // The sheet stacks six states vertically, so a 16x96 sheet gives 16x16 sprites.
            imgSize = new Size(szCheckboxSprite.Width, szCheckboxSprite.Height / 6);
            // The light variant of the file name is asked for only when the scheme is
            // ccsLightStyle.
            string checkFileName = ControlImages.GetSkinDependentFileName("CheckBox",
                ColorScheme == ECustomControlColorScheme.ccsLightStyle);

            // Rows 0 and 3 are used for off and on, and rows 2 and 5 for their disabled forms; the
            // small fields take the same rows as the normal ones.
            imgOff = ControlImages.GetImage(checkFileName, true, 0);
            imgOn = ControlImages.GetImage(checkFileName, true, 3);

            imgOffSmall = ControlImages.GetImage(checkFileName, true, 0);
            imgOnSmall = ControlImages.GetImage(checkFileName, true, 3);

            imgOffDisabled = ControlImages.GetImage(checkFileName, true, 2);
            imgOnDisabled = ControlImages.GetImage(checkFileName, true, 5);


            imgOffSmallDisabled = ControlImages.GetImage(checkFileName, true, 2);
            imgOnSmallDisabled = ControlImages.GetImage(checkFileName, true, 5);
            imagesLoaded = true;
        }

        /// <summary>
        /// Walks from this control up the Parent chain, skipping transparent back colours. If every
        /// ancestor is transparent, or there is no parent, it returns Control.DefaultBackColor.
        /// </summary>
        private Color GetFirstParentNonTransparentColor()
        {
            Control c = this;

            while (c != null && c.BackColor == Color.Transparent)
            {
                c = c.Parent;
            }

            return (c == null) ? Control.DefaultBackColor : c.BackColor;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Loading waits for the first paint, and runs again after a scheme change has cleared
            // the cache.
            if (!imagesLoaded)
            {
                LoadImages();
            }
            Graphics gr = e.Graphics;

            gr.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Painting the background first lets the transparent back colour show the parent; the
            // box and text are then drawn on top of it.
            this.InvokePaintBackground(this, e);

            Bitmap bm = Checked ? ImageOn : ImageOff;

            Rectangle rect = this.ClientRectangle;
            // The source is the whole slice, so the slice is stretched to fill the destination
            // square.
            Rectangle srcImageRect = new Rectangle(0, 0, bm.Width, bm.Height);


            // Make image square with width the <padding> pixels of the check box 
            int diameter = Math.Min(SystemInformation.MenuCheckSize.Width, (int)(imgSize.Width * GraphicsUtils.DpiRatioX));

            // Only MiddleLeft puts the box on the left; every other CheckAlign puts it at the
            // right edge. The box is centred vertically: in a 24-pixel-high client area with
            // diameter 13 it spans y 5 to 18.
            if (this.CheckAlign == ContentAlignment.MiddleLeft)
            {
                rect = Rectangle.FromLTRB(0, (rect.Height - diameter) / 2,
                    diameter, (rect.Height + diameter) / 2);
            }
            else
            {
                // The box starts one pixel further left than the diameter, so the right-hand
                // square is diameter + 1 wide.
                rect = Rectangle.FromLTRB(rect.Right -
                    diameter - 1, (rect.Height - diameter) / 2,
                    rect.Right, (rect.Height + diameter) / 2);
            }

            gr.DrawImage(bm, rect, srcImageRect, GraphicsUnit.Pixel);

            // Draw text
            int spaceFromImage = (int)(diameter * 1.25);

            // The gap is a quarter of the diameter beyond the box: a diameter of 16 gives a
            // 20-pixel shift or width cut.
            Rectangle textRect = this.ClientRectangle;
            // The text is shifted right past a box on the left, and ends before a box on the right.
            if (this.CheckAlign == ContentAlignment.MiddleLeft)
                textRect.Offset(spaceFromImage, 0);
            else
                textRect.Width -= spaceFromImage;
            // The enabled brush is created here and disposed at the end. The system GrayText brush
            // is shared and must not be disposed, which is why the disposal below tests Enabled.
            Brush brush = this.Enabled ? new System.Drawing.SolidBrush(this.ForeColor) : SystemBrushes.GrayText;
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;


            if (this.Enabled)
            {
                gr.DrawString(this.Text, Font, brush, textRect, sf);
            }
            else
            {
                // DrawStringDisabled needs a real background colour for its embossed effect, so a
                // transparent BackColor is replaced by the colour found up the parent chain.
                ControlPaint.DrawStringDisabled(gr, this.Text, Font, GetFirstParentNonTransparentColor(),
                    textRect, sf);
            }
            if (this.Enabled)
                brush.Dispose();
            sf.Dispose();
        }

    }
}
