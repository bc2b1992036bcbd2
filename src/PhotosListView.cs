/*
 * A WinForms user control that loads a set of photo files and shows them as a grid of thumbnails.
 * The grid is bound to a DataTable where the user can tick photos and set their exposure values
 * (EV). LoadPhotos drives everything: it runs an ImageLoader, sorts the result into an
 * ESourceChooserFormCase, and adds one table row per photo (thumbnail, file name, exposure text,
 * EV, order). It then builds, sizes and styles the grid columns. Table row i is added in the same
 * order as photos[i] and thumbs[i], and the selection, checkable-photo and EV-writing members read
 * the table by that index after a load. A separate KScrollBar is kept in step with the grid's
 * first displayed row by the wheel and scroll handlers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;

using System.Data;

using Quarevel.Imaging;
using Quarevel.Utils;
using MiscUtils = Quarevel.Utils.MiscUtils;

using Quarevel.Imaging.Processing;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

using ZaltaNix.Utils;

namespace ZaltaNix
{
	public class PhotosListView: UserControl
	{
		/// <summary>
		/// Photos whose longest side is at or above this are not fully decoded to make a fallback
		/// thumbnail when no embedded one exists; raw photos never take that fallback path.
		/// </summary>
		public const int	MaxImageLongSideToCalcThumbnail = 5000;

		#region Variables

		/// <summary>
		/// Recreated on every LoadPhotos call, so rows from a previous load are discarded.
		/// </summary>
		private DataSet ds;
		private DataTable dt;

		private DataColumn colCheckBox;
		private DataColumn colImage;
		private DataColumn colFileName;
		private DataColumn colReadFromExif;
		private DataColumn colEV;
		/// <summary>
		/// Holds each row's display position; the bound view sorts by this column.
		/// </summary>
		private DataColumn colOrder;

		/// <summary>
		/// Each grid column is bound through DataPropertyName to the table column of the same name.
		/// </summary>
		private DataGridViewColumn dgcolCheckBox;
		private DataGridViewColumn dgcolImage;
		private DataGridViewColumn dgcolFileName;
		private DataGridViewColumn dgcolReadFromExif;
		private DataGridViewColumn dgcolEV;
		private DataGridViewColumn dgcolOrder;

		/// <summary>
		/// Loader output from the last successful load; table rows are added in this order.
		/// </summary>
		private PhotoImage[] photos;
		/// <summary>
		/// Same length as photos; an entry stays null when no thumbnail could be built for that
		/// photo.
		/// </summary>
		private PhotoImage[] thumbs;
		/// <summary>
		/// Result of the loader's EXIF check; Valid makes the EV column read-only and keeps the
		/// missing-data layout hidden.
		/// </summary>
		private EExposureInfo exposureInvalidType;

		private DataGridViewPreviewImageColumn styleImage;
		private bool isThumbnail;

		/// <summary>
		/// Guard that makes SpacingSelectedIndexChanged ignore the combo change LoadPhotos makes
		/// itself.
		/// </summary>
		private bool isInitForm = false;

		/// <summary>
		/// Stays -1 until OnLoad first records the grid height.
		/// </summary>
		private int initListHeight = -1;

		private bool evPanelVisible;
		/// <summary>
		/// Grid width with no scrollbar; UpdateScrollbarVisibility narrows the grid from it and
		/// restores it.
		/// </summary>
		private int defaultSettingsGridWidth;

		#endregion


		/// <summary>
		/// Null until a load succeeds; a failed load leaves the previous array in place.
		/// </summary>
		public PhotoImage[] AllLoadedPhotos
		{
			get
			{
				return photos;
			}
		}


		public event EventHandler CheckStateChanged;


		public bool PhotosHaveBeenLoaded
		{
			get	{
				return loader != null && loader.OutputPhoto != null && loader.OutputPhotos.Length > 0;
			}
		}

		/// <summary>
		/// This class only ever sets it to true, when some photo gets no thumbnail, so it stays
		/// true across later loads unless a caller clears it.
		/// </summary>
		public bool ThumbnailsCouldNotBeLoaded { get; set; }

		/// <summary>
		/// The case check runs first, so photos is indexed only after a load classified as
		/// LdrSingle.
		/// </summary>
		public bool IsSingleRaw
		{
			get { return loadCaseUI == ESourceChooserFormCase.LdrSingle && photos[0] != null && photos[0].IsRaw; }
		}


		/// <summary>
		/// Records the designer grid top and label texts so LoadPhotos and RefreshInfoNotes can
		/// reposition and restore them.
		/// </summary>
		public PhotosListView()
		{
			InitializeComponent();

			this.initGridTop = this.dgrImages.Top;

			this.initInfoLabelText1 = lblnfoCheckedPhotos1.Text;
			this.initInfoLabelText2 = lblnfoCheckedPhotos2.Text;

			this.dgrImages.VisibleChanged += new EventHandler(dgrImages_VisibleChanged);

			dgrImages.CurrentCellDirtyStateChanged += new EventHandler(HandleDirtyStateChanged);
			dgrImages.SelectionChanged += new EventHandler(HandleGridSelectionChanged);
			dgrImages.CellEnter += new DataGridViewCellEventHandler(HandleCellEnter);

			// The grid's own scrollbars are off; scrollVertical and the wheel handler below do the
			// scrolling instead.
			dgrImages.ScrollBars = ScrollBars.None;
			dgrImages.MouseWheel += new MouseEventHandler(OnPhotosListMouseWheel);
        }

		/// <summary>
		/// Each wheel event moves one row whatever the delta size, clamped to rows 0 through
		/// RowCount-1; e.g. delta 120 at first row 3 shows row 2. The scrollbar thumb is then
		/// synced to the grid.
		/// </summary>
		private void OnPhotosListMouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta > 0 && this.dgrImages.FirstDisplayedScrollingRowIndex > 0)
			{
				this.dgrImages.FirstDisplayedScrollingRowIndex--;
			}
			else if (e.Delta < 0 && this.dgrImages.FirstDisplayedScrollingRowIndex < this.dgrImages.RowCount - 1)
			{
				this.dgrImages.FirstDisplayedScrollingRowIndex++;
			}
			this.scrollVertical.Value = this.dgrImages.FirstDisplayedScrollingRowIndex;
		}


		/// <summary>
		/// Acts only for the checkbox column (index 0). It commits the edit at once so the
		/// DataTable holds the new bool, and the checked count and notes update on the click rather
		/// than when the cell is left.
		/// </summary>
		private void HandleDirtyStateChanged(object sender, EventArgs e)
		{
			if (dgrImages.CurrentCell.ColumnIndex != 0)
			{
				return;
			}

			// Detached around CommitEdit so the dirty-state change raised by the commit itself
			// does not re-enter this handler.
			dgrImages.CurrentCellDirtyStateChanged -= new EventHandler(HandleDirtyStateChanged);
			dgrImages.CommitEdit(DataGridViewDataErrorContexts.Commit);
			dgrImages.CurrentCellDirtyStateChanged += new EventHandler(HandleDirtyStateChanged);

			if (CheckStateChanged != null)
			{
				CheckStateChanged(this, null);
			}

			RefreshInfoNotes();
		}

		/// <summary>
		/// Keeps rows unhighlighted unless the current cell is in the EV column.
		/// </summary>
		private void HandleGridSelectionChanged(object sender, EventArgs e)
		{
			if (dgrImages.CurrentCell.OwningColumn != this.dgcolEV)
			dgrImages.ClearSelection();
		}

		/// <summary>
		/// Starting an edit on entry lets one click toggle a checkbox or open the EV editor.
		/// </summary>
		private void HandleCellEnter(object sender, DataGridViewCellEventArgs e)
		{
			dgrImages.BeginEdit(true);
		}


		/// <summary>
		/// Row heights come from styleImage, so this has an effect only after LoadPhotos has
		/// created it.
		/// </summary>
		private void dgrImages_VisibleChanged(object sender, EventArgs e)
		{
			this.SetGridRowsHeight();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.initInfoLabelColor1 = this.lblnfoCheckedPhotos1.ForeColor;

			// The grid leaves room for the scrollbar only if the scrollbar is visible; that width
			// becomes the default used by UpdateScrollbarVisibility.
			this.dgrImages.Size = new Size(this.Width - (scrollVertical.Visible ? scrollVertical.Width : 0), this.dgrImages.Height);
			this.defaultSettingsGridWidth = this.dgrImages.Width;

			// Keeps the first measured height across repeated loads.
			if (this.initListHeight < 0)
			{
				this.initListHeight = this.dgrImages.Height;
			}

			// Puts the scrollbar flush against the grid's right edge, with the same top and
			// height.
			scrollVertical.Value = 0;
			scrollVertical.Left = dgrImages.Right;
			scrollVertical.Top = dgrImages.Top;
			scrollVertical.Height = dgrImages.Height;
		}


		/// <summary>
		/// Picks light colors when the parent form's background brightness exceeds 0.5 and dark
		/// ones otherwise. LoadPhotos calls it last because the light background depends on
		/// loadCaseUI: white for cases at or above ImagesNotSelected in enum order, otherwise a
		/// light gray.
		/// </summary>
		public void SetScheme()
		{
			Form f = FindForm();

			bool isDialogBoxLightBackground = f != null && f.BackColor.GetBrightness() > 0.5f;

			Color colorBack = isDialogBoxLightBackground
				? this.loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected ? Color.White : Color.FromArgb(246, 246, 246)
				: QuarevelConstants.ColorBackDarkList;

			Color colorFore = SchemeHelper.StandardForeColor;

			this.dgrImages.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Tahoma", (float) 7.25, System.Drawing.FontStyle.Bold);

			if (isDialogBoxLightBackground)
			{
				this.dgrImages.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackPanelLight;
				this.dgrImages.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;
			}
			else
			{
				this.dgrImages.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackTextBoxDark;
				this.dgrImages.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeLight3;
			}

			// Cells, background and grid lines share one color, so no grid lines show.
			dgrImages.DefaultCellStyle.BackColor = dgrImages.BackgroundColor = dgrImages.BackColor = colorBack;
			dgrImages.GridColor = colorBack;
			dgrImages.DefaultCellStyle.ForeColor = dgrImages.ForeColor = colorFore;
		}


		/// <summary>
		/// Replaces the current load and returns its case. A CantOpenImageException is rethrown.
		/// Any other exception shows a message box and returns None. In both failure paths the
		/// previous loader, photos and table are left as they were.
		/// </summary>
		public ESourceChooserFormCase LoadPhotos(string[] fileNames)
		{
			// Kept so a failed load can put the previous loader back.
			ImageLoader loaderBck = this.loader;

			try
			{
				this.loader = new ImageLoader();
				this.loader.UseGlobalBuffer = RegistryAccess.UseMemoryManager;

				this.loader.LoadInputPhotos(fileNames);
				this.loader.isThumbnail = true;

				// Inside the try so an integrity failure takes the same restore path as a load
				// failure.
				this.loader.CheckIntegrity();
			}
			catch (Exception ex)
			{
				MiscUtils.TraceMsg("Got exception loading image:\n{0}", ex.ToString());

				this.loader = loaderBck;

				if (ex is CantOpenImageException)
				{
					throw ex;
				}

				System.Windows.Forms.MessageBox.Show(LocalText.TextMsgErrLoad + ex.Message);

				return ESourceChooserFormCase.None;
			}

			// Zero or one file name counts as a single image.
			bool singleImage = fileNames.Length <= 1;

			photos = this.loader.OutputPhotos;
			exposureInvalidType = this.loader.ExifMissing();

			isThumbnail = true;

			// No photos gives None. One photo gives HdrFile at 32 bits per sample, otherwise
			// LdrSingle. Several photos give MultiExpoSequence when exposure data is valid,
			// otherwise ImagesNotSelected. Later `>= ImagesNotSelected` checks depend on the
			// enum's declared order.
			this.loadCaseUI = photos == null || photos.Length == 0
				? ESourceChooserFormCase.None
				: (singleImage
				? (photos[0].BitsPerSample == 32 ? ESourceChooserFormCase.HdrFile : ESourceChooserFormCase.LdrSingle )
				: (exposureInvalidType == EExposureInfo.Valid
					? ESourceChooserFormCase.MultiExpoSequence
					: ESourceChooserFormCase.ImagesNotSelected));


			// Clamped to 3..5: 2 photos give 3, 4 give 4, 7 give 5. Spacing is 8 px from 5 photos
			// up and 16 px below that, scaled by DPI.
			int thumbsPerRow = photos.Length < 3 ? 3 : (photos.Length > 5 ? 5 : photos.Length);
			// Space between thumbnails
			int spaceMin = (int) ((photos.Length >= 5 ? 8 : 16) * GraphicsUtils.DpiRatioX);

			int gridHeight = loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected ? 210 : 350;

			gridHeight = (int) (gridHeight * GraphicsUtils.DpiRatioX);

			// At DPI ratio 1 with 4 photos in the multi-photo layout: (210 - 16*5) / 4 = 32.
			// Thumbnail heights in the loop can only lower this value.
			int thumbMinSide = (gridHeight - spaceMin * (thumbsPerRow + 1)) / thumbsPerRow;

			// The extra 24 px (scaled) covers the column header row, which is shown only in the
			// multi-photo layout.
			dgrImages.Height = gridHeight + (loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected ? (int) (24 * GraphicsUtils.DpiRatioX) : 0);
			// Without valid exposure data, the info panel goes below the initial grid top, the
			// grid goes below that panel, and the bottom panel is undocked and placed 20 px under
			// the grid.
			if (exposureInvalidType != EExposureInfo.Valid)
			{
				SetInvalidDataMessage();
				this.pnlInfoCheckedPhotos.Location = new Point(pnlInfoCheckedPhotos.Left, this.initGridTop + 16);
				// Overwrites the saved text too, so RefreshInfoNotes restores this message instead
				// of the designer text.
				this.lblnfoCheckedPhotos1.Text = this.initInfoLabelText1 = LocalText.TextMergeLoadsPhotoBelow;
				this.dgrImages.Location = new Point(dgrImages.Left, this.initGridTop + pnlInfoCheckedPhotos.Bottom);
				Point location = new Point(this.panelBottom.Left, dgrImages.Bottom + 20);
				panelBottom.Dock = DockStyle.None;
				panelBottom.Location = location;
				panelBottom.Visible = true;
			}

			ds = new DataSet();
			dt = ds.Tables.Add();

			colCheckBox = dt.Columns.Add("Checkbox", typeof(bool));
			colImage = dt.Columns.Add("Image", typeof(Bitmap));
			colFileName = dt.Columns.Add("FileName", typeof(string));
			colReadFromExif = dt.Columns.Add(LocalText.TextLabelReadFromExif, typeof(string));
			colEV = dt.Columns.Add("EV", typeof(EVField));
			colOrder = dt.Columns.Add("Order", typeof(int));

			// Overwritten on each pass, so the last photo's value sets the image column width.
			int heightLongestImage = 0;

			// One median per photo; it stays 0 for rows that get no bitmap.
			int[] medians = new int[photos.Length];

			thumbs = new PhotoImage[photos.Length];

			for (int i = 0; i < photos.Length; i++)
			{
				PhotoImage photo = photos[i];
				DataRow dr = dt.NewRow();

				int MaxDimX = (int) (150 * GraphicsUtils.DpiRatioX);
				int MaxDimY = (int) (160 * GraphicsUtils.DpiRatioX);
				
				// Keeps the photo's aspect ratio: a 6000x4000 photo with thumbMinSide 32 gives 48.
				// Horizontal photos use that width and others use thumbMinSide; a single image
				// adds 20.
				int thumbWidth = photo.Width * thumbMinSide / photo.Height;

				heightLongestImage = photo.IsHorizontal ? thumbWidth : thumbMinSide;

				heightLongestImage += singleImage ? 20 : 0;

				bool thumbnailLoaded = false;

				if (isThumbnail)
				{
					try
					{
						// Tries the embedded thumbnail first.
						PhotoImage thumb = photo.GetThumbnailImage();

						// Fallback for non-raw photos under the size limit: copy the photo, load
						// its full buffer, and shrink it to the preview size. Any failure leaves
						// thumb null and the row without an image.
						if (thumb == null || !thumb.HasBuffer)
                        {							
							if (photo.IsRaw == false
								&& photo.LongestSide < MaxImageLongSideToCalcThumbnail)
							{
								try
								{									
									thumb = new PhotoImage(photo);
									thumb.FileName = photo.FileName;
									thumb.LoadBuffer();

									thumb.Resize(thumb.GetPreviewSize(MaxDimY, MaxDimX));
								}
								catch(Exception)
								{
									thumb = null;
								}
							}
						}
                        else if (photo.IsRaw)
						{
							// For a raw photo with an embedded thumbnail, the thumbnail's
							// proportions are used instead of the photo's.
							thumbWidth = thumb.Width * thumbMinSide / thumb.Height;

							heightLongestImage = photo.IsHorizontal ? thumbWidth : thumbMinSide;

							heightLongestImage += singleImage ? 20 : 0;
						}
												
						if (thumb != null && thumb.HasBuffer)
						{
							int flip = photo.Flip;
							// Flip values 5, 6 and 8 with a landscape-shaped thumbnail trigger a
							// rotation: 6 turns 90 degrees, 5 and 8 turn 270. The size is then
							// swapped to match the transposed buffer.
							bool mustRotate = (flip == 8 || flip == 6 || flip == 5) && thumb.Width > thumb.Height;
							if (mustRotate)
							{
								thumb.ImageBuffer = InteropWrapper.GetRotatedLdr(thumb, flip == 6 ? 90 : 270);
								thumb.Size = new Size(thumb.Height, thumb.Width);
							}

							// Can only shrink thumbMinSide, and the smaller value carries over to
							// later photos and to the preview column.
							if ((int) (GraphicsUtils.DpiRatioX * thumb.Height) < thumbMinSide)
							{
								thumbMinSide = (int) (GraphicsUtils.DpiRatioX * thumb.Height);
							}

							Size thumbnailSize = thumb.GetPreviewSize(MaxDimY, MaxDimX);

							if (thumbnailSize != thumb.Size)
							{
								thumb.Resize(thumbnailSize);
							}

							dr[colImage] = thumb.GetAsBitmap();

							thumbnailLoaded = true;

							// Copies EXIF and ICC data onto the thumbnail so the thumbs handed out
							// through CheckablePhotos carry them.
							thumb.ExifBuffer = photo.ExifBuffer;
							thumb.IccProfile = photo.IccProfile;
							thumb.ProfileLen = photo.ProfileLen;

							thumbs[i] = thumb;
						}
					}
					catch (Exception ex)
					{
						// Any thumbnail failure is logged and the row is still added, just without
						// an image.
						MiscUtils.TraceMsg("Got unhandled exception trying to build thumbnail at index {0}: {1}", i, ex.ToString());
						thumbnailLoaded = false;
					}
				}

				if (!thumbnailLoaded)
				{
					this.ThumbnailsCouldNotBeLoaded = !thumbnailLoaded;
				}

				if (dr[colImage] is Bitmap)
				{
					// Only rows holding a bitmap get a median, computed from that bitmap with 3
					// samples per pixel.
					medians[i] = GetBitmapMedian((Bitmap) dr[colImage], 3, photo.BitsPerSample);
				}

				dr[colCheckBox] = true;
				// Only the file part of the path is shown, padded with two leading spaces.
				dr[colFileName] = "  " + FileUtils.GetFileOnly(photo.FileName);
				dr[colReadFromExif] = GetExposureInfo(photo);
				// Placeholder EV; the guessed values are written after all rows exist.
				dr[colEV] = new EVField(0.0f);				
				dt.Rows.Add(dr);
			}

			// A single image hides both panels, shrinks the grid to one thumbnail row and ends the
			// control at the grid's bottom. Otherwise the control ends at the bottom panel when it
			// is shown or the data is invalid, and at the info panel when not.
			if (singleImage)
			{
				panelBottom.Visible = pnlInfoCheckedPhotos.Visible = false;
				dgrImages.Height = thumbMinSide + spaceMin + 4;
				this.Height = dgrImages.Bottom;	
			}
			else
			{
				if (exposureInvalidType == EExposureInfo.Valid)
				{
					pnlInfoCheckedPhotos.Visible = true;
				}

				this.Height = panelBottom.Visible || exposureInvalidType != EExposureInfo.Valid
					? this.panelBottom.Bottom
					: pnlInfoCheckedPhotos.Bottom;
			}

			float[] evs = new float[photos.Length];
			// Guesses EVs from the thumbnail medians. The loop stores them in the rows and in
			// initEVs, so spacing entry 0 can restore them later, and sets each row's Order.
			InteropWrapper.GuessEV(true, photos.Length, 0.0f, medians, evs);
			initEVs = new EVField[photos.Length];

			for (int i = 0; i < photos.Length; i++)
			{
				int index = medians[i];
				dt.Rows[index][colEV] = (initEVs[index] = new EVField(evs[i]));
				dt.Rows[index][colOrder] = i;
			}

			float ratio = 0;
			float evPrev = evs[0];
			float disperse = 0;
			float evInterval = 0;
			int evIntervalInteger = 0;
			int evIntervalDecimals = 0;

			// Averages the absolute step between consecutive guessed EVs over n-1 gaps; e.g. EVs
			// 2, 0, -2 give disperse 4 and ratio 2.
			for (int i = 1; i < photos.Length; i++)
			{
				evInterval = evs[i] - evPrev;
				if (evInterval < 0)
				{
					evInterval = -evInterval;
				}
				evPrev = evs[i];
				disperse += evInterval;
			}

			ratio = disperse / (photos.Length - 1);
			evIntervalInteger = (int) ratio;
			evInterval = ratio - evIntervalInteger;
			evIntervalDecimals = (int) evInterval;

			int fractionStep = 0;

			if (evIntervalDecimals < 0.2)
			{
				fractionStep = 0;
			}
			else if (evIntervalDecimals < 0.4)
			{
				fractionStep = 1;
			}
			else if (evIntervalDecimals < 0.6)
			{
				fractionStep = 2;
			}
			else if (evIntervalDecimals < 0.8)
			{
				fractionStep = 3;
			}
			else
			{
				fractionStep = 4;
			}

			// A whole step of k maps to entry 4k-1 plus the fraction step: ratio 2 with fraction
			// step 0 gives 7. The result is then clamped to the combo's index range.
			if (evIntervalInteger > 0)
			{
				evIntervalInteger = (evIntervalInteger * 4) - 1;
			}
			evIntervalInteger += fractionStep;

			if (evIntervalInteger < 0)
			{
				evIntervalInteger = 0;
			}
			if (evIntervalInteger > cbxSpacing.Items.Count - 1)
			{
				evIntervalInteger = cbxSpacing.Items.Count - 1;
			}

			// The guard stops the handler from replacing the EVs just written while entry 0 is
			// selected.
			isInitForm = true;
			cbxSpacing.SelectedIndex = 0;
			isInitForm = false;

			// The view sorts by Order, so rows display in guessed order; adding and deleting rows
			// through it is blocked.
			DataViewManager dvm = new DataViewManager(ds);
			dvm.DataViewSettings[dt].Sort = colOrder.ColumnName;			
			DataView dvPhotos = dvm.CreateDataView(dt);
			dvPhotos.AllowDelete = false;
			dvPhotos.AllowNew = false;

			// Only the columns added below appear; columns left from a previous load are cleared
			// first.
			dgrImages.AutoGenerateColumns = false;

			if (dgrImages.Columns != null && dgrImages.Columns.Count > 0)
			dgrImages.Columns.Clear();           

			dgrImages.DataSource = dvPhotos;

			dgcolCheckBox = new DataGridViewCheckBoxColumn();
			dgcolCheckBox.DataPropertyName = dgcolCheckBox.Name = colCheckBox.ColumnName;
			dgcolFileName = new DataGridViewTextBoxColumn();
			dgcolFileName.DataPropertyName = dgcolFileName.Name = colFileName.ColumnName;
			dgcolReadFromExif = new DataGridViewTextBoxColumn();
			dgcolReadFromExif.DataPropertyName = dgcolReadFromExif.Name = colReadFromExif.ColumnName;
			dgcolEV = new DataGridViewEVFieldColumn();
			dgcolEV.DataPropertyName = dgcolEV.Name = colEV.ColumnName;
			dgcolOrder = new DataGridViewTextBoxColumn();
			dgcolOrder.DataPropertyName = dgcolOrder.Name = colOrder.ColumnName;

			// Created after the loop so it receives the possibly reduced thumbMinSide.
			this.styleImage = new DataGridViewPreviewImageColumn(thumbMinSide, spaceMin);

			styleImage.CenterVertically = this.loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected;

			styleImage.DataPropertyName = styleImage.Name = colImage.ColumnName;
			dgcolCheckBox.SortMode = styleImage.SortMode = dgcolFileName.SortMode = dgcolReadFromExif.SortMode = dgcolEV.SortMode = DataGridViewColumnSortMode.NotSortable;

			dgrImages.Columns.Add(dgcolCheckBox);
			dgrImages.Columns.Add(styleImage);
			dgrImages.Columns.Add(dgcolFileName);
			dgrImages.Columns.Add(dgcolReadFromExif);
			dgrImages.Columns.Add(dgcolEV);
			dgrImages.Columns.Add(dgcolOrder);

			DataGridTableStyle dataGridTableStyle = new DataGridTableStyle();
			dataGridTableStyle.MappingName = dt.TableName;

			this.dgrImages.RowHeadersDefaultCellStyle.ForeColor = this.dgrImages.DefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;

			// A single image gets width 0, which hides the checkbox column.
			int checkBoxColumnWidth = singleImage ? 0 : (int) (64 * GraphicsUtils.DpiRatioX);
			dgrImages.Columns[colCheckBox.ColumnName].Width = Math.Max(checkBoxColumnWidth, dgrImages.Columns[colCheckBox.ColumnName].MinimumWidth);
			dgrImages.Columns[colCheckBox.ColumnName].Visible = checkBoxColumnWidth > 0;
			dgrImages.Columns[colImage.ColumnName].Width = heightLongestImage;
			dgrImages.Columns[colImage.ColumnName].ReadOnly = true;
			dgrImages.Columns[colFileName.ColumnName].ReadOnly = true;
			dgrImages.Columns[colReadFromExif.ColumnName].ReadOnly = true;
			dgrImages.Columns[colCheckBox.ColumnName].HeaderText = dgrImages.Columns[colFileName.ColumnName].HeaderText = dgrImages.Columns[colImage.ColumnName].HeaderText = string.Empty;

			// The EXIF text column is hidden when exposure data is estimated. The EV column is
			// hidden below ImagesNotSelected, 78 px wide otherwise, and 122 px when data is
			// estimated. EV is editable only when exposure data is not Valid.
			int exifWidth = this.exposureInvalidType != EExposureInfo.HasEstimatedData ? (int) (156f * GraphicsUtils.DpiRatioX) : 0;
			dgrImages.Columns[colReadFromExif.ColumnName].Width = Math.Max(exifWidth, dgrImages.Columns[colReadFromExif.ColumnName].MinimumWidth);
			dgrImages.Columns[colReadFromExif.ColumnName].Visible = exifWidth > 0;

			int evWidth = (int) ((this.loadCaseUI < ESourceChooserFormCase.ImagesNotSelected ? 0 : (this.exposureInvalidType != EExposureInfo.HasEstimatedData ? 78 : 122)) * GraphicsUtils.DpiRatioX);
			dgrImages.Columns[colEV.ColumnName].Width = Math.Max(evWidth, dgrImages.Columns[colEV.ColumnName].MinimumWidth);
			dgrImages.Columns[colEV.ColumnName].Visible = evWidth > 0;
			dgrImages.Columns[colEV.ColumnName].ReadOnly = exposureInvalidType == EExposureInfo.Valid;

			dgrImages.Columns[colOrder.ColumnName].Width = dgrImages.Columns[colOrder.ColumnName].MinimumWidth;
			dgrImages.Columns[colOrder.ColumnName].Visible = false;			

			// The file name column gets whatever width the other columns leave, then fills the
			// remaining space.
			dgrImages.Columns[colFileName.ColumnName].Width = dgrImages.Width
				- heightLongestImage
				- dgrImages.Columns[colEV.ColumnName].Width
				- dgrImages.Columns[colReadFromExif.ColumnName].Width
				- dgrImages.Columns[colCheckBox.ColumnName].Width;

			dgrImages.Columns[colFileName.ColumnName].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

			dgrImages.RowHeadersVisible = false;

			dgrImages.AllowUserToAddRows = dgrImages.AllowUserToDeleteRows = dgrImages.AllowUserToOrderColumns = false;
			dgrImages.AllowUserToResizeColumns = dgrImages.AllowUserToResizeRows = false;
			
			// Routes EV edits through GridColumnChanging, which turns typed text into EVField
			// values.
			dt.ColumnChanging += new DataColumnChangeEventHandler(GridColumnChanging);
			// Needs a non-null Parent, so the control must already be placed in a container before
			// loading.
			dgrImages.BackColor = this.Parent.BackColor;

			bool isGridColumnHeaderVisible = this.loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected;

			dgrImages.ColumnHeadersVisible = isGridColumnHeaderVisible;
			dgrImages.ColumnHeadersHeight = (int) (23 * GraphicsUtils.DpiRatioX);
			dgrImages.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			dgrImages.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			dgrImages.EnableHeadersVisualStyles = false;
			dgrImages.BorderStyle = this.loadCaseUI >= ESourceChooserFormCase.ImagesNotSelected ? BorderStyle.Fixed3D : BorderStyle.None;

			((DataView) dgrImages.DataSource).Sort = colOrder.ColumnName;

			// Truncate filenames so that they don't exceed the width of the window
			string suffix = "...";

			// Each row's name is split into halves. One character is trimmed from the end of the
			// first half and the start of the second, joined with "..." and measured again. This
			// repeats until the name fits 10 px inside the column or a half is down to one
			// character.
			int epsilon = 10;

			int fileNameWidth = dgrImages.Columns[colFileName.ColumnName].Width;

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				string fileName = dt.Rows[i][colFileName].ToString();
				string fileNameOriginal = fileName;
				int actualWidth = ControlImages.GetTextWidth(dgrImages, fileName);
								
				string halfBefore = fileName.Substring(0, fileName.Length / 2);
				string halfAfter = fileName.Substring(fileName.Length / 2);

				while (actualWidth > fileNameWidth - epsilon && halfBefore.Length > 1 && halfAfter.Length > 1)
				{
					halfBefore = halfBefore.Substring(0, halfBefore.Length - 1);
					halfAfter = halfAfter.Substring(1);
					fileName = string.Format("{0}{1}{2}", halfBefore, suffix, halfAfter);
					actualWidth = ControlImages.GetTextWidth(dgrImages, fileName);
				}

				if (fileNameOriginal != fileName)
				{
					dt.Rows[i][colFileName] = fileName;
				}
			}

			// Row heights need the columns, and the scheme needs loadCaseUI. Removing the scroll
			// handler before adding it keeps repeated loads from stacking handlers.
			this.SetGridRowsHeight();
			this.SetScheme();

			this.scrollVertical.Scroll -= new ScrollEventHandler(this.ScrollbarScrollValueChanged);
			this.scrollVertical.Scroll += new ScrollEventHandler(this.ScrollbarScrollValueChanged);

			this.UpdateScrollbarVisibility();

			return this.loadCaseUI;
		}

		/// <summary>
		/// Moves the grid only while the scrollbar is shown.
		/// </summary>
		private void ScrollbarScrollValueChanged(object sender, ScrollEventArgs e)
		{
			if (this.scrollVertical.Visible)
			{
				this.dgrImages.FirstDisplayedScrollingRowIndex = this.scrollVertical.Value;
			}
		}

		/// <summary>
		/// Shows the scrollbar when the table has more rows than fully fit. The grid is narrowed
		/// from its default width by the scrollbar width, and the range is set to the row count
		/// with a page of the visible rows. Otherwise the grid width is restored and the range
		/// reset to 1.
		/// </summary>
		private void UpdateScrollbarVisibility()
		{
			if (this.dt.Rows.Count > this.dgrImages.DisplayedRowCount(false))
			{
				if (!this.scrollVertical.Visible)
				{
					this.dgrImages.Width = this.defaultSettingsGridWidth - this.scrollVertical.Width;

					scrollVertical.Left = dgrImages.Right;
					scrollVertical.Top = dgrImages.Top;
					scrollVertical.Height = dgrImages.Height;					
					this.scrollVertical.Visible = true;
				}

				this.scrollVertical.Maximum = dt.Rows.Count;
				this.scrollVertical.LargeChange = this.dgrImages.DisplayedRowCount(false);
			}
			else
			{
				if (this.scrollVertical.Visible)
				{
					this.dgrImages.Width = this.defaultSettingsGridWidth;
				}

				this.scrollVertical.Visible = false;
				this.scrollVertical.Maximum = 1;
				this.scrollVertical.LargeChange = 1;
			}
		}

		/// <summary>
		/// Gives every row the preview column's minimum height. The file name column gets the width
		/// left after the other columns, less one pixel per column.
		/// </summary>
		private void SetGridRowsHeight()
		{
			if (styleImage != null)
			{
				foreach (DataGridViewRow row in this.dgrImages.Rows)
				{
					row.MinimumHeight = row.Height = styleImage.MinimumHeight;
					dgrImages.InvalidateColumn(dgrImages.Columns[colImage.ColumnName].Index);
				}
			}

			if (dgrImages.Columns != null && dgrImages.Columns.Count > 0)
			dgrImages.Columns[colFileName.ColumnName].Width = dgrImages.Width
				- dgrImages.Columns[colImage.ColumnName].Width
				- dgrImages.Columns[colEV.ColumnName].Width
				- dgrImages.Columns[colReadFromExif.ColumnName].Width
				- dgrImages.Columns[colCheckBox.ColumnName].Width
				- dgrImages.Columns.Count;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			this.SetGridRowsHeight();
		}


		/// <summary>
		/// Locks the bitmap read-only in its own pixel format and copies stride times height bytes
		/// into a managed buffer. It then asks ImageMedian for one median at 8 bits per sample; the
		/// bits are unlocked once the buffer is released.
		/// </summary>
		private static int GetBitmapMedian(Bitmap image, int spp, int bps)
		{
			int medSize = 1;
			int[] medians = new int[medSize];

			System.Drawing.Imaging.BitmapData data = image.LockBits(
				new Rectangle(new Point(0, 0), image.Size),
				System.Drawing.Imaging.ImageLockMode.ReadOnly, image.PixelFormat);

			using (PBuffer memDataPtr = MemoryManager.AllocMem(data.Stride * data.Height, true))
			{
				MiscUtils.memcpy(memDataPtr.Address, data.Scan0, new UIntPtr((ulong)memDataPtr.Length));

				InteropPM.ImageMedian(medSize, image.Width, image.Height, data.Stride, spp, 8, memDataPtr, medians);
			}

			image.UnlockBits(data);

			return medians[0];
		}


		/// <summary>
		/// Does nothing when exposure data is valid. Otherwise it clears each photo's exposure time
		/// and stores EV times 1000 as the exposure bias, creating a 60-slot buffer if none exists;
		/// EV -1.5 becomes -1500. Row i is read for photos[i], which relies on table insertion
		/// order.
		/// </summary>
		public void ApplyEVChange()
		{
			if (exposureInvalidType == EExposureInfo.Valid)
				return;

			for (int i = 0; i < photos.Length; i++)
			{
				PhotoImage photoImage = photos[i];

				if (photoImage.ExifBuffer == null)
				{
					photoImage.ExifBuffer = new int[60];
				}

				photoImage.ExifBuffer[(int) EExifType.ExposureTimeNumerator] = 0;
				photoImage.ExifBuffer[(int) EExifType.ExposureTimeDenominator] = 0;

				float ev = ((EVField) dt.Rows[i][colEV]).GetValue();

				photoImage.ExifBuffer[(int) EExifType.ExposureBias] = (int) (ev * 1000);
			}
		}


		/// <summary>
		/// Null before any load; returns photos in load order, not display order.
		/// </summary>
		public List<PhotoImage> SelectedPhotos
		{
			get
			{
				if (photos == null)
				{
					return null;
				}

				List<PhotoImage> list = new List<PhotoImage>();

				for (int i = 0; i < photos.Length; i++)
				{
					if ((bool) dt.Rows[i][colCheckBox])
					{
						list.Add(photos[i]);
					}
				}

				return list;
			}
		}


		/// <summary>
		/// Needs a completed load. The thumbnail passed along may be null where none was built.
		/// </summary>
		public List<CheckablePhoto> CheckablePhotos
		{
			get
			{
				List<CheckablePhoto> list = new List<CheckablePhoto>();
				for (int i = 0; i < photos.Length; i++)
				{
					list.Add(new CheckablePhoto(thumbs[i], (bool)dt.Rows[i][colCheckBox]));
				}
				return list;
			}
		}


		public int NumberOfSelectedPhotos
		{
			get
			{
				if (photos == null) return 0;
				int res = 0;
				for (int i = 0; i < photos.Length; i++)
				{
					if ((bool)dt.Rows[i][colCheckBox]) res++;
				}
				return res;
			}
		}


		/// <summary>
		/// Exposure under 1 s shows 1/(den/num) rounded: 10/300 gives "1/30". Exposure of 1 s or
		/// more shows a whole number, or up to two decimals with a trailing zero dropped: 5/2 gives
		/// "2.5". Missing values leave empty slots in the text. Requires a non-null ExifBuffer.
		/// </summary>
		private string GetExposureInfo(PhotoImage photo)
		{
			string exp = "";
			string fnumber = "";
			string iso = "";

			float resultFloat;

			int[] exifBuffer = photo.ExifBuffer;

			// Exposure time
			if (exifBuffer[(int) EExifType.ExposureTimeDenominator] > 0 && exifBuffer[(int) EExifType.ExposureTimeNumerator] > 0)
			{
				int num = exifBuffer[(int) EExifType.ExposureTimeNumerator];
				int den = exifBuffer[(int) EExifType.ExposureTimeDenominator];
				if (num < den)
				{
					// Exposure time < 1sec
					float value = (float) den / (float) num;
					exp = string.Format("1/{0}", value.ToString("0"));
				}
				else
				{
					// Exposure time > 1sec
					float value = (float) num / (float) den;
					resultFloat = value - (float) Math.Floor(value);
					if (resultFloat > 0.0f)
					{
						exp = value.ToString("0.00");
						if (exp.Substring(exp.Length - 1) == "0")
						{
							exp = value.ToString("0.0");
						}
					}
					else
					{
						exp = value.ToString("0");
					}
				}
			}

			// F-number
			if (exifBuffer[(int) EExifType.ApertureNumerator] > 0 && exifBuffer[(int) EExifType.ApertureDenominator] > 0)
			{
				// A fractional part strictly between 0.1 and 0.9 keeps one decimal (56/10 gives
				// "5.6"); otherwise the value rounds to the nearest whole number (395/100 gives
				// "4").
				float num = (float) exifBuffer[(int) EExifType.ApertureNumerator] / (float) exifBuffer[(int) EExifType.ApertureDenominator];
				resultFloat = num - (float) Math.Floor(num);
				if (resultFloat > 0.1 && resultFloat < 0.9)
				{
					fnumber = num.ToString("0.0");
				}
				else
				{
					num += 0.5f;
					fnumber = ((int) num).ToString();
				}
			}

			// ISO
			if (exifBuffer[(int) EExifType.ISO] > 0)
			{
				iso = exifBuffer[(int) EExifType.ISO].ToString();
			}

			return string.Format("{0} {1}, f/{2}, ISO {3}", exp, LocalText.TextEntryEVFormMissingMetadataAbreviationOfSecond, fnumber, iso);
		}


		/// <summary>
		/// In the two multi-photo cases, with one or no photo checked, it shows the warning in a
		/// reddish color; the second line stays empty for ImagesNotSelected. Otherwise it restores
		/// the saved texts and gives the first label the second label's color.
		/// </summary>
		public void RefreshInfoNotes()
		{
			int numPhotosChecked = NumberOfSelectedPhotos;
			if ((this.loadCaseUI == ESourceChooserFormCase.ImagesNotSelected || this.loadCaseUI == ESourceChooserFormCase.MultiExpoSequence)
				&& numPhotosChecked <= 1)
			{
				this.lblnfoCheckedPhotos1.Text = LocalText.TextMergeRequiresAtLeast2Photos;
				this.lblnfoCheckedPhotos2.Text = this.loadCaseUI == ESourceChooserFormCase.ImagesNotSelected ? "" : LocalText.TextMergeCancelToLoadSingle;
				this.lblnfoCheckedPhotos1.ForeColor = Color.FromArgb(204, 119, 102);
			}
			else
			{				
				this.lblnfoCheckedPhotos1.Text = this.initInfoLabelText1;
				this.lblnfoCheckedPhotos2.Text = this.initInfoLabelText2; 
				this.lblnfoCheckedPhotos1.ForeColor = this.lblnfoCheckedPhotos2.ForeColor;
			}
		}


		/// <summary>
		/// EV edits arrive as text and are parsed into an EVField. If parsing throws, the proposed
		/// value passes through unchanged.
		/// </summary>
		private void GridColumnChanging(object sender, DataColumnChangeEventArgs e)
		{
			if (e.Column.ColumnName == colEV.ColumnName)
			{
				try
				{
					float evValue = float.Parse(e.ProposedValue.ToString());
					e.ProposedValue = new EVField(evValue);
				}
				catch (Exception)
				{ }
			}
		}


		/// <summary>
		/// For estimated data it sets fixed texts. Otherwise, for each photo it counts itself plus
		/// every later photo with identical exposure time, aperture and ISO, and keeps the highest
		/// count. The count goes into lblNoDetection's format placeholder, as a number above 9 or
		/// as a word picked by index from the colon-separated list.
		/// </summary>
		private void SetInvalidDataMessage()
		{
			if (exposureInvalidType == EExposureInfo.HasEstimatedData)
			{
				lblNoDetection.Text = LocalText.TextEntryEVFormMissingMetadata;
				lblIfExposDiffer.Text = LocalText.TextEntryEVFormMissingMetadataEstimationInfo;
			}
			else
			{
				int max = 0;
				for (int i = 0; i < photos.Length; i++)
				{
					int nb = 1;
					int[] iExifi = photos[i].ExifBuffer;
					for (int j = i + 1; j < photos.Length; j++)
					{
						int[] iExifj = photos[j].ExifBuffer;

						if (iExifi[(int) EExifType.ExposureTimeNumerator] == iExifj[(int) EExifType.ExposureTimeNumerator] &&
							iExifi[(int) EExifType.ExposureTimeDenominator] == iExifj[(int) EExifType.ExposureTimeDenominator] &&
							iExifi[(int) EExifType.ApertureNumerator] == iExifj[(int) EExifType.ApertureNumerator] &&
							iExifi[(int) EExifType.ApertureDenominator] == iExifj[(int) EExifType.ApertureDenominator] &&
							iExifi[(int) EExifType.ISO] == iExifj[(int) EExifType.ISO])
						{
							nb++;
						}
					}
					max = Math.Max(max, nb);
				}

				string maxStr;
				if (max > 9)
				{
					maxStr = max.ToString();
				}
				else
				{
					maxStr = LocalText.TextNumberWords.Split(":".ToCharArray())[max];
				}
				lblNoDetection.Text = string.Format(lblNoDetection.Text, maxStr);
			}
		}

		/// <summary>
		/// Entry 0 restores the guessed EVs. Other entries build descending values from (n/2) times
		/// the step, using integer division. With 3 photos and step 1 this gives 1, 0, -1; with 4
		/// photos, 2, 1, 0, -1. Each row takes the value at its Order position.
		/// </summary>
		private void SpacingSelectedIndexChanged(object sender, EventArgs e)
		{
			if (isInitForm)
				return;

			if (cbxSpacing.SelectedIndex == 0)
			{
				for (int i = 0; i < photos.Length; i++)
				{
					dt.Rows[i][colEV] = initEVs[i];
				}
			}
			else
			{
				float val = MiscUtils.DetermineValueEV(cbxSpacing.Items[cbxSpacing.SelectedIndex].ToString());
				float startValue = (photos.Length / 2) * val;

				float[] tabValues = new float[photos.Length];

				for (int i = 0; i < photos.Length; i++)
				{
					tabValues[i] = startValue;
					startValue -= val;
				}

				for (int i = 0; i < photos.Length; i++)
				{
					dt.Rows[i][colEV] = new EVField(tabValues[(int) dt.Rows[i][colOrder]]);
				}
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private KScrollBar scrollVertical;
		private System.Windows.Forms.DataGridView dgrImages;
		private System.Windows.Forms.Panel panelBottom;
		private KComboBox cbxSpacing;
		private System.Windows.Forms.Label lblIfExposDiffer;
		private System.Windows.Forms.Label lblNoDetection;
		private System.Windows.Forms.Label lblSpecifyEV;
		private System.Windows.Forms.Label lblChangeManual;
		private System.Windows.Forms.Label lblOr;
		private System.Windows.Forms.Label lblnfoCheckedPhotos1;
		private System.Windows.Forms.Label lblnfoCheckedPhotos2;
		/// <summary>
		/// Guessed EVs indexed like the table rows, kept so spacing entry 0 can restore them.
		/// </summary>
		private EVField[] initEVs;

		/// <summary>
		/// Current loader; put back unchanged when a load fails.
		/// </summary>
		private ImageLoader loader;

		private ESourceChooserFormCase loadCaseUI = ESourceChooserFormCase.None;

		/// <summary>
		/// Texts restored by RefreshInfoNotes; LoadPhotos may replace the first one.
		/// </summary>
		private string initInfoLabelText1;
		private string initInfoLabelText2;

		private Color initInfoLabelColor1;

		/// <summary>
		/// Designer top of the grid, the base for repositioning the panels and grid in LoadPhotos.
		/// </summary>
		private int initGridTop;
		private System.Windows.Forms.Panel pnlInfoCheckedPhotos;

		#region Component designer stuff
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually. 
		/// </summary>
		private void InitializeComponent()
		{
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotosListView));
		    this.dgrImages = new System.Windows.Forms.DataGridView();
		    this.panelBottom = new System.Windows.Forms.Panel();
		    this.lblIfExposDiffer = new System.Windows.Forms.Label();
		    this.cbxSpacing = new ZaltaNix.KComboBox();
		    this.lblNoDetection = new System.Windows.Forms.Label();
		    this.lblSpecifyEV = new System.Windows.Forms.Label();
		    this.lblChangeManual = new System.Windows.Forms.Label();
		    this.lblOr = new System.Windows.Forms.Label();
		    this.lblnfoCheckedPhotos1 = new System.Windows.Forms.Label();
		    this.lblnfoCheckedPhotos2 = new System.Windows.Forms.Label();
		    this.pnlInfoCheckedPhotos = new System.Windows.Forms.Panel();
		    this.scrollVertical = new ZaltaNix.KScrollBar();
		    ((System.ComponentModel.ISupportInitialize)(this.dgrImages)).BeginInit();
		    this.panelBottom.SuspendLayout();
		    this.pnlInfoCheckedPhotos.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // dgrImages
		    // 
		    this.dgrImages.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(236)))), ((int)(((byte)(236)))));
		    this.dgrImages.ColumnHeadersVisible = false;
		    this.dgrImages.DataMember = "";
		    resources.ApplyResources(this.dgrImages, "dgrImages");
		    this.dgrImages.Name = "dgrImages";
		    // 
		    // panelBottom
		    // 
		    this.panelBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
		    this.panelBottom.Controls.Add(this.lblIfExposDiffer);
		    this.panelBottom.Controls.Add(this.cbxSpacing);
		    this.panelBottom.Controls.Add(this.lblNoDetection);
		    this.panelBottom.Controls.Add(this.lblSpecifyEV);
		    this.panelBottom.Controls.Add(this.lblChangeManual);
		    this.panelBottom.Controls.Add(this.lblOr);
		    resources.ApplyResources(this.panelBottom, "panelBottom");
		    this.panelBottom.Name = "panelBottom";
		    // 
		    // lblIfExposDiffer
		    // 
		    this.lblIfExposDiffer.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblIfExposDiffer, "lblIfExposDiffer");
		    this.lblIfExposDiffer.Name = "lblIfExposDiffer";
		    // 
		    // cbxSpacing
		    // 
		    this.cbxSpacing.BackColor = System.Drawing.Color.Transparent;
		    this.cbxSpacing.CustomControlSize = Quarevel.Misc.ECustomControlSize.Small;
		    this.cbxSpacing.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
		    this.cbxSpacing.DropDownItemHeight = 16;
		    this.cbxSpacing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    resources.ApplyResources(this.cbxSpacing, "cbxSpacing");
		    this.cbxSpacing.Items.AddRange(new object[] {
            resources.GetString("cbxSpacing.Items"),
            resources.GetString("cbxSpacing.Items1"),
            resources.GetString("cbxSpacing.Items2"),
            resources.GetString("cbxSpacing.Items3"),
            resources.GetString("cbxSpacing.Items4"),
            resources.GetString("cbxSpacing.Items5"),
            resources.GetString("cbxSpacing.Items6"),
            resources.GetString("cbxSpacing.Items7"),
            resources.GetString("cbxSpacing.Items8"),
            resources.GetString("cbxSpacing.Items9"),
            resources.GetString("cbxSpacing.Items10"),
            resources.GetString("cbxSpacing.Items11"),
            resources.GetString("cbxSpacing.Items12"),
            resources.GetString("cbxSpacing.Items13"),
            resources.GetString("cbxSpacing.Items14"),
            resources.GetString("cbxSpacing.Items15"),
            resources.GetString("cbxSpacing.Items16")});
		    this.cbxSpacing.ItemsCanBeChecked = true;
		    this.cbxSpacing.Name = "cbxSpacing";
		    this.cbxSpacing.SelectedIndexChanged += new System.EventHandler(this.SpacingSelectedIndexChanged);
		    // 
		    // lblNoDetection
		    // 
		    this.lblNoDetection.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblNoDetection, "lblNoDetection");
		    this.lblNoDetection.Name = "lblNoDetection";
		    // 
		    // lblSpecifyEV
		    // 
		    resources.ApplyResources(this.lblSpecifyEV, "lblSpecifyEV");
		    this.lblSpecifyEV.BackColor = System.Drawing.Color.Transparent;
		    this.lblSpecifyEV.Name = "lblSpecifyEV";
		    // 
		    // lblChangeManual
		    // 
		    this.lblChangeManual.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblChangeManual, "lblChangeManual");
		    this.lblChangeManual.Name = "lblChangeManual";
		    // 
		    // lblOr
		    // 
		    this.lblOr.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblOr, "lblOr");
		    this.lblOr.Name = "lblOr";
		    // 
		    // lblnfoCheckedPhotos1
		    // 
		    this.lblnfoCheckedPhotos1.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblnfoCheckedPhotos1, "lblnfoCheckedPhotos1");
		    this.lblnfoCheckedPhotos1.Name = "lblnfoCheckedPhotos1";
		    // 
		    // lblnfoCheckedPhotos2
		    // 
		    this.lblnfoCheckedPhotos2.BackColor = System.Drawing.Color.Transparent;
		    resources.ApplyResources(this.lblnfoCheckedPhotos2, "lblnfoCheckedPhotos2");
		    this.lblnfoCheckedPhotos2.Name = "lblnfoCheckedPhotos2";
		    // 
		    // pnlInfoCheckedPhotos
		    // 
		    this.pnlInfoCheckedPhotos.Controls.Add(this.lblnfoCheckedPhotos1);
		    this.pnlInfoCheckedPhotos.Controls.Add(this.lblnfoCheckedPhotos2);
		    resources.ApplyResources(this.pnlInfoCheckedPhotos, "pnlInfoCheckedPhotos");
		    this.pnlInfoCheckedPhotos.Name = "pnlInfoCheckedPhotos";
		    // 
		    // scrollVertical
		    // 
		    this.scrollVertical.AllowMouseWheelEvents = true;
		    this.scrollVertical.BackColor = System.Drawing.Color.Transparent;
		    this.scrollVertical.ChannelColorDisabled = System.Drawing.SystemColors.ControlDark;
		    this.scrollVertical.ChannelColorNormal = System.Drawing.SystemColors.ScrollBar;
		    this.scrollVertical.CustomControlSize = Quarevel.Misc.ECustomControlSize.Normal;
		    this.scrollVertical.GripEnabled = false;
		    this.scrollVertical.IsChannelImageEnabled = true;
		    this.scrollVertical.LargeChange = 1;
		    resources.ApplyResources(this.scrollVertical, "scrollVertical");
		    this.scrollVertical.Name = "scrollVertical";
		    this.scrollVertical.PmeSlider = false;
		    this.scrollVertical.TabStop = false;
		    this.scrollVertical.TrackColor = System.Drawing.SystemColors.Highlight;
		    this.scrollVertical.UseFlatSkin = false;
		    // 
		    // PhotosListView
		    // 
		    resources.ApplyResources(this, "$this");
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.pnlInfoCheckedPhotos);
		    this.Controls.Add(this.panelBottom);
		    this.Controls.Add(this.dgrImages);
		    this.Controls.Add(this.scrollVertical);
		    this.Name = "PhotosListView";
		    ((System.ComponentModel.ISupportInitialize)(this.dgrImages)).EndInit();
		    this.panelBottom.ResumeLayout(false);
		    this.panelBottom.PerformLayout();
		    this.pnlInfoCheckedPhotos.ResumeLayout(false);
		    this.ResumeLayout(false);

		}

		#endregion

		#endregion
	}
}
