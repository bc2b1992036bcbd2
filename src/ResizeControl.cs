/*
 * Offers a drop-down of output sizes derived from an image's original size. The entries are: keep,
 * half, two fixed MLS sizes when they apply, 1024 and 800 on the long side, and a custom size
 * last. FormatTextForSize fills resizeSizes and the item texts in parallel by index, then restores
 * the selection stored in RegistryAccess. Choosing the last item raises CustomSizeRequested and
 * asks the static CustomResizeHandler for a size, which replaces the last entry and is stored too.
 * Code that changes the list detaches HandleSizeIndexChanged first, so those changes neither
 * prompt for a custom size nor overwrite the stored index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Quarevel.Misc;
using System.Windows.Forms;

namespace ZaltaNix
{
    public class ResizeControl : UserControl
    {
        private Size[] resizeSizes;
        private string imgFileName;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cbxResizeSizes;
        private System.Windows.Forms.Label lblSaveSize;
        // Custom resizing request
        public delegate Size GetResizeDialogSizeHandler(Size imgSize, string imgFileName);
        /// <summary>
        /// Static, so it is shared by every instance. It is invoked without a null check when the
        /// custom item is chosen, so it has to be assigned before then.
        /// </summary>
        public static GetResizeDialogSizeHandler CustomResizeHandler { get; set; }
        public event EventHandler CustomSizeRequested;
        public bool ShowMls
        {
            // The MLS entries appear only when all three conditions hold; the ratio test checks
            // for 4:3.
            get { return RegistryAccess.IsRealEstateMode && LocalText.IsDefaultLanguage && IsImageRatioMls; }
        }

        public Size SizeToResizeTo
        {
            // Needs FormatTextForSize to have filled resizeSizes and an item to be selected. The
            // selected index maps straight into the array because items and sizes share the same
            // order.
            get { return resizeSizes[cbxResizeSizes.SelectedIndex]; }
        }
        private bool IsImageRatioMls
        {
            get
            {
                // A zero height, including Size.Empty before FormatTextForSize runs, returns false
                // rather than dividing by zero.
                if (curOriginalImageSize.Height == 0) {
                    return false;
                }
                // Example: 1600×1200 gives 1.333…, which is compared with 4/3 by
                // CropController.FloatEquals.
                return CropController.FloatEquals(4f / 3f, (float)curOriginalImageSize.Width / curOriginalImageSize.Height);
            }
        }

        /// <summary>
        /// Format templates that take width then height. Their order must match the resizeSizes
        /// indices, and the custom entry stays last.
        /// </summary>
        private List<string> originalSizeTexts = new List<string>(
            new string[] {
                LocalText.TextResizeOptionKeepOriginal, LocalText.TextResizeOptionHalfSize,
                LocalText.TextResizeOptionLowRes1024, LocalText.TextResizeOptionLowRes800,
                LocalText.TextResizeOptionCustomNoSizeSpecified });
        private Size curOriginalImageSize = Size.Empty;

        public ResizeControl()
        {
            InitializeComponent();
            // Starts with no selection; the handler is attached afterwards, so this assignment
            // does not run it.
            cbxResizeSizes.SelectedIndex = -1;
            cbxResizeSizes.SelectedIndexChanged += new EventHandler(HandleSizeIndexChanged);
        }

        public ResizeControl(string imgFileName)
            : this()
        {
            this.imgFileName = imgFileName;
        }

        /// <summary>
        /// An empty size leaves the custom slot, its text and the stored value unchanged.
        /// </summary>
        private void SetCustomSize(Size newCustSize)
        {
            if (newCustSize != Size.Empty) {
                // Detached so that replacing the item text cannot re-enter HandleSizeIndexChanged
                // and prompt for a custom size again.
                cbxResizeSizes.SelectedIndexChanged -= new EventHandler(HandleSizeIndexChanged);
                resizeSizes[resizeSizes.Length - 1] = newCustSize;
                cbxResizeSizes.Items[resizeSizes.Length - 1] = string.Format(LocalText.TextResizeOptionCustom, newCustSize.Width, newCustSize.Height);
                cbxResizeSizes.SelectedIndexChanged += new EventHandler(HandleSizeIndexChanged);
                RegistryAccess.ResizeSizeCustomSize = newCustSize;
            }
        }

        private void SetStickySettings()
        {
            int sticky = RegistryAccess.ResizeSizeSelectedIndex;
            Size customSize = RegistryAccess.ResizeSizeCustomSize;
            // An out-of-range stored index falls back to the first entry. Example: a stored 5 when
            // no MLS entries are shown leaves only indices 0 to 4, so 0 is used.
            if (sticky < 0 || sticky >= cbxResizeSizes.Items.Count) {
                sticky = 0;
            }
            // A stored custom choice with no stored custom size also falls back to 0.
            if (sticky == cbxResizeSizes.Items.Count - 1 && customSize == Size.Empty) {
                sticky = 0;
            }
            // Writes the stored custom size into the last slot before selecting, so the custom
            // item shows real numbers.
            SetCustomSize(customSize);
            cbxResizeSizes.SelectedIndexChanged -= new EventHandler(HandleSizeIndexChanged);
            cbxResizeSizes.SelectedIndex = sticky;
            cbxResizeSizes.SelectedIndexChanged += new EventHandler(HandleSizeIndexChanged);
        }

        private void HandleSizeIndexChanged(object sender, EventArgs e)
        {
            if (cbxResizeSizes.SelectedIndex == cbxResizeSizes.Items.Count - 1) {
                if (CustomSizeRequested != null) {
                    CustomSizeRequested(this, null);
                }
                SetCustomSize(CustomResizeHandler(curOriginalImageSize, imgFileName));
            }
            // SetStickySettings reads this index back on the next FormatTextForSize. While MLS
            // entries are shown, 0 is stored in place of the current index.
            if (ShowMls) {
                RegistryAccess.ResizeSizeSelectedIndex = 0;
            } else {
                RegistryAccess.ResizeSizeSelectedIndex = cbxResizeSizes.SelectedIndex;
            }
        }

        private void SetResizeSizes()
        {
            // Index of the 1024 entry: 2 normally, and 4 when the two MLS entries come first.
            int firstSize = 2;
            // Entries an earlier call added are dropped first, so each call lists them once at most.
            originalSizeTexts.Remove(LocalText.TextResizeOptionMlsHiRes);
            originalSizeTexts.Remove(LocalText.TextResizeOptionMlsStandard);
            if (ShowMls) {
                // Inserting at 2 twice puts the hi-res entry before the standard one.
                originalSizeTexts.Insert(2, LocalText.TextResizeOptionMlsStandard);
                originalSizeTexts.Insert(2, LocalText.TextResizeOptionMlsHiRes);
                firstSize = firstSize + 2;
            }

            // Five or seven slots. The last one stays Size.Empty for the custom size until
            // SetCustomSize fills it.
            resizeSizes = new Size[originalSizeTexts.Count];
            resizeSizes[0] = curOriginalImageSize;
            // Integer division rounds down; for example, 1001×751 becomes 500×375.
            resizeSizes[1] = new Size(curOriginalImageSize.Width / 2, curOriginalImageSize.Height / 2);
            if (ShowMls) {
                resizeSizes[2] = new Size(1000, 750);
                resizeSizes[3] = new Size(640, 480);
            }

            double ratio = (double)curOriginalImageSize.Width / curOriginalImageSize.Height;
            int[] sizes = new int[] { 1024, 800 };
            for (int i = 0; i < sizes.Length; ++i) {
                int size = sizes[i];
                // Fits the long side to the target size. Example: 3000×4000 has ratio 0.75, so
                // 1024 gives 768×1024. For 4000×3000 the ratio is 1.333…, so 800 gives 800×600.
                if (curOriginalImageSize.Height > curOriginalImageSize.Width) {
                    resizeSizes[firstSize + i] = new Size((int)Math.Floor(size * ratio), size);
                } else {
                    resizeSizes[firstSize + i] = new Size(size, (int)Math.Floor(size / ratio));
                }
            }
        }

        /// <summary>
        /// Must be called before the list is used; items beyond this image's sizes are removed.
        /// </summary>
        public void FormatTextForSize(Size imgOriginalSize)
        {
            curOriginalImageSize = imgOriginalSize;
            SetResizeSizes();
            // Adds missing items so item indices line up with resizeSizes before each text is
            // formatted.
            for (int i = 0; i < resizeSizes.Length; ++i) {
                if (cbxResizeSizes.Items.Count <= i) {
                    cbxResizeSizes.Items.Add(string.Empty);
                }
                cbxResizeSizes.Items[i] = string.Format(originalSizeTexts[i], resizeSizes[i].Width, resizeSizes[i].Height);
            }
            cbxResizeSizes.SelectedIndexChanged -= new EventHandler(HandleSizeIndexChanged);
            // Trims leftover items when the list shrinks, for example from 7 to 5 after a 4:3
            // image, with the handler detached while it does so.
            while (cbxResizeSizes.Items.Count > resizeSizes.Length) {
                cbxResizeSizes.Items.RemoveAt(resizeSizes.Length);
            }
            cbxResizeSizes.SelectedIndexChanged += new EventHandler(HandleSizeIndexChanged);
            SetStickySettings();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResizeControl));
            this.cbxResizeSizes = new System.Windows.Forms.ComboBox();
            this.lblSaveSize = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbxResizeSizes
            // 
            this.cbxResizeSizes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxResizeSizes, "cbxResizeSizes");
            this.cbxResizeSizes.Name = "cbxResizeSizes";
            // 
            // lblSaveSize
            // 
            resources.ApplyResources(this.lblSaveSize, "lblSaveSize");
            this.lblSaveSize.Name = "lblSaveSize";
            // 
            // ResizeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblSaveSize);
            this.Controls.Add(this.cbxResizeSizes);
            this.Name = "ResizeControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
