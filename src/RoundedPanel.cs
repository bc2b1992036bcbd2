/*
 * Paints a panel's background from skin images chosen by its control type and colour scheme. The
 * images are sliced into pieces once and cached. On each background paint, the pieces are joined
 * into an image the size of the panel and drawn at its top-left corner. Setting the colour scheme
 * drops the cache so the next paint rebuilds it. A disabled slice set, loaded only for the title
 * bar type, is used while the control is not enabled.
 */
using System.Windows.Forms;
using Quarevel;
using Quarevel.Misc;
using System.Drawing;

namespace ZaltaNix
{
    public class RoundedPanel : Panel, IQuarevelControl
    {
        #region Variables

        /// <summary>
        /// Cached slices; null means they are rebuilt on the next paint.
        /// </summary>
        private Bitmap[] images;
        private Bitmap[] imagesDisabled;
        private int cWidth;
        private int cHeight;
        private ECustomControlType ctrlType;
        ECustomControlColorScheme colorScheme;
        #endregion

        #region Accessors

        public ECustomControlType ControlType
        {
            get { return ctrlType; }
            set { ctrlType = value; }
        }

        public ECustomControlColorScheme ColorScheme
        {
            get { return colorScheme; }
            set 
            { 
                colorScheme = value;
                // Dropping the cache makes the next paint load the images for the new scheme.
                this.CleanupSkinImages();
            }
        }

        #endregion

        public RoundedPanel()
        {
            // This colour shows wherever no skin image is drawn, such as for the Disabled type.
            this.BackColor = Color.FromArgb(190, 190, 190);

            // Force this control to redraw
            this.ResizeRedraw = true;
        }

        public void CleanupSkinImages()
        {
            images = null;
            imagesDisabled = null;
        }

        private void SliceImages()
        {
            // Corners are 8 pixels unless the type is GroupBoxHelp, which uses 1.
            int cornerSize = 8;

            string baseImageName = "GroupBox";

            // Each type test is separate, and any type not matched keeps "GroupBox".
            if (ctrlType == ECustomControlType.GroupBoxWorkflowStage)
                baseImageName = "GroupBoxWorkflow";

            if (ctrlType == ECustomControlType.GroupBoxMainTools)
                baseImageName = "GroupBoxMainTools";

            if (ctrlType == ECustomControlType.GroupBoxTutorial)
                baseImageName = "GroupBoxTutorial";

            if (ctrlType == ECustomControlType.GroupBoxTabbedControl)
                baseImageName = "TabBox";

            if (ctrlType == ECustomControlType.GroupBoxSettings)
                baseImageName = "GroupBoxSettings";

            if (ctrlType == ECustomControlType.GroupBoxSettingsClosed)
                baseImageName = "GroupBoxSettingsClosed";

            if (ctrlType == ECustomControlType.GroupBoxSettingsSingle)
                baseImageName = "GroupBoxSettingsSingle";

            if(ctrlType == ECustomControlType.GroupBoxPreview)
                baseImageName = "GroupBoxPreview";

            if(ctrlType == ECustomControlType.GroupBoxLightingAdjustments)
                baseImageName = "GroupBoxLightingAdjustments";    

            if(ctrlType == ECustomControlType.GroupBoxHelp)       
            {
                baseImageName = "GroupBoxHelp";
                cornerSize = 1;
            }

            // The dark suffix is added before the title bar branch, which replaces the whole name,
            // so the title bar ignores the scheme.
            if(ColorScheme == ECustomControlColorScheme.Dark)
                baseImageName += "_Dark";

            if (ctrlType == ECustomControlType.FormTitleBar)
            {
                baseImageName = "Windowframe_Titlebar";
                Bitmap im = ControlImages.GetImage(baseImageName);
                // The title bar image stacks two states, each half the height: frame 0 is normal
                // and frame 1 disabled. A 200 x 40 image gives two 200 x 20 frames.
                Size size = new Size(im.Width, im.Height / 2);
                images = ControlImages.SliceImage(ControlImages.GetImage(baseImageName, true, 0, size), cornerSize);
                imagesDisabled = ControlImages.SliceImage(ControlImages.GetImage(baseImageName, true, 1, size), cornerSize);
            }
            else
            {
                // Other types load no disabled set, so they look the same when disabled.
                images = ControlImages.SliceImage(ControlImages.GetImage(baseImageName), cornerSize);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
	        // The base paints BackColor first, so a Disabled type or a failed join still shows a
	        // plain fill.
	        base.OnPaintBackground(pevent);

            // If the image type is disabled then that means that the control just does not
            // have a background at all. It will be up to the system to paint the background.
            if (ControlType == ECustomControlType.Disabled)
                return;

            // Always check to see if images need to be re-rendered.
            if (images == null)
            {
                this.SliceImages();
                cWidth = images[0].Width;
                cHeight = images[0].Height;
            }

            // Determine what set of images to use. Either Disabled images, or Normal.
            Bitmap[] bm = imagesDisabled != null && !this.Enabled ? imagesDisabled : images;

            // If this control has not had its size set, then do not change it.
            if (this.Size != Size.Empty)
            {
                // ..Build the magic image!
                Bitmap buff = ControlImages.BuildJoinedControl(bm, this.Size, false);
                if (null == buff) return;

                // The joined image matches the control size, and ResizeRedraw makes every resize
                // repaint it in full.
                pevent.Graphics.DrawImage(buff, 0, 0);
            }
        }
    }
}
