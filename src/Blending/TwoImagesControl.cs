using Quarevel.Imaging.Processing.Settings;

namespace ZaltaNix.Blending
{
    /// <summary>
    /// A blending settings panel; its colour settings are edited by ColorSettingsControl.
    /// </summary>
    public class TwoImagesControl : ProcessingSettingsControl
    {
        private readonly SharedProcessingSettings settings = new SharedProcessingSettings();

        public SharedProcessingSettings CurrentSettings
        {
            get { return this.settings; }
        }
    }
}
