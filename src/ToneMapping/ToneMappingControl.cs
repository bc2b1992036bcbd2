/*
 * Base for tone-mapping settings panels. It holds a ToneMappingSettings and converts slider
 * positions to clip and gamma display values and back. On first load it records two layouts of its
 * child controls, one of which closes up the histogram's space. Derived panels override Method,
 * ClipPowerOf2, Histogram and ShowHistogram; the base versions return fixed values. Setting
 * CurrentSettings reloads the sliders.
 */
using System;
using System.ComponentModel;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;

namespace ZaltaNix.ToneMapping
{
    public class ToneMappingControl : ProcessingSettingsControl
    {
        public override void SetToolTips()
        {
        }

        #region Clip

        private const float ClipMultiplier = 0.00005f;

        protected virtual float ClipPowerOf2
        {
            get { return 1.58f; }
        }

        /// <summary>
        /// Computes 10 * (v/100)^p, with p = 1 for HDRDetails1 and ClipPowerOf2 otherwise. With v =
        /// 50 and p = 1.58 this gives about 3.345, and v = 100 gives 10.
        /// </summary>
        protected float GetFloatClippedValue( float sliderValue )
        {
            float powerOf2 = ClipPowerOf2;

            return 10f * (float)Math.Pow(sliderValue / 100.0, (Method == EToneMappingMethod.HDRDetails1) ? 1.0 : powerOf2);
        }

        protected String GetClippedValue( float sliderValue )
        {
          // HDRDetails2 shows the clipped percentage to three decimals. Other methods show v/10 to
          // one decimal, so 50 becomes "5.0".
          if (Method == EToneMappingMethod.HDRDetails2)
            return String.Format("{0:f3}%", GetFloatClippedValue(sliderValue) );
          else
            return String.Format("{0:f1}", sliderValue / 10f);
        }

        /// <summary>
        /// Inverse of GetFloatClippedValue, 100 * (c/10)^(1/p). For example, 3.345 with p = 1.58
        /// maps back to about 50.
        /// </summary>
        protected float GetSliderValueForClip( float clippedValue )
        {
            float powerOf2 = 1f/ClipPowerOf2;

            return 100f * (float)Math.Pow(clippedValue / 10f, (Method == EToneMappingMethod.HDRDetails1) ? 1f : powerOf2);
        }
        #endregion

        #region Gamma

        private const int GammaMax = 50;
        /// <summary>
        /// ln 2 / 50, about 0.01386, so that a 50-step slider change doubles or halves gamma.
        /// </summary>
        private static readonly float GammaMultiplier = (float)Math.Log(2.00) / (float)GammaMax;

        /// <summary>
        /// Equals 2^((50 - v)/50): v = 0 gives "2.00", v = 50 gives "1.00" and v = 100 gives
        /// "0.50".
        /// </summary>
        public static String GetGammaValue( float sliderValue )
        {
            return String.Format("{0:f2}", Math.Exp((GammaMax-sliderValue) * GammaMultiplier));
        }

        /// <summary>
        /// Inverse of GetGammaValue: gamma 2 gives 0. A gamma of 0 gives Infinity, and a negative
        /// gamma gives NaN.
        /// </summary>
        public static float GetSliderValueForGamma( float gammaValue )
        {
            return (GammaMax - (float)Math.Log(gammaValue) / GammaMultiplier);
        }
        #endregion

        #region Private members
        protected RoundedPanel panelHistogram;
        private HistogramControl histogramControlDE;

        protected Quarevel.Imaging.Processing.Settings.ToneMappingSettings settings;

        /// <summary>
        /// Both arrays are indexed by position in Controls and filled once in OnLoad.
        /// </summary>
        private System.Drawing.Point[] locationsNormal;
        private System.Drawing.Point[] locationsShrinked;

