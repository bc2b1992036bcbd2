/*
 * List box that draws each entry itself, with an optional icon scaled to the row height placed
 * left of the entry's text. Icons are resized when added, stored with their text in ListItem
 * objects, and painted at that stored size in OnDrawItem. The ItemHeight setter applies the screen
 * DPI ratio.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Quarevel.Utils;

namespace ZaltaNix
{
    public class KListBox : ListBox
    {
        /// <summary>
        /// DesignMode is not yet set while a constructor runs, so the LicenseManager usage mode is
        /// checked as well.
        /// </summary>
        protected bool InDesignMode
        { get { return( this.DesignMode || System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime); } }
        
        public KListBox()
            : base()
        {
            try
            {
                this.DrawMode = DrawMode.OwnerDrawFixed;
            }
            catch (Exception excpt)
            {
                // A failure to switch to owner drawing is ignored in the designer and rethrown as
                // a wrapped exception at run time.
                if (!this.InDesignMode)
                {
                    throw new Exception(String.Format("Designer mode not set: {0}\n{1}", this.DesignMode, excpt.ToString()));
                }
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }

        /// <summary>
        /// Scales the icon to the current row height, keeping its aspect ratio and truncating the
        /// width. At row height 16, a 32 x 24 icon becomes 21 x 16.
        /// </summary>
        private Bitmap GetFittingIcon(Bitmap icon)
        {
            Size iconSize = icon.Size;
            int itemSize = this.ItemHeight;

            float ratio = (float)itemSize / (float)iconSize.Height;
            int width = (int)(iconSize.Width * ratio);

            Bitmap resized = new Bitmap(width, itemSize);
            Graphics g = Graphics.FromImage(resized);
            g.DrawImage(icon, new Rectangle(0, 0, width, itemSize));
            g.Dispose();
            return resized;
        }

        #region Accessors

        /// <summary>
        /// The stored value is scaled by the DPI ratio, and the getter returns that scaled value,
        /// so writing back what was read applies the ratio again. At ratio 1.5, setting 16 stores
        /// 24. Because the property hides the base one rather than overriding it, code holding a
        /// plain ListBox reference bypasses the scaling.
        /// </summary>
        public new int ItemHeight
        {
            get { return base.ItemHeight; }
            set
            {
                base.ItemHeight = (int)((float)value * GraphicsUtils.DpiRatioX);
            }
        }

        #endregion Accessors

        public void AddIconItem(Bitmap icon, string text)
        {
            // Get a sized image
            Bitmap bm = GetFittingIcon(icon);
            // The icon is sized for the row height at this moment; later ItemHeight changes don't
            // resize items already added.
            ListItem li = new ListItem(text, bm);

            this.Items.Add(li);
        }

        public void AddFolderItem(string text)
        {
            Bitmap bm = ControlImages.GetImage("FolderIcon");
            AddIconItem(bm, text);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // In the designer nothing is drawn, not even the background.
            if (InDesignMode)
            {
                return;
            }
            else
            {

                base.OnDrawItem(e);

                // Start with default
                e.DrawBackground();

                Graphics g = e.Graphics;

                Bitmap bm = null;
                int iconOffset = 0;
                // Only ListItem entries can carry an icon. It is drawn unscaled at the row's
                // top-left corner, and its width shifts the text right.
                if (e.Index >= 0 && Items[e.Index] != null && Items[e.Index] is ListItem)
                {
                    ListItem li = (ListItem)Items[e.Index];
                    bm = li.Icon;
                    if (bm != null)
                    {
                        g.DrawImage(bm, new Rectangle(e.Bounds.Location, bm.Size),
                                new Rectangle(0, 0, bm.Size.Width, bm.Size.Height), GraphicsUnit.Pixel);
                        iconOffset += bm.Width;
                    }
                }

                // Draw the item text after any icon
                if (e.Index >= 0)
                {
                    // A negative index gets only the background.
                    using (Brush textBrush = new SolidBrush(e.ForeColor))
                    {
                        g.DrawString(Items[e.Index].ToString(), e.Font, textBrush,
                            new Rectangle(e.Bounds.X + iconOffset, e.Bounds.Y, e.Bounds.Width - iconOffset, e.Bounds.Height));
                    }
                }
            }
        }

        #region Spoof Item Class

        /// <summary>
        /// Pairs display text with an icon. ToString returns the text, which the list box uses both
        /// for item display and for the drawn string.
        /// </summary>
        public class ListItem
        {
            private string txt;
            private Bitmap icon;

            public Bitmap Icon 
            {
                get { return icon; } 
                set { icon = value; }
            }

            public string Text
            {
                get { return txt; }
                set { txt = value; }
            }

            public ListItem(string txt, Bitmap icon)
            {
                this.txt = txt;
                this.icon = icon;
            }

            public override string ToString()
            {
                return txt;
            }
        }

        #endregion
    }
}
