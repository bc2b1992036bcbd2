/*
 * A Windows Forms control that shows a thumbnail of an image file with labels for its pixel depth
 * and resolution. LoadImage opens the file as a PhotoImage and takes its thumbnail, rotating it
 * for two orientation values. It sizes the picture box from the DPI-scaled preview dimensions and
 * fills the labels from the image info, hiding the preview on any failure. The last opened file
 * name is kept, so checking the show-preview box again reloads that file. The constructor saves
 * the designer label texts as format templates before SetLabels can overwrite them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZaltaNix;
using Quarevel.Utils;
using Quarevel.Imaging;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace ZaltaNix
{
	public class ImagePreviewUserControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox imgPreview;
		private System.Windows.Forms.CheckBox chkShowPreview;
		private System.Windows.Forms.Label lblResolution;
		private System.Windows.Forms.Label lblPixelDepth;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Preview width before DPI scaling; LoadImage multiplies it by DpiRatioX, so a new value
		/// shows only on the next load.
		/// </summary>
		private int pw = 120;
		public int PreviewWidth {
			get { return pw; }
			set {
				pw = value;
			}
		}

		private int ph = 90;
		public int PreviewHeight {
			get { return ph; }
			set {
				ph = value;
			}
		}
		/// <summary>
		/// Set from the opened image before the thumbnail is built, so it is kept even if that step
		/// fails; it stays null until a file opens, and reloading null hides the preview and
		/// labels.
		/// </summary>
		private string lastImageName = null;

		public bool ShowPreview {
			get {  return chkShowPreview.Checked;  }
			set {  chkShowPreview.Checked = value;  }
		}

		public ImagePreviewUserControl()
		{
			MiscUtils.TraceMsg(">> In ImagePreviewUserControl");
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			GraphicsUtils.ScaleInnerControls(this, true, false);

			// The designer texts act as string.Format templates for SetLabels, so they must be
			// read before any label text is replaced.
			textPixelDepth = lblPixelDepth.Text;
			textResolution = lblResolution.Text;

			lblPixelDepth.Visible = false;
			lblResolution.Visible = false;
			chkShowPreview.Checked = true;
			chkShowPreview.Visible = false;
			imgPreview.Visible = chkShowPreview.Checked;
		}
		public ImagePreviewUserControl(bool isBatch) : this()
		{
			if (isBatch) {
				// Fits the width to the picture box plus its left offset on both sides.
				this.Width = imgPreview.Width + imgPreview.Location.X * 2;
			}
		}

		public void LoadImage(string fileName)
		{
			PhotoImage img=null;

			MiscUtils.TraceMsg(">> In LoadImage fileName={0}", fileName==null ? "null" : fileName);
			// A null name skips opening; both catches only trace and leave img null, which leads
			// to the branch that hides the preview and labels.
			if (fileName != null) {
				try {
					MiscUtils.TraceMsg(">> Creating image");
					img = new PhotoImage(fileName, false);
					MiscUtils.TraceMsg(">> Image created");
				} catch(CantOpenImageException e) {
					MiscUtils.TraceMsg(">> Failed to LoadImage: {0}", e.Message);
				} catch(Exception e) {
					MiscUtils.TraceMsg(">> Failed to LoadImage: {0}", e.Message);
				}
			}
			if (img != null) {
				PhotoImage thumbnail = null;

				try {
					MiscUtils.TraceMsg(">> Getting ThumbnailImage in LoadImage");
					if (imgPreview.Image != null)
						imgPreview.Image.Dispose();

					lastImageName = img.FileName;
					MiscUtils.TraceMsg(">> img.FileName={0}", img.FileName);

					thumbnail = img.GetThumbnailImage();
					if (thumbnail!=null) {
						MiscUtils.TraceMsg(">> Thumbnail is ok");
						if (img.IsRaw || img.ImageFormat == EImageFormatType.JPEG) {
							// Value 5 rotates by 270 and 6 by 90; if the rotation succeeds, width
							// and height are swapped so sizing uses the rotated shape, e.g.
							// 160x120 becomes 120x160.
							if (img.Flip==5 || img.Flip==6) {
								int angle = (img.Flip==5) ? 270 : 90;
								PBuffer buf = InteropWrapper.GetRotatedLdr(thumbnail, angle);
								if (buf != null) {
									int tmp = thumbnail.Width;
									thumbnail.Width = thumbnail.Height;
									thumbnail.Height = tmp;

									thumbnail.ImageBuffer = buf;
								}
							}
						}

						imgPreview.SizeMode = PictureBoxSizeMode.StretchImage;
						// With a DPI ratio of 1.5 the default 120x90 becomes a 180x135 bound for
						// GetPreviewSize.
						imgPreview.Size = thumbnail.GetPreviewSize((int)(PreviewWidth*GraphicsUtils.DpiRatioX), (int)(PreviewHeight*GraphicsUtils.DpiRatioY));

						// The picture box keeps this bitmap until the next load or Dispose
						// releases it, while the thumbnail itself is disposed in the finally
						// block.
						imgPreview.Image = thumbnail.GetAsBitmap();
						imgPreview.Visible = chkShowPreview.Checked;
						imgPreview.BringToFront();
						MiscUtils.TraceMsg(">> this.imgPreview.Image={0}", imgPreview==null ? "null" : "not null");
					} else {
						imgPreview.Visible = false;
						MiscUtils.TraceMsg(">> Thumbnail is null");
					}
					SetLabels(img.Info);
				
					MiscUtils.TraceMsg(">> Got ThumbnailImage in LoadImage");
				} catch(SystemException e) {
					imgPreview.Visible = false;
					MiscUtils.TraceMsg(">> Failed to get thumbnail from : {0}", e.Message);
				} catch(Exception e) {
					imgPreview.Visible = false;
					MiscUtils.TraceMsg(">> Failed to get thumbnail from : {0}", e.Message);
				} finally {
					// Both images are disposed whatever the outcome; only the bitmap from
					// GetAsBitmap outlives this call.
					if (thumbnail!=null)
						thumbnail.Dispose();
					if (img!=null)
						img.Dispose();
				}
			} else {
				imgPreview.Visible = false;
				SetLabels(null);
			}
			MiscUtils.TraceMsg(">> Exitting LoadImage fileName={0}", fileName==null ? "null" : fileName);
		}

		private string textPixelDepth;
		private string textResolution;
		private void SetLabels(ImageInfo info)
		{
			MiscUtils.TraceMsg(">> In SetLabels");
			if (info!=null) {
				MiscUtils.TraceMsg(">> info.bps={0} info.spp={1} info.w={2} info.h={3}", info.BitsPerSample, info.SamplesPerPixel, info.Width, info.Height);
				// Depth is bits per sample times samples per pixel, e.g. 8 × 3 = 24.
				lblPixelDepth.Text = string.Format(textPixelDepth, info.BitsPerSample*info.SamplesPerPixel);
				lblResolution.Text = string.Format(textResolution, info.Width, info.Height);
				lblPixelDepth.Visible = true;
				lblResolution.Visible = true;
			} else {
				lblPixelDepth.Visible = false;
				lblResolution.Visible = false;
			}
			MiscUtils.TraceMsg(">> Exitting SetLabels");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The shown bitmap is owned by this control and released whatever the disposing flag
			// is.
			if (imgPreview.Image != null) {
				imgPreview.Image.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImagePreviewUserControl));
			this.imgPreview = new System.Windows.Forms.PictureBox();
			this.chkShowPreview = new System.Windows.Forms.CheckBox();
			this.lblResolution = new System.Windows.Forms.Label();
			this.lblPixelDepth = new System.Windows.Forms.Label();
			this.pnlInfoSelectMultiple = new System.Windows.Forms.Panel();
			this.lblUseShift = new System.Windows.Forms.Label();
			this.lblUseCtrl = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.imgPreview)).BeginInit();
			this.pnlInfoSelectMultiple.SuspendLayout();
			this.SuspendLayout();
			// 
			// imgPreview
			// 
			this.imgPreview.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.imgPreview, "imgPreview");
			this.imgPreview.Name = "imgPreview";
			this.imgPreview.TabStop = false;
			// 
			// chkShowPreview
			// 
			resources.ApplyResources(this.chkShowPreview, "chkShowPreview");
			this.chkShowPreview.Name = "chkShowPreview";
			this.chkShowPreview.CheckedChanged += new System.EventHandler(this.ShowPreviewCheckedChanged);
			// 
			// lblResolution
			// 
			resources.ApplyResources(this.lblResolution, "lblResolution");
			this.lblResolution.Name = "lblResolution";
			// 
			// lblPixelDepth
			// 
			resources.ApplyResources(this.lblPixelDepth, "lblPixelDepth");
			this.lblPixelDepth.Name = "lblPixelDepth";
			// 
			// pnlInfoSelectMultiple
			// 
			this.pnlInfoSelectMultiple.Controls.Add(this.lblUseShift);
			this.pnlInfoSelectMultiple.Controls.Add(this.lblUseCtrl);
			resources.ApplyResources(this.pnlInfoSelectMultiple, "pnlInfoSelectMultiple");
			this.pnlInfoSelectMultiple.Name = "pnlInfoSelectMultiple";
			// 
			// lblUseShift
			// 
			resources.ApplyResources(this.lblUseShift, "lblUseShift");
			this.lblUseShift.Name = "lblUseShift";
			// 
			// lblUseCtrl
			// 
			resources.ApplyResources(this.lblUseCtrl, "lblUseCtrl");
			this.lblUseCtrl.Name = "lblUseCtrl";
			// 
			// ImagePreviewUserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.pnlInfoSelectMultiple);
			this.Controls.Add(this.lblPixelDepth);
			this.Controls.Add(this.lblResolution);
			this.Controls.Add(this.chkShowPreview);
			this.Controls.Add(this.imgPreview);
			this.Name = "ImagePreviewUserControl";
			((System.ComponentModel.ISupportInitialize)(this.imgPreview)).EndInit();
			this.pnlInfoSelectMultiple.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void ShowPreviewCheckedChanged(object sender, System.EventArgs e)
		{
			// Checking reloads the last file from disk instead of only showing the box, so the
			// image and labels are rebuilt; unchecking only hides it.
			if (chkShowPreview.Checked) {
				LoadImage(lastImageName);
			} else {
				imgPreview.Visible = chkShowPreview.Checked;
			}
		}

		private void ImagePropertiesChanged(ImageInfo info)
		{
		}
		public bool InfoSelectMultipleVisible
		{
			get { return pnlInfoSelectMultiple.Visible; }
			set {
				pnlInfoSelectMultiple.Visible = value;
				if (value) {
					// Places the preview 10 scaled pixels below the panel, or at the top when the
					// panel is hidden.
					imgPreview.Top = pnlInfoSelectMultiple.Top + pnlInfoSelectMultiple.Height + (int)(10*GraphicsUtils.DpiRatioX);
				} else {
					imgPreview.Top = 0;
				}
			}
		}

		private System.Windows.Forms.Panel pnlInfoSelectMultiple;
		private System.Windows.Forms.Label lblUseShift;
		private System.Windows.Forms.Label lblUseCtrl;
	}
}
