/*
 * Shows one checkbox bound to RegistryAccess.SaveSettingsWithImage: the constructor loads the
 * stored value, and every toggle writes the new state straight back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;

namespace ZaltaNix
{
    public class SaveSettingsControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.CheckBox chkSaveSettings;
        private System.ComponentModel.Container components = null;

        public SaveSettingsControl()
        {
            InitializeComponent();
            // CheckedChanged is already wired by InitializeComponent, so if this value differs
            // from the designer default, the handler runs and writes the same value back.
            chkSaveSettings.Checked = RegistryAccess.SaveSettingsWithImage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Code généré par le Concepteur de composants

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveSettingsControl));
            this.chkSaveSettings = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkSaveSettings
            // 
            resources.ApplyResources(this.chkSaveSettings, "chkSaveSettings");
            this.chkSaveSettings.Name = "chkSaveSettings";
            this.chkSaveSettings.CheckedChanged += new System.EventHandler(this.SaveSettingsCheckedChanged);
            // 
            // SaveSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkSaveSettings);
            this.Name = "SaveSettingsControl";
            this.ResumeLayout(false);

        }
        #endregion

        private void SaveSettingsCheckedChanged(object sender, EventArgs e)
        {
            RegistryAccess.SaveSettingsWithImage = chkSaveSettings.Checked;
        }


    }
}
