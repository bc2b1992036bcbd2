namespace ZaltaNix
{
    using System.Windows.Forms;
    partial class CheckExposuresControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckExposuresControl));
            this.btnCheckExposures = new KButton();
            this.webCheckPhotoResults = new System.Windows.Forms.WebBrowser();
            this.chkDefaultToRE = new KCheckBox();
            this.lblHelpPresetsRE = new System.Windows.Forms.Label();
            this.btnHideReport = new KButton();
            this.pnlCheckExposures = new System.Windows.Forms.Panel();
            this.pnlCheckExposures.SuspendLayout();
            this.SuspendLayout();
                // 
            // webCheckPhotoResults
            // 
            this.webCheckPhotoResults.AllowWebBrowserDrop = false;
            this.webCheckPhotoResults.IsWebBrowserContextMenuEnabled = false;
            this.webCheckPhotoResults.Location = new System.Drawing.Point(240, 30);
            this.webCheckPhotoResults.MinimumSize = new System.Drawing.Size(20, 20);
            this.webCheckPhotoResults.Name = "webCheckPhotoResults";
            this.webCheckPhotoResults.Size = new System.Drawing.Size(420, 140);
            this.webCheckPhotoResults.TabIndex = 24;
            this.webCheckPhotoResults.WebBrowserShortcutsEnabled = false;
            // 
            // chkDefaultToRE
            // 
            this.chkDefaultToRE.AutoSize = true;
            this.chkDefaultToRE.BackColor = System.Drawing.Color.Transparent;
            this.chkDefaultToRE.CustomControlSize = Quarevel.Misc.ECustomControlSize.Medium;
            this.chkDefaultToRE.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.chkDefaultToRE.Location = new System.Drawing.Point(17, 196);
            this.chkDefaultToRE.Name = "chkDefaultToRE";
            this.chkDefaultToRE.Size = new System.Drawing.Size(204, 17);
            this.chkDefaultToRE.TabIndex = 25;
            this.chkDefaultToRE.Text = "Default Presets filter to \"Real Estate\"";
            this.chkDefaultToRE.UseVisualStyleBackColor = false;
            // 
            // lblHelpPresetsRE
            // 
            this.lblHelpPresetsRE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHelpPresetsRE.Font = new System.Drawing.Font("Tahoma", 7.5F);
            this.lblHelpPresetsRE.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblHelpPresetsRE.Location = new System.Drawing.Point(30, 220);
            this.lblHelpPresetsRE.Name = "lblHelpPresetsRE";
            this.lblHelpPresetsRE.Size = new System.Drawing.Size(605, 43);
            this.lblHelpPresetsRE.TabIndex = 35;
            this.lblHelpPresetsRE.Text = resources.GetString("lblHelpPresetsRE.Text");
            this.lblHelpPresetsRE.Visible = false;
            // 
            // pnlCheckExposures
            // 
            this.pnlCheckExposures.Controls.Add(this.btnCheckExposures);
            this.pnlCheckExposures.Controls.Add(this.btnHideReport);
            this.pnlCheckExposures.Controls.Add(this.webCheckPhotoResults);
            this.pnlCheckExposures.Location = new System.Drawing.Point(0, 0);
            this.pnlCheckExposures.Name = "pnlCheckExposures";
            this.pnlCheckExposures.Size = new System.Drawing.Size(680, 184);
            this.pnlCheckExposures.TabIndex = 36;
            // 
            // btnCheckExposures
            // 
            this.btnCheckExposures.ControlType = Quarevel.Misc.ECustomControlType.Primary;
            this.btnCheckExposures.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCheckExposures.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btnCheckExposures.Icon = null;
            this.btnCheckExposures.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCheckExposures.IsExpanded = false;
            this.btnCheckExposures.IsFlatButton = false;
            this.btnCheckExposures.IsPushButton = false;
            this.btnCheckExposures.IsSelectePushButton = true;
            this.btnCheckExposures.IsToggleButton = false;
            this.btnCheckExposures.IsToggled = false;
            this.btnCheckExposures.Location = new System.Drawing.Point(17, 50);
            this.btnCheckExposures.Name = "btnCheckExposures";
            this.btnCheckExposures.PushButtonFace = null;
            this.btnCheckExposures.Size = new System.Drawing.Size(114, 18);
            this.btnCheckExposures.TabIndex = 22;
            this.btnCheckExposures.Text = "Check Exposures";
            // 
            // btnHideReport
            // 
            this.btnHideReport.ControlType = Quarevel.Misc.ECustomControlType.PrimaryMoreOption;
            this.btnHideReport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnHideReport.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btnHideReport.Icon = null;
            this.btnHideReport.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnHideReport.IsExpanded = false;
            this.btnHideReport.IsFlatButton = false;
            this.btnHideReport.IsPushButton = false;
            this.btnHideReport.IsSelectePushButton = true;
            this.btnHideReport.IsToggleButton = false;
            this.btnHideReport.IsToggled = false;
            this.btnHideReport.Location = new System.Drawing.Point(17, 90);
            this.btnHideReport.Name = "btnHideReport";
            this.btnHideReport.PushButtonFace = null;
            this.btnHideReport.Size = new System.Drawing.Size(114, 18);
            this.btnHideReport.TabIndex = 23;
            this.btnHideReport.Text = "Hide Report";
            // 
            // CheckExposuresControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlCheckExposures);
            this.Controls.Add(this.lblHelpPresetsRE);
            this.Controls.Add(this.chkDefaultToRE);
            this.Name = "CheckExposuresControl";
            this.Size = new System.Drawing.Size(680, 296);
            this.pnlCheckExposures.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private KButton btnCheckExposures;
        private KButton btnHideReport;
        private System.Windows.Forms.WebBrowser webCheckPhotoResults;
        private KCheckBox chkDefaultToRE;
        private System.Windows.Forms.Label lblHelpPresetsRE;
        private System.Windows.Forms.Panel pnlCheckExposures;
    }
}
