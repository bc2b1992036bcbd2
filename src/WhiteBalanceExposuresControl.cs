/*
 * Lets the user pick a white balance preset, with a typed temperature when needed, apply it to a
 * chosen group of exposures, and see the per-exposure results in a read-only grid with a custom
 * scrollbar. A WhiteBalanceInfos object comes in through SetWhiteBalances. The Apply button pushes
 * the preset, temperature and exposure filter into it, then RefreshWhiteBalanceTable rebuilds the
 * grid rows and marks the control as customized, which is what makes WhiteBalances non-null.
 * Choosing a preset switches the DisablableTextBox between editable and label mode, and its
 * Validating handler clamps or rejects typed values. Mouse-wheel and scroll handlers keep the grid
 * and KScrollBar in step, and UpdateScrollbarVisibility runs after row changes and on load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    /// Control to set White Balance for individual exposures.
    /// This embeds within itself two controls for inputting target temperature : a TextBox and a Label, which one is
    /// enabled/visible depending on whether a target temperature must be input.
    /// They behave the same.
    /// </summary>
    public class WhiteBalanceExposuresControl : UserControl
    {
        // WB machinery
        private int defaultSettingsGridWidth;
        /// <summary>
        /// Per-exposure white balance data supplied by SetWhiteBalances; null until then, and
        /// RefreshWhiteBalanceTable does nothing while it is null or empty.
        /// </summary>
        private WhiteBalanceInfos balances;

        private System.ComponentModel.IContainer components;
        private KComboBox cbxAppliesTo;
        private KButton btnSetWB;
        private Label lblApplyTo;
        private DataGridView dgvPerExposureWB;
        private DisablableTextBox txtTemperature;
        private KComboBox cbxWhiteBalance;
        private KScrollBar scrollVertical;
        private Label lblApplyWB;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn colPhotoEV;
        private DataGridViewTextBoxColumn colWB;
        private DataGridViewTextBoxColumn colTemperature;

        # region Accessors & Mutators

        /// <returns> null if the user did not change any WB</returns>
        public WhiteBalanceInfos WhiteBalances {
            // Gated by HasCustomWhiteBalance, so callers get null until the table has been filled
            // at least once from a non-empty balances object.
            get { if (this.HasCustomWhiteBalance) return balances; else return null; }
        }

        public bool HasCustomWhiteBalance { get; set; }

        /// <summary>
        /// Returns the selected WB
        /// </summary>
        private EWhiteBalance CurrentBalance {
            get {
                // SelectedIndex is -1 when nothing is selected, and the first preset is returned
                // then. The combo was filled from WhiteBalanceTexts and its index is read into
                // WhiteBalanceValues, so the two arrays are used as parallel lists.
                if (cbxWhiteBalance.SelectedIndex >= 0) return WhiteBalanceHelper.WhiteBalanceValues[cbxWhiteBalance.SelectedIndex];
                else return WhiteBalanceHelper.WhiteBalanceValues[0];
            }
            set {
                // Linear search; a preset not found in WhiteBalanceValues leaves the selection as
                // it was. Setting SelectedIndex raises SelectedIndexChanged, which updates the
                // temperature box.
                for (int i = 0; i < WhiteBalanceHelper.WhiteBalanceValues.Length; i++) {
                    EWhiteBalance wb = WhiteBalanceHelper.WhiteBalanceValues[i];
                    if (wb == value) {
                        cbxWhiteBalance.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the typed temperature, 0 or -1 for the balances that have none, -3 if the typed text cannot be parsed.
        /// </summary>
        private int Temperature {
            get {
                EWhiteBalance wb = CurrentBalance;
                int temperature = 0;
                // The Temperature preset reports 0 and AtCursor reports its own enum value without
                // reading the box; every other preset, Manual included, parses the box text.
                if (wb == EWhiteBalance.EWBTemperature) {
                    temperature = 0;
                } else if (wb == EWhiteBalance.EWBAtCursor) {
                    temperature = (int)EWhiteBalance.EWBAtCursor;
                } else {
                    try {
                        temperature = int.Parse(this.txtTemperature.Text);
                    } catch (FormatException) {
                        // Text that int.Parse rejects, an empty box included, yields -3 so
                        // ValidatingTemperature can tell it apart from real values.
                        temperature = -3;
                    }
                }
                return temperature;
            }
            set {
                // Only positive values are shown; zero and negative codes clear the box, so a
                // preset whose enum value is not positive leaves it empty.
                if (value > 0) {
                    this.txtTemperature.Text = value.ToString();
                }
                else {
                    this.txtTemperature.Text = string.Empty;
                }
            }
        }
        #endregion

        #region Constructor

        public WhiteBalanceExposuresControl()
        {
            this.InitializeComponent();

            // Captured before any scrollbar is shown, since UpdateScrollbarVisibility shrinks the
            // grid from this width and later restores it.
            this.defaultSettingsGridWidth = this.dgvPerExposureWB.Width;

            //Apply to all photos by default
            this.cbxAppliesTo.SelectedIndex = 0;

            //Initiate the Preset combobox
            this.cbxWhiteBalance.Items.AddRange(WhiteBalanceHelper.WhiteBalanceTexts);
            this.cbxWhiteBalance.SelectedIndex = 0;
            // Attached after the initial SelectedIndex = 0, so that first selection does not run
            // WhiteBalanceSelectedIndexChanged and the designer's disabled temperature box is left
            // as it is.
            this.cbxWhiteBalance.SelectedIndexChanged += new EventHandler(this.WhiteBalanceSelectedIndexChanged);

            this.btnSetWB.Click += new EventHandler(this.HandleButtonApplyClick);

            // Validating runs when focus leaves the temperature box; setting Cancel there keeps
            // focus in it.
            this.txtTemperature.Validating += new System.ComponentModel.CancelEventHandler(ValidatingTemperature);

            // No scrollbars for this DGV
            this.dgvPerExposureWB.ScrollBars = ScrollBars.None;

            //Map mouse wheel to DGV
            this.dgvPerExposureWB.MouseWheel += new MouseEventHandler(this.OnSettingsListMouseWheel);

            // Header style & height
            this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackPanelLight;
            this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;
            this.dgvPerExposureWB.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dgvPerExposureWB.EnableHeadersVisualStyles = false;
            // Header height follows the DPI scale: at a DpiRatioX of 1.5, 23 × 1.5 = 34.5 is
            // truncated to 34 pixels.
            this.dgvPerExposureWB.ColumnHeadersHeight = (int)(23 * GraphicsUtils.DpiRatioX);
        }

        private void ValidatingTemperature(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int t = this.Temperature;
            // Values in (0, 2000) are raised to 2000 and values above 50000 lowered to 50000, each
            // with a message giving the limit and the typed value; for example 1500 becomes 2000.
            if (t > 0 && t < 2000) {
                this.Temperature = 2000;
                MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempTooLow, 2000, t));
            }
            else if (t > 50000) {
                this.Temperature = 50000;
                MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempTooHigh, 50000, t));
            }
            else if (t < (int)EWhiteBalance.EWBManual) {
                // Any result below the EWBManual enum value shows the allowed range and sets
                // Cancel instead of being clamped.
                MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempCantParse, 2000, 50000));
                e.Cancel = true;
            }
        }
        #endregion

        #region White Balance

        private void HandleButtonApplyClick(object sender, EventArgs e)
        {
            //Get selected filters
            bool darks = this.cbxAppliesTo.SelectedIndex == 0 || this.cbxAppliesTo.SelectedIndex == 1;
            // Filter flags follow the cbxAppliesTo items: index 0 selects all three groups, 1 only
            // darks, and 2 medium and brights together.
            bool medium  = this.cbxAppliesTo.SelectedIndex == 0 || this.cbxAppliesTo.SelectedIndex == 2;
            bool brights = this.cbxAppliesTo.SelectedIndex == 0 || this.cbxAppliesTo.SelectedIndex == 2;
            //Apply
            this.balances.ApplyWhiteBalance(WhiteBalanceHelper.WhiteBalanceValues[this.cbxWhiteBalance.SelectedIndex], this.Temperature, darks, medium, brights);
            // Rebuilds the grid from the updated balances, which also sets HasCustomWhiteBalance.
            this.RefreshWhiteBalanceTable();
        }

        /// <summary>
        /// Fills the WB DGV using the internal WhiteBalanceInfos.
        /// </summary>
        public void RefreshWhiteBalanceTable()
        {
            // Missing or empty data returns before Clear, so existing rows and
            // HasCustomWhiteBalance stay unchanged.
            if (this.balances == null || (this.balances.Count < 1)) {
                return;
            }
            this.dgvPerExposureWB.Rows.Clear();
            for (int i = 0; i < this.balances.Count; i++) {
                this.dgvPerExposureWB.Rows.Add(this.balances[i].GetAsDataRow());
            }
            // The row count changed, so the scrollbar may need to be shown or hidden.
            this.UpdateScrollbarVisibility();

            // Set on every successful fill, including the one triggered by SetWhiteBalances, not
            // only after Apply.
            this.HasCustomWhiteBalance = true;
        }

        public void SetWhiteBalances(Quarevel.Imaging.Processing.Settings.WhiteBalanceInfos wbInfos)
        {
            // Replaces the data reference and refills the grid at once.
            this.balances = wbInfos;
            this.RefreshWhiteBalanceTable();
        }
        #endregion

        #region Scrollbar

        /// <summary>
        /// Event handler used when mouse wheel has been used on the white balance grid.
        /// </summary>
        private void OnSettingsListMouseWheel(object sender, MouseEventArgs e)
        {
            // Moves exactly one row per wheel event whatever the Delta size, kept within rows 0
            // through Count - 1, then copies the row index into the scrollbar.
            if (e.Delta > 0 && this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex > 0) {
                this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex -= 1;
            }
            else if (e.Delta < 0 && this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex < this.dgvPerExposureWB.Rows.Count - 1) {
                this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex += 1;
            }
            this.scrollVertical.Value = this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex;
        }

        private void ScrollbarScrollValueChanged(object sender, ScrollEventArgs e)
        {
            // Ignored while the scrollbar is hidden, which is when all rows fit.
            if (this.scrollVertical.Visible) {
                this.dgvPerExposureWB.FirstDisplayedScrollingRowIndex = this.scrollVertical.Value;
            }
        }
        #endregion

        /// <summary>
        /// White Balance selection changed: Display entry for target temperature.
        /// </summary>
        private void WhiteBalanceSelectedIndexChanged(object sender, EventArgs e)
        {
            EWhiteBalance wb = this.CurrentBalance;
            if (wb == EWhiteBalance.EWBManual)
            {
                // Manual prefills 6500 and makes the box editable; other presets write their enum
                // value through Temperature and switch the box to label mode.
                this.txtTemperature.Text = "6500";
                this.txtTemperature.IsEnabled = true;
                return;
            }
            this.Temperature = (int)wb;
            this.txtTemperature.IsEnabled = false;
        }

        public void AddRow(object[] row)
        {
            // Appends without touching balances, so a later RefreshWhiteBalanceTable with
            // non-empty balances clears rows added here.
            this.dgvPerExposureWB.Rows.Add(row);
            this.UpdateScrollbarVisibility();
        }

        /// <summary>
        /// Method to set the load/edit control to dark color scheme
        /// </summary>
        public void SetDarkBackgroundScheme()
        {
            // The chained assignment sets both the grid background and the default cell back
            // color.
            this.dgvPerExposureWB.BackgroundColor =
                this.dgvPerExposureWB.DefaultCellStyle.BackColor = Quarevel.Misc.QuarevelConstants.ColorBackDark;
            this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle.BackColor = Quarevel.Misc.QuarevelConstants.ColorBackTextBoxDark;
            this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle.ForeColor = Quarevel.Misc.QuarevelConstants.ColorForeLight3;

            this.btnSetWB.CleanupSkinImages();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Re-evaluated at load, since DisplayedRowCount depends on the grid's current height.
            this.scrollVertical.Value = 0;
            this.UpdateScrollbarVisibility();
        }

        private void UpdateScrollbarVisibility()
        {
            // DisplayedRowCount(false) counts only fully visible rows, so a partly visible last
            // row is enough to bring up the scrollbar.
            if (dgvPerExposureWB.Rows.Count > this.dgvPerExposureWB.DisplayedRowCount(false)) {
                // Width is only reduced on the hidden-to-visible change, so repeated calls do not
                // shrink the grid again.
                if (!this.scrollVertical.Visible) {
                    //Resize grid width to make space for scrollbar
                    this.dgvPerExposureWB.Width = this.defaultSettingsGridWidth - this.scrollVertical.Width;
                    // show scrollbar & position it
                    this.scrollVertical.Left = this.dgvPerExposureWB.Right;
                    this.scrollVertical.Top = this.dgvPerExposureWB.Top;
                    this.scrollVertical.Height = this.dgvPerExposureWB.Height;
                    this.scrollVertical.Visible = true;
                }
                // send params
                this.scrollVertical.Maximum = this.dgvPerExposureWB.Rows.Count;
                // Example: 20 rows with 6 fully shown gives Maximum 20 and LargeChange 6.
                this.scrollVertical.LargeChange = this.dgvPerExposureWB.DisplayedRowCount(false);
            }
            else {
                // hide scrolback
                if (this.scrollVertical.Visible) {
                    // Restores the width saved in the constructor only if the scrollbar had taken
                    // space.
                    this.dgvPerExposureWB.Width = this.defaultSettingsGridWidth;
                }
                this.scrollVertical.Visible = false;
                this.scrollVertical.Maximum = 1;
                this.scrollVertical.LargeChange = 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container on explicit disposal, then lets the base class
            // dispose the control and its children.
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer-generated layout; the scrollbar's Scroll handler is wired here rather than in
        /// the constructor, and the grid is read-only with its own scrollbars turned off.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            this.lblApplyTo = new Label();
            this.dgvPerExposureWB = new DataGridView();
            this.lblApplyWB = new Label();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
            this.txtTemperature = new DisablableTextBox();
            this.cbxWhiteBalance = new KComboBox();
            this.colPhotoEV = new DataGridViewTextBoxColumn();
            this.colWB = new DataGridViewTextBoxColumn();
            this.colTemperature = new DataGridViewTextBoxColumn();
            this.btnSetWB = new KButton();
            this.cbxAppliesTo = new KComboBox();
            this.scrollVertical = new KScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPerExposureWB)).BeginInit();
            this.SuspendLayout();
            // 
            // lblApplyTo
            // 
            this.lblApplyTo.Font = new Font("Tahoma", 9F);
            this.lblApplyTo.ImeMode = ImeMode.NoControl;
            this.lblApplyTo.Location = new Point(30, 113);
            this.lblApplyTo.Name = "lblApplyTo";
            this.lblApplyTo.Size = new Size(42, 16);
            this.lblApplyTo.TabIndex = 24;
            this.lblApplyTo.Text = "to:";
            this.lblApplyTo.TextAlign = ContentAlignment.MiddleRight;
            // 
            // dgvPerExposureWB
            // 
            this.dgvPerExposureWB.AllowUserToAddRows = false;
            this.dgvPerExposureWB.AllowUserToDeleteRows = false;
            this.dgvPerExposureWB.AllowUserToResizeColumns = false;
            this.dgvPerExposureWB.AllowUserToResizeRows = false;
            this.dgvPerExposureWB.BackgroundColor = Color.White;
            this.dgvPerExposureWB.BorderStyle = BorderStyle.None;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("Tahoma", 7.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.False;
            this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dgvPerExposureWB.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvPerExposureWB.Columns.AddRange(new DataGridViewColumn[] {
                this.colPhotoEV,
                this.colWB,
                this.colTemperature});
            this.dgvPerExposureWB.EnableHeadersVisualStyles = false;
            this.dgvPerExposureWB.Location = new Point(10, 183);
            this.dgvPerExposureWB.MultiSelect = false;
            this.dgvPerExposureWB.Name = "dgvPerExposureWB";
            this.dgvPerExposureWB.ReadOnly = true;
            this.dgvPerExposureWB.RowHeadersVisible = false;
            this.dgvPerExposureWB.RowTemplate.ReadOnly = true;
            this.dgvPerExposureWB.ScrollBars = ScrollBars.None;
            this.dgvPerExposureWB.Size = new Size(262, 150);
            this.dgvPerExposureWB.TabIndex = 25;
            // 
            // lblApplyWB
            // 
            this.lblApplyWB.Font = new Font("Tahoma", 9F);
            this.lblApplyWB.ImeMode = ImeMode.NoControl;
            this.lblApplyWB.Location = new Point(30, 76);
            this.lblApplyWB.Name = "lblApplyWB";
            this.lblApplyWB.Size = new Size(42, 16);
            this.lblApplyWB.TabIndex = 28;
            this.lblApplyWB.Text = "Apply:";
            this.lblApplyWB.TextAlign = ContentAlignment.MiddleRight;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn1.HeaderText = "Photo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 59;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn2.HeaderText = "White Balance";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 101;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn3.HeaderText = "Temperature";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 101;
            // 
            // txtTemperature
            // 
            this.txtTemperature.BackColor = SystemColors.Window;
            this.txtTemperature.BorderStyle = BorderStyle.FixedSingle;
            this.txtTemperature.Font = new Font("Tahoma", 8.25F);
            this.txtTemperature.ForeColor = Color.FromArgb(186, 186, 186);
            this.txtTemperature.IsEnabled = false;
            this.txtTemperature.Location = new Point(218, 77);
            this.txtTemperature.Name = "txtTemperature";
            this.txtTemperature.Size = new Size(54, 15);
            this.txtTemperature.TabIndex = 27;
            this.txtTemperature.TextBoxBorderStyle = BorderStyle.FixedSingle;
            // 
            // cbxWhiteBalance
            // 
            this.cbxWhiteBalance.BackColor = Color.Transparent;
            this.cbxWhiteBalance.ColorScheme = default(ECustomControlColorScheme);
            this.cbxWhiteBalance.CustomControlSize = default(ECustomControlSize);
            this.cbxWhiteBalance.DrawMode = DrawMode.OwnerDrawVariable;
            this.cbxWhiteBalance.DropDownHeight = 300;
            this.cbxWhiteBalance.DropDownItemHeight = 14;
            this.cbxWhiteBalance.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxWhiteBalance.Font = new Font("Tahoma", 8.25F);
            this.cbxWhiteBalance.IntegralHeight = false;
            this.cbxWhiteBalance.ItemHeight = 9;
            this.cbxWhiteBalance.ItemsCanBeChecked = true;
            this.cbxWhiteBalance.Location = new Point(75, 77);
            this.cbxWhiteBalance.Name = "cbxWhiteBalance";
            this.cbxWhiteBalance.Size = new Size(137, 15);
            this.cbxWhiteBalance.TabIndex = 26;
            // 
            // colPhotoEV
            // 
            this.colPhotoEV.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.colPhotoEV.HeaderText = "Photo";
            this.colPhotoEV.Name = "colPhotoEV";
            this.colPhotoEV.ReadOnly = true;
            this.colPhotoEV.Width = 59;
            // 
            // colWB
            // 
            this.colWB.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.colWB.HeaderText = "White Balance";
            this.colWB.Name = "colWB";
            this.colWB.ReadOnly = true;
            this.colWB.Width = 101;
            // 
            // colTemperature
            // 
            this.colTemperature.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colTemperature.HeaderText = "Temperature";
            this.colTemperature.Name = "colTemperature";
            this.colTemperature.ReadOnly = true;
            // 
            // btnSetWB
            // 
            this.btnSetWB.ColorScheme = default(ECustomControlColorScheme);
            this.btnSetWB.ControlType = default(ECustomControlType);
            this.btnSetWB.Font = new Font("Tahoma", 8.25F);
            this.btnSetWB.Icon = null;
            this.btnSetWB.ImeMode = ImeMode.NoControl;
            this.btnSetWB.IsExpanded = false;
            this.btnSetWB.IsFlatButton = false;
            this.btnSetWB.IsPushButton = false;
            this.btnSetWB.IsSelectePushButton = true;
            this.btnSetWB.IsToggleButton = false;
            this.btnSetWB.IsToggled = false;
            this.btnSetWB.Location = new Point(75, 139);
            this.btnSetWB.Name = "btnSetWB";
            this.btnSetWB.PushButtonFace = null;
            this.btnSetWB.Size = new Size(197, 23);
            this.btnSetWB.TabIndex = 23;
            this.btnSetWB.Text = "Apply";
            // 
            // cbxAppliesTo
            // 
            this.cbxAppliesTo.BackColor = Color.Transparent;
            this.cbxAppliesTo.ColorScheme = default(ECustomControlColorScheme);
            this.cbxAppliesTo.CustomControlSize = default(ECustomControlSize);
            this.cbxAppliesTo.DrawMode = DrawMode.OwnerDrawVariable;
            this.cbxAppliesTo.DropDownHeight = 300;
            this.cbxAppliesTo.DropDownItemHeight = 14;
            this.cbxAppliesTo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxAppliesTo.Font = new Font("Tahoma", 8.25F);
            this.cbxAppliesTo.FormattingEnabled = true;
            this.cbxAppliesTo.IntegralHeight = false;
            this.cbxAppliesTo.ItemHeight = 9;
            this.cbxAppliesTo.Items.AddRange(new object[] {
                "All photos",
                "Underexposed photos",
                "Normal & overexposed photos"});
            this.cbxAppliesTo.ItemsCanBeChecked = true;
            this.cbxAppliesTo.Location = new Point(75, 114);
            this.cbxAppliesTo.Name = "cbxAppliesTo";
            this.cbxAppliesTo.Size = new Size(197, 15);
            this.cbxAppliesTo.TabIndex = 0;
            // 
            // scrollVertical
            // 
            this.scrollVertical.AllowMouseWheelEvents = true;
            this.scrollVertical.BackColor = Color.Transparent;
            this.scrollVertical.ChannelColorDisabled = SystemColors.ControlDark;
            this.scrollVertical.ChannelColorNormal = SystemColors.ScrollBar;
            this.scrollVertical.ColorScheme = default(ECustomControlColorScheme);
            this.scrollVertical.CustomControlSize = default(ECustomControlSize);
            this.scrollVertical.GripEnabled = false;
            this.scrollVertical.IsChannelImageEnabled = true;
            this.scrollVertical.LargeChange = 1;
            this.scrollVertical.Location = new Point(401, 149);
            this.scrollVertical.Name = "scrollVertical";
            this.scrollVertical.PmeSlider = false;
            this.scrollVertical.Size = new Size(15, 223);
            this.scrollVertical.TabIndex = 29;
            this.scrollVertical.TabStop = false;
            this.scrollVertical.TrackColor = SystemColors.Highlight;
            this.scrollVertical.UseFlatSkin = false;
            this.scrollVertical.Visible = false;
            this.scrollVertical.Scroll += new ScrollEventHandler(this.ScrollbarScrollValueChanged);
            // 
            // WhiteBalanceExposuresControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.lblApplyWB);
            this.Controls.Add(this.lblApplyTo);
            this.Controls.Add(this.txtTemperature);
            this.Controls.Add(this.cbxWhiteBalance);
            this.Controls.Add(this.dgvPerExposureWB);
            this.Controls.Add(this.btnSetWB);
            this.Controls.Add(this.cbxAppliesTo);
            this.Controls.Add(this.scrollVertical);
            this.Name = "WhiteBalanceExposuresControl";
            this.Size = new Size(380, 364);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPerExposureWB)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
