/*
 * Draws a radio button from skin bitmaps instead of the system glyph, with its label beside it.
 * The images are fetched by LoadImages, first from the constructor and later from OnPaint after
 * ColorScheme has dropped them through CleanupSkinImages, so a scheme change shows on the next
 * paint. OnPaint picks one of four bitmaps from Checked and Enabled, scales it into a square at
 * the left or right edge, and draws the text in the remaining area. With Appearance set to Button,
 * only the background is painted.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    public class KRadioButton : System.Windows.Forms.RadioButton, IQuarevelControl
    {

        /// <summary>
        /// Skin bitmaps, one per state. They are all null between CleanupSkinImages and the next
        /// LoadImages, so every use must be preceded by the imagesLoaded check.
        /// </summary>
        private Bitmap  imgOff;
        private Bitmap  imgOn;
        private Bitmap  imgFocus;
        private Bitmap  imgDisabledOff;
        private Bitmap  imgDisabledOn;
        /// <summary>
        /// Holds the width of the "RadioButtons" image and one sixth of its height. OnPaint uses
        /// the width, scaled by the DPI ratio, as the glyph side.
        /// </summary>
        private Size    imgSize;
        private bool imagesLoaded = false;

        private ECustomControlColorScheme colorScheme = ECustomControlColorScheme.Dark;


        /// <summary>
        /// LoadImages runs before any caller can set ColorScheme, so the first images are those of
        /// the default Dark scheme until the setter discards them.
        /// </summary>
        public KRadioButton()
        {
            // include resources:
            ResourceManager rm = new ResourceManager("ZaltaNix.ControlImages", this.GetType().Assembly);

            // load images:
            LoadImages();

            // This must follow LoadImages, which enables SupportsTransparentBackColor, because
            // WinForms rejects a transparent BackColor on a control without that style.
            this.BackColor = System.Drawing.Color.Transparent;

            this.Font = new Font("Tahoma", 9);
        }
        
        /// <summary>
        /// Setting the scheme, even to the same value, only drops the cached bitmaps. The images
        /// for the new scheme are loaded at the next OnPaint.
        /// </summary>
        public ECustomControlColorScheme ColorScheme
        {
            get
            {
                return colorScheme;
            }
            set
            {
                colorScheme = value;

                CleanupSkinImages();
            }
        }


        public void CleanupSkinImages()
        {
            imgOff = null;
            imgOn = null;
            imgFocus = null;
            imgDisabledOff = null;
            imgDisabledOn = null;

            imagesLoaded = false;
        }



        /// <summary>
        /// Load images.
        /// </summary>
        private void LoadImages()
        {
            Size imgAllSize = ControlImages.GetImage("RadioButtons", -1f, false).Size;
            imgSize = new Size(imgAllSize.Width, imgAllSize.Height / 6);

            // The Light flag selects the scheme-specific file, while the size above is read from
            // the plain "RadioButtons" name.
            string imagePath = ControlImages.GetSkinDependentFileName("RadioButtons", ColorScheme == ECustomControlColorScheme.Light);

            // The third argument selects the image for each state: off, focus, disabled off, on
            // and disabled on use 0, 1, 2, 3 and 5.
            imgOff = ControlImages.GetImage(imagePath, true, 0);
            imgOn = ControlImages.GetImage(imagePath, true, 3);
            imgFocus = ControlImages.GetImage(imagePath, true, 1);
            imgDisabledOff = ControlImages.GetImage(imagePath, true, 2);
            imgDisabledOn = ControlImages.GetImage(imagePath, true, 5);

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            imagesLoaded = true;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Reloads after CleanupSkinImages so that the current ColorScheme is used.
            if (!imagesLoaded)
            {
                LoadImages();
            }

            // Paints the background directly, since base.OnPaint is never called, and in Button
            // appearance nothing else is drawn.
            InvokePaintBackground(this, e);

            // not a button:
            if (this.Appearance != System.Windows.Forms.Appearance.Button)
            {

                Graphics g = e.Graphics;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // determine the ClipRect and the Bitmap to draw
                Bitmap current = this.Checked ? (this.Enabled ? imgOn : imgDisabledOn) : (this.Enabled ? imgOff : imgDisabledOff);
                Rectangle imgFullRect = new Rectangle(0, 0, current.Width, current.Height);

                Size menuCheckSize = System.Windows.Forms.SystemInformation.MenuCheckSize;
                // The glyph side is the smaller of the system menu check width and the DPI-scaled
                // image width. For example, a 13 px image at DpiRatioX 1.5 gives 19, which a 15 px
                // menu check caps to 15.
                int imgWidth = Math.Min(menuCheckSize.Width, (int)(imgSize.Width * GraphicsUtils.DpiRatioX));

                // draw image:
                Rectangle cbRect = this.ClientRectangle;
                if (this.CheckAlign == ContentAlignment.MiddleLeft)
                {
                    // Centres the square vertically: a 24 px tall client with a 15 px glyph gives
                    // top 4 and bottom 19. Any CheckAlign other than MiddleLeft places the glyph
                    // at the right edge instead.
                    cbRect = Rectangle.FromLTRB(0, (cbRect.Height - imgWidth) / 2, imgWidth, (cbRect.Height + imgWidth) / 2);
                }
                else
                {
                    cbRect = Rectangle.FromLTRB(cbRect.Right - imgWidth - 1, (cbRect.Height - imgWidth) / 2, cbRect.Right, (cbRect.Height + imgWidth) / 2);
                }

                g.DrawImage(current, cbRect, imgFullRect, GraphicsUnit.Pixel);
 
                // draw text:
                int startX = Math.Max(SystemInformation.MenuCheckSize.Width, current.Width);

                // setup the text area
                Rectangle textArea = this.ClientRectangle;
                // The text is shifted right past a glyph on the left, and ends before a glyph on
                // the right, by the wider of the menu check width and the unscaled bitmap width.
                if (this.CheckAlign == ContentAlignment.MiddleLeft)
                    textArea.Offset(startX, 0);
                else
                    textArea.Width -= startX;

                // SystemBrushes.GrayText is a shared system brush, so only the SolidBrush created
                // for the enabled case is disposed below.
                Brush br = this.Enabled  ? new SolidBrush(this.ForeColor) : SystemBrushes.GrayText;

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;

                // Disabled text is drawn by ControlPaint in its disabled style, derived from
                // BackColor, so br is not used on that path.
                if (this.Enabled)
                {
                    g.DrawString(this.Text, this.Font, br, textArea, format);
                }
                else
                {
                    // need to use this.BackColor value
                    ControlPaint.DrawStringDisabled(g, this.Text, this.Font, this.BackColor, textArea, format);

                }
                if (this.Enabled)
                    br.Dispose();
                format.Dispose();
            }

        }
    }
}