        /// <summary>
        /// Keeps SetCtrlSize from running until OnLoad has recorded the layouts.
        /// </summary>
        protected bool ctrlLoaded = false;
        #endregion

        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToneMappingControl));
            this.panelHistogram = new ZaltaNix.RoundedPanel();
            this.histogramControlDE = new ZaltaNix.HistogramControl();
            this.panelHistogram.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHistogram
            // 
            this.panelHistogram.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.panelHistogram.Controls.Add(this.histogramControlDE);
            this.panelHistogram.ControlType = Quarevel.Misc.ECustomControlType.Unspecified;
            resources.ApplyResources(this.panelHistogram, "panelHistogram");
            this.panelHistogram.Name = "panelHistogram";
            // 
            // histogramControlDE
            // 
            this.histogramControlDE.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.histogramControlDE.Border = 0;
            this.histogramControlDE.BorderColor = System.Drawing.Color.Yellow;
            this.histogramControlDE.ImageSize = new System.Drawing.Size(0, 0);
            this.histogramControlDE.ImageValues = null;
            resources.ApplyResources(this.histogramControlDE, "histogramControlDE");
            this.histogramControlDE.Name = "histogramControlDE";
            this.histogramControlDE.Values = null;
            this.histogramControlDE.ValuesLimit = 256;
            // 
            // ToneMappingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.Controls.Add(this.panelHistogram);
            this.Name = "ToneMappingControl";
            this.panelHistogram.ResumeLayout(false);
            this.ResumeLayout(false);
            
        }

        #region Public properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ToneMappingSettings CurrentSettings
        {
            get { return this.settings; }
            set
            {
                settings = value;
                SetSliderValues();
            }
        }

        public virtual HistogramControl Histogram
        {
            get
            {
                return null;
            }
            set
            {
                // To be added by derived classes
            }
        }

        public virtual System.Windows.Forms.Panel HistogramPanel
        {
            get { return panelHistogram; } // returning RoundedPanel as a Panel (parent)
            set
            {
                panelHistogram = (RoundedPanel)value;
            }
        }

        public virtual bool ShowHistogram
        {
            get { return false; }
            // The value is ignored: the panel is always hidden, and then the layout and height are
            // recomputed.
            set
            {
                panelHistogram.Visible = false;
                SetCtrlSize();
            }
        }        

        protected bool InDesignMode
        {
            get
            {
                if (this.DesignMode)
                    return true;

                // DesignMode alone can read false while hosted in the designer, so the license
                // usage mode is checked as well.
                return (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime);
            }
        }
        #endregion

        #region SettingsValue
        protected override void SetSettingsValue()
        {
        }
        #endregion

        #region Reset
        public override void Reset()
        {
            base.Reset();
            // Requires CurrentSettings to have been set.
            CurrentSettings.SetDefault();

            this.SetSliderValues();
        }
        #endregion

        public virtual EToneMappingMethod Method
        {
            get { return EToneMappingMethod.QuarevelCompatibility; }
        }

        public ToneMappingControl()
        {
        }

        #region SetDefaultValues
        protected override void SetSliderDefaultValues()
        {
        }            
        #endregion

        #region SizeManagement
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (InDesignMode)
                return;

            SetSliderDefaultValues();

            // Runs only on first load. A child below the histogram panel's top has its collapsed
            // position moved up by the panel's height. For example, a panel at Y=10 with height 80
            // and a child at Y=120 gives Y=40.
            if (this.locationsNormal == null)
            {
                this.locationsNormal = new System.Drawing.Point[this.Controls.Count];
                this.locationsShrinked = new System.Drawing.Point[this.Controls.Count];
              

                for (int i = 0; i < this.Controls.Count; i++)
                {
                    System.Windows.Forms.Control c = this.Controls[i];
                    locationsNormal[i] = c.Location;

                    System.Drawing.Point pt = locationsNormal[i];
                    if (c.Location.Y > this.panelHistogram.Location.Y)
                        pt.Y = c.Location.Y - this.panelHistogram.Height;

                    locationsShrinked[i] = pt;
                }

                this.ctrlLoaded = true;
                this.SetCtrlSize();
            }
        }

        /// <summary>
        /// Assumes the child count is unchanged since OnLoad. The height becomes the lowest bottom
        /// edge among visible children.
        /// </summary>
        private void SetCtrlSize()
        {
            if (this.ctrlLoaded)
            {
                int height = 0;
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    System.Windows.Forms.Control c = this.Controls[i];
                    c.Location = (this.ShowHistogram) ? locationsNormal[i] : locationsShrinked[i];

                    if (c.Visible && c.Location.Y + c.Height > height)
                        height = c.Location.Y + c.Height;
                }
                this.Height = height;
            }
        }

        public void RefreshSelf()
        {
            // Pushes the current slider values into the settings before announcing the change, so
            // listeners see the new values.
            this.SetSettingsValue();
            NotifySettingsChanged();
        }
        #endregion
    }
}
