/*
 * A skinned WinForms button that paints itself from bitmap strips, chosen by its control type and
 * colour scheme. Images load lazily: OnPaint calls SliceImages whenever allImages is null. Setting
 * ControlType or ColorScheme clears that cache, so the next paint reloads. Mouse, click, enabled
 * and toggle changes update state flags and call Refresh. OnPaint combines those flags to pick one
 * set of face slices, then builds the face, glyph and text into the cached bitmap bmp. It rebuilds
 * bmp only when the joined face reference, the text or redrawingNeeded differ from the last build.
 * Push buttons under the same parent form a group: selecting one clears the others and raises
 * ButtonPushed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Quarevel.Utils;
using Quarevel.Misc;
using ZaltaNix.Utils;
using System.Drawing.Drawing2D;

namespace ZaltaNix
{
    /// <summary>
    /// IsSkinDependent below reports false for this IQuarevelControl.
    /// </summary>
    [CLSCompliant(true)]
    public class KButton : Button, IQuarevelControl

    {
        private ResourceManager resources;
        /// <summary>
        /// These four hold rows 0 to 3 of allImages: normal, sunken, active and disabled. OnPaint
        /// picks one set by state and passes it to BuildJoinedControl. imagesActive is assigned but
        /// not chosen by OnPaint.
        /// </summary>
        private Bitmap[] images;
        private Bitmap[] imagesSunken;
        private Bitmap[] imagesActive;
        private Bitmap[] imagesDisabled;
        /// <summary>
        /// Bottom and top halves of the push-button face image. OnPaint uses them instead of the
        /// rows above for push and toggle buttons.
        /// </summary>
        private Bitmap[] imagesPushed;
        private Bitmap[] imagesUnPushed;
        /// <summary>
        /// Null means the images have not been sliced for the current type or scheme. OnPaint tests
        /// it before drawing, and the ControlType and ColorScheme setters reset it.
        /// </summary>
        private Bitmap[][] allImages = null;
        /// <summary>
        /// These are loaded only when IsRoundedButton is true, so they stay null. BuildImageButton
        /// then draws the glyph alone.
        /// </summary>
        private Bitmap imgRound;
        private Bitmap imgRoundSunken;
        private Bitmap imgRoundActive;
        private Bitmap imgRoundDisabled;
        /// <summary>
        /// For disclosure types, imgGlyph and imgGlyphSunken are the collapsed and expanded arrows.
        /// For image buttons, the four fields are state images 0 to 3 of the glyph strip.
        /// </summary>
        private Bitmap imgGlyph;
        private Bitmap imgGlyphSunken;
        private Bitmap imgGlyphActive;
        private Bitmap imgGlyphDisabled;
        /// <summary>
        /// IsSunken needs both flags. Pressing and then moving the pointer off the button shows the
        /// normal face again until it returns.
        /// </summary>
        private bool mouseIsDown = false;
        private bool mouseIsOver = false;
        private bool isMousePressed = false;
        /// <summary>
        /// Size of the first normal slice, used as the border margin when sizing the control and
        /// placing the icon. Both stay 0 until a paint has run SliceImages.
        /// </summary>
        private int cWidth = 0;
        private int cHeight = 0;
        private Font curFont = new System.Drawing.Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// Measured on every paint. SetText and AutoSize use the value from the latest paint.
        /// </summary>
        private Size textSize;
        private bool autoSize;
        private bool isExpanded = false;
        private bool isPushButton = false;
        private bool isToggleButton = false;
        /// <summary>
        /// Name of the push-face image, with "ButtonPush3" used while this is null. When it is set,
        /// a disabled button keeps its push faces instead of the disabled row.
        /// </summary>
        private string pushButtonFace = null;
        private bool selectePushButton = false;
        private ECustomControlType ctrlType;
        private ECustomControlColorScheme colorScheme;
        /// <summary>
        /// Unscaled glyph sizes, read for disclosure types and multiplied by
        /// GraphicsUtils.DpiRatioX when the arrow is drawn.
        /// </summary>
        private Size glyphSize = new Size(0, 0);
        private Size glyphSunkenSize = new Size(0, 0);
        // event
        public delegate void ButtonPushedHandler(object sender);
        /// <summary>
        /// Raised by the IsSelectePushButton setter after the button group has been updated.
        /// </summary>
        public event ButtonPushedHandler ButtonPushed;



        /// <summary>
        /// Declared separately from Button.AutoSize. When true, OnPaint resizes the control on
        /// every paint to fit the measured text and any icon.
        /// </summary>
        public bool AutoSize
        {
            get { return autoSize; }
            set { autoSize = value; }
        }

        /// <summary>
        /// Chooses between the expanded and collapsed disclosure glyph. redrawingNeeded is set
        /// because the glyph is baked into the cached bmp, which is reused otherwise.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                redrawingNeeded = true;

                ThreadSafeAccess.InvokeRefresh(this);

            }
        }

        public bool IsPushButton
        {
            get { return isPushButton; }
            set { isPushButton = value; }
        }

        public bool IsToggleButton
        {
            get { return isToggleButton; }
            set { isToggleButton = value; }
        }

        public bool IsFlatButton { get; set; }
  

        public string PushButtonFace
        {
            get { return pushButtonFace; }
            set { pushButtonFace = value; }
        }

        /// <summary>
        /// The setter does not read the assigned value: any assignment selects this button. It
        /// first clears every other KButton sibling under the same Parent that has IsPushButton
        /// set, refreshing each one. It then refreshes itself and raises ButtonPushed.
        /// </summary>
        public bool IsSelectePushButton
        {
            get { return selectePushButton; }
            set
            {
                if (Parent != null)
                    foreach (Control c in Parent.Controls)
                    {
                        KButton btn = c as KButton;
                        if (btn != null && btn != this && btn.IsPushButton)
                        {
                            // Writing the field directly, not the property, keeps siblings from
                            // re-running the group logic and raising their own ButtonPushed.
                            btn.selectePushButton = false;
                            btn.Refresh();
                        }
                    }
                this.selectePushButton = true;
                Refresh();
                if (ButtonPushed != null)
                    ButtonPushed(this);
            }
        }

        /// <summary>
        /// Only drops references, without disposing. allImages becomes null, so the next OnPaint
        /// runs SliceImages again.
        /// </summary>
        public void CleanupSkinImages()
        {
            images = null;
            imagesSunken = null;
            imagesActive = null;
            imagesDisabled = null;
            imagesPushed = null;
            imagesUnPushed = null;

            allImages = null;
            imgRound = null;
            imgRoundSunken = null;
            imgRoundActive = null;
            imgRoundDisabled = null;
            imgGlyph = null;
            imgGlyphSunken = null;
            imgGlyphActive = null;
            imgGlyphDisabled = null;
        }

        public ECustomControlType ControlType
        {
            get { return ctrlType; }
            set
            {
                ctrlType = value;

                // Clearing allImages is enough to make the next paint re-slice for the new type.
                allImages = null;
            }
        }

        public ECustomControlColorScheme ColorScheme
        {
            get { return colorScheme; }
            set
            {
                colorScheme = value;
                // Every image name passes through the scheme's dark flag, so all cached images are
                // dropped.
                CleanupSkinImages();
            }
        }

        private bool IsImageButton
        {
            get
            {
                // These types are drawn by BuildImageButton from glyph images. OnPaint returns
                // early for them without drawing text or using the cache.
                return ControlType == ECustomControlType.ButtonZoomInImage
                    || ControlType == ECustomControlType.ButtonZoomOutImage
                    || ControlType == ECustomControlType.ButtonUndo
                    || ControlType == ECustomControlType.ButtonRedo
                    || ControlType == ECustomControlType.ButtonUndoSmall
                    || ControlType == ECustomControlType.ButtonRedoSmall
                    || ControlType == ECustomControlType.ButtonFitImage
                    || ControlType == ECustomControlType.ButtonActualSizeImage
                    || ControlType == ECustomControlType.ButtonFillImage;
            }
        }

        /// <summary>
        /// Returns a constant false, so the round background images are never loaded.
        /// </summary>
        private bool IsRoundedButton
        {
            get
            {
                return false;
            }
        }

        private bool IsSunken
        {
            // True only while a press that began on the button continues with the pointer still
            // over it.
            get { return mouseIsDown && mouseIsOver; }
        }

        public KButton()
        {
            // Loads named images from the ZaltaNix.ControlImages resources of this assembly.
            resources = new ResourceManager("ZaltaNix.ControlImages", GetType().Assembly);

            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Older systems get the plain DoubleBuffer style and newer ones OptimizedDoubleBuffer.
            // Both are combined with AllPaintingInWmPaint to paint in one pass.
            if (RegistryAccess.IsXpOrLower)

                SetStyle(ControlStyles.DoubleBuffer, true);
            else
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // Makes a resize repaint the whole control, which matters because the face is
            // assembled to the current Size.
            ResizeRedraw = true;
        }

        /// <summary>
        /// Sets up the button as the default constructor does, then gives it its type.
        /// </summary>
        public KButton(ECustomControlType ctrlType) : this()
        {
            // Goes through the property so allImages is cleared.
            this.ControlType = ctrlType;
        }

        /// <summary>
        /// Picks the strip name and its slice count (rowNumber) from ControlType. The default is
        /// "ButtonsAction" with 8. Each if tests a different type, so at most one branch changes
        /// the defaults. Disclosure types also load their arrow glyphs, and image buttons load
        /// glyph state images. Finally the strip is cut into four state rows and the push face into
        /// two halves, and cWidth and cHeight are set from the first slice.
        /// </summary>
        private void SliceImages()
        {
            bool isDark = ColorScheme == ECustomControlColorScheme.Dark;
            int rowNumber = 8;
            string imageFName = "ButtonsAction";
            if (ControlType == ECustomControlType.WorkflowButton)
                imageFName = "ButtonsWorkflow";
            if (ControlType == ECustomControlType.WorkflowButtonNoHighlight)
                imageFName = "ButtonsWorkflowNoHighlight";
            if (ControlType == ECustomControlType.TutorialButton)
                imageFName = "ButtonsTutorial";
            if (ControlType == ECustomControlType.DisclosureButton)
            {
                imageFName = "ButtonsDisclosure";
                imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", isDark));
                imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", isDark));
                // The sizes come from a separate GetImage call with a -1 argument, not from the
                // bitmaps loaded above. These sizes decide the drawn rectangle.
                glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", isDark), -1).Size;
                glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", isDark), -1).Size;
                rowNumber = 4;
            }
            if (ControlType == ECustomControlType.DisclosureSettingsButton)
            {
                imageFName = "ButtonsDisclosureSettings";
                imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrow", isDark));
                imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrowExpanded", isDark));
                glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrow", isDark), -1).Size;
                glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrowExpanded", isDark), -1).Size;
                rowNumber = 4;
            }
            // Uses the same strip as DisclosureSettingsButton but loads no glyph, so no arrow
            // images are set for it here.
            if (ControlType == ECustomControlType.DisclosureArrowButton)
            {
                imageFName = "ButtonsDisclosureSettings";
                rowNumber = 4;
            }
            if (ControlType == ECustomControlType.DisclosureButtonAdOptions)
            {
                imageFName = "ButtonsDisclosureAdditionalOptions";
                imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", isDark));
                imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", isDark));
                glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", isDark), -1).Size;
                glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", isDark), -1).Size;
                rowNumber = 4;
            }
            // Keeps the default strip with 4 slices. Its push face is loaded from
            // "ButtonsLightSmoothing" below.
            if (ControlType == ECustomControlType.ButtonLightSmoothing)
            {
                rowNumber = 4;
            }
            if (ControlType == ECustomControlType.ButtonProcess)
            {
                imageFName = "ButtonsProcess";
            }
            if (ControlType == ECustomControlType.ButtonProcessWF2)
            {
                imageFName = "ButtonsProcessApply";
            }
            if (ControlType == ECustomControlType.ButtonProcessDark)
            {
                imageFName = "ButtonsProcessDark";
            }
            if (ControlType == ECustomControlType.ButtonOkPAApply)
            {
                imageFName = "ButtonsOkPreviewAdjust";
            }
            if (ControlType == ECustomControlType.ButtonOkWf2)
            {
                imageFName = "ButtonsOk";
            }
            if (ControlType == ECustomControlType.ButtonCancelWf2)
            {
                imageFName = "ButtonsCancel";
            }
            if (ControlType == ECustomControlType.ButtonProcessLight)
            {
                imageFName = "ButtonsWhite";
            }
            if (ControlType == ECustomControlType.ButtonFitContinueMask)
            {
                imageFName = "ButtonsFit";
                rowNumber = 1;
            }
            if (ControlType == ECustomControlType.ButtonSplitActiveMask)
            {
                imageFName = "ButtonsSplit";
                rowNumber = 1;
            }
            if (ControlType == ECustomControlType.ButtonBrowseLoad)
            {
                imageFName = "ButtonsBrowseLoad";
            }
            if (ControlType == ECustomControlType.ButtonAdvRetApply)
            {
                imageFName = "ButtonsApplyCrop";
            }
            if (ControlType == ECustomControlType.ButtonViewDeghostResult)
            {
                imageFName = "ButtonsPreviewDeghosting";
            }
            if (ControlType == ECustomControlType.ButtonReset)
            {
                imageFName = "ButtonsReset";
            }
            if (ControlType == ECustomControlType.ButtonBrush)
            {
                imageFName = "ButtonsBrush";
                rowNumber = 1;
            }
            // Keeps the default "ButtonsAction" strip but cuts it into a single slice.
            if (ControlType == ECustomControlType.ButtonReplaceItem)
            {
                rowNumber = 1;
            }
            string nameBase = null;
            // Every type listed in IsImageButton has a matching branch below, so nameBase is set
            // before the glyph loads. The last argument selects glyph state 0 to 3: normal,
            // sunken, active, disabled.
            if (IsImageButton)
            {
                if (IsRoundedButton)
                {
                    imgRound = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", isDark), true, 0);
                    imgRoundSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", isDark), true, 1);
                    imgRoundActive = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", isDark), true, 2);
                    imgRoundDisabled = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", isDark), true, 3);
                }

                nameBase = null;
                if (ControlType == ECustomControlType.ButtonZoomInImage)
                    nameBase = "ButtonsZoomInGlyph";
                if (ControlType == ECustomControlType.ButtonZoomOutImage)
                    nameBase = "ButtonsZoomOutGlyph";
                if (ControlType == ECustomControlType.ButtonUndo)
                    nameBase = "ButtonsUndoGlyph";
                if (ControlType == ECustomControlType.ButtonRedo)
                    nameBase = "ButtonsRedoGlyph";
                if (ControlType == ECustomControlType.ButtonUndoSmall)
                    nameBase = "ButtonsUndoSmallGlyph";
                if (ControlType == ECustomControlType.ButtonRedoSmall)
                    nameBase = "ButtonsRedoSmallGlyph";
                if (ControlType == ECustomControlType.ButtonFitImage)
                    nameBase = "ButtonsFitGlyph";
                if (ControlType == ECustomControlType.ButtonActualSizeImage)
                    nameBase = "ButtonsActualSizeGlyph";
                if (ControlType == ECustomControlType.ButtonFillImage)
                    nameBase = "ButtonsFillGlyph";
                imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(nameBase, isDark), true, 0);
                imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(nameBase, isDark), true, 1);
                imgGlyphActive = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(nameBase, isDark), true, 2);
                imgGlyphDisabled = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(nameBase, isDark), true, 3);
            }


            // All names are resolved through GetSkinDependentFileName with the scheme's dark flag.
            Bitmap theButtons = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(imageFName, isDark));
            allImages = new Bitmap[4][];
            // Each row is cut as square cells whose side is the strip width. For a strip 12 px
            // wide, every slice in every row is 12x12.
            for (int row = 0; row < 4; row++)
            {
                allImages[row] = ControlImages.SliceImage(theButtons, row, new Size(theButtons.Width, theButtons.Width), rowNumber);
            }
            images = allImages[0];
            imagesSunken = allImages[1];
            imagesActive = allImages[2];
            imagesDisabled = allImages[3];

            Bitmap theImageButtons = null;
            if (ControlType == ECustomControlType.ButtonLightSmoothing)
            {
                theImageButtons = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsLightSmoothing", isDark));
            }
            else
                theImageButtons = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(pushButtonFace == null ? "ButtonPush3" : pushButtonFace, isDark));
            // The push face image is split into an upper half (row 0, unpushed) and a lower half
            // (row 1, pushed). For an image 40 px high, each half is Width x 20.
            imagesUnPushed = ControlImages.SliceImage(theImageButtons, 0, new Size(theImageButtons.Width, theImageButtons.Height / 2), rowNumber);
            imagesPushed = ControlImages.SliceImage(theImageButtons, 1, new Size(theImageButtons.Width, theImageButtons.Height / 2), rowNumber);
            // The first normal slice sets the border margins used by SetText, AutoSize and the
            // icon position.
            cWidth = images[0].Width;
            cHeight = images[0].Height;
        }

        /// <summary>
        /// The first Refresh paints synchronously, which measures textSize for the new text. The
        /// size is then set to text width + 10 + 2×cWidth by 2×cHeight + text height. Example: text
        /// 60x15 with 8x8 slices gives 86x31. The second Refresh paints at that size.
        /// </summary>
        public void SetText(string txt)
        {
            this.Text = txt;
            this.Refresh();
            this.Size = new Size(this.textSize.Width + 10 + cWidth * 2, cHeight * 2 + this.textSize.Height);
            this.Refresh();
        }

        private void InitializeComponent()
        {
            Font = new System.Drawing.Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Point);
        }

        #region "Icons handling"
        //' ---------------------------------------------------------------
        //' Gets the image that will be drawn on in the control
        //' It is retrieved from the control's Image if it has been set
        //' Or from its ImageList, if an index is set and if the list
        //' contains images
        //' ---------------------------------------------------------------
        private Image GetCurrentIconImage()
        {
            //' Is there an image in the control ?
            if ((Image != null) || ((ImageList != null) && (ImageList.Images != null) && (ImageList.Images.Count > 0)))
            {
                // An explicit Image wins over the ImageList. The list is used only when it holds
                // at least one image, indexed by ImageIndex.
                if (Image != null)
                {
                    return Image;
                }
                else
                {
                    return ImageList.Images[ImageIndex];
                }
            }
            return null;
            //' No image here, return nothing
        }
        #endregion

        #region Icon-related propeties
        private Bitmap icon;
        /// <summary>
        /// When set, OnPaint draws it at the top-left of the inner text area and AutoSize widens
        /// the control by its width.
        /// </summary>
        public Bitmap Icon
        {
            set
            {
                icon = value;
            }
            get
            {
                return icon;
            }
        }
        #endregion

        /// <summary>
        /// The toggle state flips before base.OnClick, so Click handlers already see the new
        /// IsToggled. Push selection happens after it, so ButtonPushed fires after the Click
        /// handlers.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (IsToggleButton)
            {
                IsToggled = !IsToggled;
            }
            base.OnClick(e);

            if (IsPushButton)
            {
                IsSelectePushButton = true;
            }
        }

        protected bool isToggled;
        /// <summary>
        /// Setting it repaints at once, since OnPaint picks pushed or unpushed faces from it.
        /// </summary>
        public bool IsToggled
        {
            get { return isToggled; }
            set
            {
                isToggled = value;
                Refresh();
            }
        }

        // --------------------------
        // used to store redrawing things to prevent not to redraw while no need to 
        protected string prevText;
        /// <summary>
        /// prevBmp and prevText record what the cached bmp was last built from. bmp is owned here:
        /// it is disposed when rebuilt and in Dispose. redrawingNeeded forces a rebuild when
        /// colour, font or expansion change without the text or face changing.
        /// </summary>
        protected Bitmap prevBmp;
        protected Bitmap bmp;
        protected bool redrawingNeeded = false;
        // -------
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                // The text colour is drawn into the cached bmp, so a change must force a rebuild.
                redrawingNeeded = true;
            }
        }


        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // The font affects text drawn into the cached bmp, so a change forces a rebuild.
                redrawingNeeded = true;
            }
        }

        public bool IsSkinDependent { get { return false; } }

        /// <summary>
        /// Steps in order: paint the parent background, slice images if needed, choose the face set
        /// and measure text. Then apply AutoSize and branch off for image buttons. Otherwise choose
        /// the text brush, rebuild the cached bitmap if stale, and draw it. Text for a disabled
        /// button on a see-through parent is drawn afterwards, and the brush is released.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.InvokePaintBackground(this, e);

            if (allImages == null)
                this.SliceImages();

            Graphics g = e.Graphics;

            bool iconExists = (icon != null);



            // Later assignments override earlier ones. Sunken replaces normal; push and toggle
            // buttons ignore sunken and use their push halves. Disabled replaces all of these
            // unless pushButtonFace is set. A toggle of type ButtonProcessLight keeps the normal
            // and sunken rows.
            Bitmap[] curImages = images;
            if (IsSunken)
                curImages = imagesSunken;
            if (isPushButton || (IsToggleButton && ControlType != ECustomControlType.ButtonProcessLight))
                curImages = ((isPushButton) && IsSelectePushButton) || IsToggled ? imagesPushed : imagesUnPushed;

            if (!Enabled)
                if (pushButtonFace == null)
                    curImages = imagesDisabled;


            textSize = g.MeasureString(this.Text, Font).ToSize();


            // Resizing here causes another paint. Example: text 60x15 and 8x8 slices give 86x31.
            // With a 16x16 icon this becomes 102 wide by Math.Max(8×2+16, 31) = 32 high.
            if (this.AutoSize)
            {
                Size nSize = new Size(this.textSize.Width + 10 + cWidth * 2, cHeight * 2 + this.textSize.Height);
                if (iconExists)
                {
                    this.Size = new Size(nSize.Width + icon.Width, Math.Max(cHeight * 2 + icon.Height, nSize.Height));
                }
                else
                    this.Size = nSize;
            }

            // The text area is never narrower than the measured text, even when the borders leave
            // less room.
            int textRealWidth = Math.Max(Width - 2 * cWidth, textSize.Width);
            int textRealHeight = Height - 2 * cHeight;

            if (IsImageButton)
            {
                // Image buttons draw straight onto the paint surface. Clearing prevBmp forces the
                // cached path to rebuild if the type later changes.
                this.BuildImageButton(g);
                prevBmp = null;
                return;
            }

            Form parentForm = this.FindForm();
            bool isOnBrighterBkgnd;
            // A parent form brighter than 0.5 selects the dark-text palette below. Without a form,
            // a bright background is assumed.
            if (parentForm != null)
                isOnBrighterBkgnd = parentForm.BackColor.GetBrightness() > 0.5;
            else
                isOnBrighterBkgnd = true;

            Brush fontBrush;
            if (isOnBrighterBkgnd)
            {
                // Enabled disclosure, workflow and dark process buttons use ForeColor, and other
                // types share ControlImages.DefaultFontBrush. When disabled, process and tutorial
                // buttons use DarkGray and others Gray.
                fontBrush = this.Enabled ?
                    ((ControlType == ECustomControlType.DisclosureButton
                    || ControlType == ECustomControlType.DisclosureButtonAdOptions
                    || ControlType == ECustomControlType.WorkflowButton
                    || ControlType == ECustomControlType.ButtonProcessDark) ? new SolidBrush(ForeColor) : ControlImages.DefaultFontBrush)
                    : ((ControlType == ECustomControlType.ButtonProcess
                    || ControlType == ECustomControlType.TutorialButton) ? Brushes.DarkGray : Brushes.Gray);
            }
            else
            {
                if (this.Enabled)
                {
                    if (ControlType == ECustomControlType.WorkflowButton
                        || ControlType == ECustomControlType.LargeButton
                        || ControlType == ECustomControlType.ButtonLightSmoothing
                        || ControlType == ECustomControlType.ButtonReset)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
                    else if (ControlType == ECustomControlType.TutorialButton)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
                    else if (ControlType == ECustomControlType.ButtonBrowseLoad || ControlType == ECustomControlType.ButtonAdvRetApply)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeLight3);
                    else if (ControlType == ECustomControlType.DisclosureSettingsButton
                        || ControlType == ECustomControlType.DisclosureArrowButton
                        || ControlType == ECustomControlType.DisclosureButton
                        || ControlType == ECustomControlType.DisclosureButtonAdOptions)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeLight);
                    else
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeDark);
                }
                else
                {
                    // Gray is the default for disabled buttons on a dark background. Only the
                    // listed types replace it.
                    fontBrush = Brushes.Gray;
                    if (ControlType == ECustomControlType.WorkflowButton
                        || ControlType == ECustomControlType.LargeButton
                        || ControlType == ECustomControlType.ButtonLightSmoothing)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeDarkDisabled);
                    else if (ControlType == ECustomControlType.TutorialButton)
                        fontBrush = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
                }
            }


            // Both blocks test the same two types, so these types end with a ColorForeLight brush
            // whatever was chosen earlier.
            if (ControlType == ECustomControlType.DisclosureSettingsButton
                        || ControlType == ECustomControlType.DisclosureArrowButton)
            {
                if (fontBrush != ControlImages.DefaultFontBrush && fontBrush != Brushes.Gray)
                    fontBrush.Dispose();
                fontBrush = new SolidBrush(this.ForeColor);
            }

            if (ControlType == ECustomControlType.DisclosureSettingsButton
                        || ControlType == ECustomControlType.DisclosureArrowButton)
            {
                fontBrush.Dispose();
                fontBrush = new SolidBrush(QuarevelConstants.ColorForeLight);
            }

            // A disabled button on a parent whose BackColor is not fully opaque gets its text
            // drawn straight onto the paint surface after the cached bitmap, not into the cache.
            bool isOnBackground = this.Parent.BackColor.A != 255 && !this.Enabled;

            // Assembles the chosen slices into a face of the control's current Size.
            Bitmap joinedButton = ControlImages.BuildJoinedControl(curImages, Size, false);

            // Compares the face by reference. The cache is reused only while BuildJoinedControl
            // hands back the same bitmap, the text is unchanged and no property has set
            // redrawingNeeded.
            if ((joinedButton != prevBmp) || (this.Text != prevText) || this.redrawingNeeded)
            {
                if (this.bmp != null)
                {
                    this.bmp.Dispose();
                    this.bmp = null;
                }
                // The cache is a 32-bit ARGB bitmap of the control size, cleared to the parent's
                // BackColor before the face is drawn. Flat buttons get no face.
                this.bmp = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics gInner = Graphics.FromImage(this.bmp);
                gInner.CompositingQuality = CompositingQuality.HighQuality;
                gInner.CompositingMode = CompositingMode.SourceOver;
                gInner.Clear(this.Parent.BackColor);
                if (!IsFlatButton)
                    gInner.DrawImage(joinedButton, 0, 0);
                if (ControlType == ECustomControlType.DisclosureButton
                    || ControlType == ECustomControlType.DisclosureButtonAdOptions
                    || ControlType == ECustomControlType.DisclosureSettingsButton)
                {
                    // Drawn from a copy so that ChangeLightLevel below does not alter the cached
                    // glyph bitmaps.
                    Bitmap img = new Bitmap(IsExpanded ? imgGlyphSunken : imgGlyph);

                    Size nGlyphSize = IsExpanded ? glyphSunkenSize : glyphSize;
                    // Centres the DPI-scaled glyph vertically. Example: Height 30, glyph 12 px
                    // high at a ratio of 1.5 scales to 18, giving an offset of (30 − 18) / 2 = 6.
                    // The same value is used for X until Location is reset below.
                    int nPosOffset = (Height - (int)(nGlyphSize.Height * GraphicsUtils.DpiRatioX)) / 2;
                    if (GraphicsUtils.DpiRatioX > 1 && ControlType == ECustomControlType.DisclosureSettingsButton)
                    {
                        nPosOffset += 2;
                    }
                    Rectangle dr = new Rectangle(nPosOffset, nPosOffset, (int)(nGlyphSize.Width * GraphicsUtils.DpiRatioX), (int)(nGlyphSize.Height * GraphicsUtils.DpiRatioX));

                    // Dark controls get factor 0.9 and flat buttons on a light control get 0.3.
                    // Other buttons keep the glyph as loaded.
                    if (ControlImages.IsDark(this))
                    {
                        ControlImages.ChangeLightLevel(img, 0.9f);
                    }
                    else if (!ControlImages.IsDark(this) && IsFlatButton)
                    {
                        ControlImages.ChangeLightLevel(img, 0.3f);
                    }
                    // The glyph sits left of the centred text by 24 px for the two disclosure
                    // types and 16 px for the settings type, each scaled by DPI. Example: Width
                    // 200, text 80 wide, shift 24 at ratio 1 gives X = (200 − 80) / 2 − 24 = 36.
                    int buttonrealMoveLeft = ControlType == ECustomControlType.DisclosureButton
                        || ControlType == ECustomControlType.DisclosureButtonAdOptions ? 24 : 16;
                    buttonrealMoveLeft = (int)(buttonrealMoveLeft * GraphicsUtils.DpiRatioX);

                    dr.Location = new Point((Width - textSize.Width) / 2 - buttonrealMoveLeft, dr.Top);


                    gInner.DrawImage(img, dr, new Rectangle(Point.Empty, img.Size), GraphicsUnit.Pixel);
                    img.Dispose();
                }
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // This inner rectangle places only the icon, shifted 2 px right and down while
                // sunken. The text below is centred in the whole client area instead.
                RectangleF realRect = new RectangleF(cWidth, cHeight, textRealWidth, textRealHeight);
                if (IsSunken)
                    realRect.Offset(2, 2);

                if (iconExists)
                    gInner.DrawImage(icon, realRect.X, realRect.Y);
                // draw text
                if (!isOnBackground)
                {
                    realRect = this.ClientRectangle;
                    if (ControlType == ECustomControlType.ButtonLightSmoothing)
                        realRect.Offset(0, -1);
                    gInner.DrawString(this.Text, Font, fontBrush, realRect, sf);
                    // The flag is cleared only when the text went into the cache. In the
                    // see-through case it is cleared after the direct draw below.
                    redrawingNeeded = false;
                }
                sf.Dispose();
                prevBmp = joinedButton;
                prevText = this.Text;
                gInner.Dispose();
            }

            // Drawn every paint, whether or not the cache was rebuilt this time.
            g.DrawImage(bmp, 0, 0);
            if (isOnBackground)
            {
                // Redrawn directly each paint, so this text is not cached. Sunken shifts it by 1
                // px, not the 2 px used for the icon.
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                RectangleF realRect = this.ClientRectangle;
                if (IsSunken)
                    realRect.Offset(1, 1);
                g.DrawString(this.Text, Font, fontBrush, realRect, sf);
                redrawingNeeded = false;
                sf.Dispose();
            }
            // The shared brushes stay; those made for this paint are released.
            if (fontBrush != ControlImages.DefaultFontBrush && fontBrush != Brushes.Gray && fontBrush != Brushes.DarkGray)
                fontBrush.Dispose();
        }


        /// <summary>
        /// Measures the text wrapped at the control width and centres it in btnRect. The offsets
        /// are relative to btnRect's own origin: its X and Y are not added.
        /// </summary>
        private RectangleF CalculateTextCenterRectangle(Graphics g, RectangleF btnRect)
        {
            SizeF textSize = g.MeasureString(this.Text, Font, this.Width);
            float offsetX = (btnRect.Width - textSize.Width) / 2;
            float offsetY = (btnRect.Height - textSize.Height) / 2;


            return new RectangleF(offsetX, offsetY, textSize.Width, textSize.Height);
        }


        /// <summary>
        /// Later checks override earlier ones, so disabled beats sunken, sunken beats focused, and
        /// focused beats normal. The glyph is centred using unscaled sizes but drawn at its
        /// DPI-scaled size. Example: a 32 px background and a 16 px glyph give point (8, 8), drawn
        /// 20x20 at a ratio of 1.25.
        /// </summary>
        private void BuildImageButton(Graphics g)
        {
            Bitmap imgButton = imgRound;
            Bitmap imgGlyphToDraw = imgGlyph;
            if (this.Focused)
            {
                imgButton = imgRoundActive;
                imgGlyphToDraw = imgGlyphActive;
            }
            if (IsSunken)
            {
                imgButton = imgRoundSunken;
                imgGlyphToDraw = imgGlyphSunken;
            }
            if (!Enabled)
            {
                imgButton = imgRoundDisabled;
                imgGlyphToDraw = imgGlyphDisabled;
            }

            var sz = imgGlyphToDraw.Size;
            Size drawSize = new Size((int)(sz.Width * GraphicsUtils.DpiRatioX), (int)(imgGlyphToDraw.Size.Height * GraphicsUtils.DpiRatioX));

            Point glyphPt;
            if (imgButton != null)
                glyphPt = new Point((imgButton.Width - imgGlyphToDraw.Width) / 2,
                    (imgButton.Height - imgGlyphToDraw.Height) / 2);
            else
                glyphPt = new Point(0, 0);
            if (imgButton != null)
                g.DrawImage(imgButton, new Rectangle(new Point(0, 0), imgButton.Size));
            // The glyph is drawn at its DPI-scaled size from its offset point.
            if (imgGlyphToDraw != null)
                g.DrawImage(imgGlyphToDraw, new Rectangle(glyphPt, drawSize));
        }

        /// <summary>
        /// Repaints because the disabled state changes the face set and the text brush.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // This type ignores presses entirely: base handling is skipped and the sunken state is
            // never set.
            if (ControlType == ECustomControlType.DisclosureArrowButton)
            {
                return;
            }
            base.OnMouseDown(e);
            mouseIsDown = true;
            isMousePressed = true;
            Refresh();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Matches OnMouseDown, so this type also skips base mouse-up handling.
            if (ControlType == ECustomControlType.DisclosureArrowButton)
            {
                return;
            }
            base.OnMouseUp(e);

            mouseIsDown = false;
            isMousePressed = false;
            Refresh();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Hover only matters through IsSunken, which also needs the button held down.
            mouseIsOver = true;
            Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseIsOver = false;
            Refresh();
        }


        /// <summary>
        /// Releases the cached composite, which this control created. prevBmp came from
        /// BuildJoinedControl and is only cleared, not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (bmp != null)
                bmp.Dispose();
            bmp = null;
            prevBmp = null;
        }
    }
}
