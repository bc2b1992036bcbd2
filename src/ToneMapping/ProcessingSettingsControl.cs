using System;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// Base of the settings panels. A panel copies its sliders into its settings in
    /// SetSettingsValue and its settings into its sliders in SetSliderValues; SettingsChanged tells
    /// the application that the settings changed.
    /// </summary>
    public class ProcessingSettingsControl : UserControl
    {
        public delegate void SettingsChangedHandler(bool manual);

        public event SettingsChangedHandler SettingsChanged;
        public event SettingsChangedHandler SettingsChanging;

        private ToolTip toolTip;

        /// <summary>
        /// The one tooltip of this panel, created on first use.
        /// </summary>
        protected ToolTip ToolTipInstance
        {
            get
            {
                if (this.toolTip == null)
                    this.toolTip = new ToolTip();
                return this.toolTip;
            }
        }

        /// <summary>
        /// Raises SettingsChanged as a change the user made.
        /// </summary>
        public void NotifySettingsChanged()
        {
            if (SettingsChanged != null)
                SettingsChanged(true);
        }

        /// <summary>
        /// Raises SettingsChanging as a change the user is making.
        /// </summary>
        public void NotifySettingsChanging()
        {
            if (SettingsChanging != null)
                SettingsChanging(true);
        }

        /// <summary>
        /// A slider value as its label text, with one decimal: 0.46 shows "0.5".
        /// </summary>
        protected string GetFloatValue(float sliderValue)
        {
            return String.Format("{0:f1}", sliderValue);
        }

        /// <summary>
        /// A slider was moved: its values go into the settings, then SettingsChanged is raised.
        /// </summary>
        protected void SlidersValueChanged(object sender, SliderArgs args)
        {
            SetSettingsValue();
            NotifySettingsChanged();
        }

        public virtual void SetToolTips()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void SetSliderValues()
        {
        }

        protected virtual void SetSettingsValue()
        {
        }

        protected virtual void SetSliderDefaultValues()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.toolTip != null)
                this.toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
