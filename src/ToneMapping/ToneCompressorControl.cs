/*
 * Edits tone-compressor settings with two main sliders, tonal range and contrast, two clipping
 * sliders for white and black point, and a histogram panel handed to the base class. It keeps a
 * ToneMappingSettings object in step with the sliders: SetSliderValues copies settings into the
 * sliders, SetSettingsValue copies them back, and SetSliderDefaultValues sets each slider's reset
 * value from the default settings. White and black point are stored as fractions and cross to
 * slider positions through a factor of 20000 and the settings' ParamToSlider and SliderToParam.
 */
namespace ZaltaNix.ToneMapping
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Quarevel.Imaging;
	using Quarevel.Imaging.Processing;
	using Quarevel.Imaging.Processing.Settings;
	using Quarevel.Misc;

	public class ToneCompressorControl : ToneMappingControl {
		private RoundedPanel panelHistogramTC;
		private HistogramControl histogramControlTC;
		private Panel panelTabTC;
		private KSlider sldWhitePointTC;
		private KSlider sldBlackPointTC;
		private Panel panelMainTC;
		private KSlider sldContrastTC;
		private KSlider sldTonalRangeTC;
		private Container components;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override HistogramControl Histogram {
			get { return histogramControlTC; }
			set { histogramControlTC = value; }
		}

		protected override float ClipPowerOf2 {
			get { return 1f; }
		}

		public override bool ShowHistogram {
			get { return panelHistogramTC.Visible; }
			set { base.ShowHistogram = value; }
		}

		public override EToneMappingMethod Method {
			get { return EToneMappingMethod.ToneCompressor; }
		}

		public ToneCompressorControl() : this(false) {
		}

		public ToneCompressorControl(bool hasStickySettings) {
			InitializeComponent();
			try {
				// Gives the base class its histogram panel.
				panelHistogram = panelHistogramTC;
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				BackColor = Color.Transparent;

				settings = new ToneMappingSettings(EToneMappingMethod.ToneCompressor);
				if (hasStickySettings)
					settings.SetSticky();
				else
					settings.SetDefault();
				// Slider values are set before the handlers below are attached, so this initial
				// load triggers no SlidersValueChanged calls.
				SetSliderValues();

				sldTonalRangeTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
				sldContrastTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
				sldWhitePointTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
				sldBlackPointTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);

				sldWhitePointTC.LabelFunction = new KSlider.SliderLabelFunction(GetClippedValue);
				sldWhitePointTC.UnLabelFunction = new KSlider.SliderInvertFunction(UnLabelFunction);
				sldBlackPointTC.LabelFunction = new KSlider.SliderLabelFunction(GetClippedValue);
				sldBlackPointTC.UnLabelFunction = new KSlider.SliderInvertFunction(UnLabelFunction);

				KSlider.SliderLabelFunction floatLabel = new KSlider.SliderLabelFunction(GetFloatValue);
				sldContrastTC.LabelFunction = floatLabel;
				sldTonalRangeTC.LabelFunction = floatLabel;

				KSlider.RegisterFocusChanges(this);
			} catch (Exception) {
				// Construction failures are swallowed only in the designer; at run time they
				// propagate.
				if (!InDesignMode)
					throw;
			}
		}

		protected float UnLabelFunction(float clippedValue) {
			// Maps a clipping value shown on the slider back to a slider position by scaling by
			// 10: 2.5 becomes 25.
			return 10f * clippedValue;
		}

		public override void SetToolTips() {
			ToolTip toolTip = ToolTipInstance;
			toolTip.SetToolTip(sldWhitePointTC, LocalText.TextToolTipAdjustWhiteClip);
			toolTip.SetToolTip(sldBlackPointTC, LocalText.TextToolTipAdjustBlackClip);
			toolTip.SetToolTip(sldTonalRangeTC, LocalText.TextTooltipToneCompressorSldTonalRange);
			toolTip.SetToolTip(sldContrastTC, LocalText.TextTooltipToneCompressorSldContrastAdaptation);
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			SetToolTips();
		}

		protected override void SetSliderDefaultValues() {
			base.SetSliderDefaultValues();
			ToneMappingSettings defaults = new ToneMappingSettings(EToneMappingMethod.ToneCompressor, XmpSettings.ESettingsType.Default);
			sldTonalRangeTC.DefaultValue = defaults.Compression;
			sldContrastTC.DefaultValue = defaults.Contrast;
			// Uses the same conversion as SetSliderValues, so a double-click reset lands exactly
			// on the default setting.
			sldWhitePointTC.DefaultValue = defaults.ParamToSlider((int)(defaults.WhitePoint * 20000f), 1d);
			sldBlackPointTC.DefaultValue = defaults.ParamToSlider((int)(defaults.BlackPoint * 20000f), 1d);
		}

		public override void SetSliderValues() {
			sldTonalRangeTC.CurrentValue = CurrentSettings.Compression;
			sldContrastTC.CurrentValue = CurrentSettings.Contrast;
			sldWhitePointTC.CurrentValue = CurrentSettings.ParamToSlider((int)(CurrentSettings.WhitePoint * 20000f), 1d);
			sldBlackPointTC.CurrentValue = CurrentSettings.ParamToSlider((int)(CurrentSettings.BlackPoint * 20000f), 1d);
		}

		protected override void SetSettingsValue() {
			settings.Compression = sldTonalRangeTC.CurrentValue;
			settings.Contrast = sldContrastTC.CurrentValue;
			// Reverses the slider mapping: the position is truncated to an integer, converted by
			// SliderToParam and divided by 20000 to give back a fraction.
			settings.WhitePoint = settings.SliderToParam((int)sldWhitePointTC.CurrentValue, 1d) / 20000f;
			settings.BlackPoint = settings.SliderToParam((int)sldBlackPointTC.CurrentValue, 1d) / 20000f;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-generated; all four sliders start at 0, with ranges of -10..10 for tonal range
		/// and contrast and 0..100 for the two clipping sliders.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ToneCompressorControl));
			panelHistogramTC = new RoundedPanel();
			histogramControlTC = new HistogramControl();
			panelTabTC = new Panel();
			sldBlackPointTC = new KSlider();
			sldWhitePointTC = new KSlider();
			panelMainTC = new Panel();
			sldTonalRangeTC = new KSlider();
			sldContrastTC = new KSlider();
			panelHistogramTC.SuspendLayout();
			panelTabTC.SuspendLayout();
			panelMainTC.SuspendLayout();
			SuspendLayout();
			// 
			// panelHistogramTC
			// 
			panelHistogramTC.BackColor = Color.White;
			panelHistogramTC.Controls.Add(histogramControlTC);
			panelHistogramTC.ControlType = ECustomControlType.Default;
			resources.ApplyResources(panelHistogramTC, "panelHistogramTC");
			panelHistogramTC.Name = "panelHistogramTC";
			// 
			// histogramControlTC
			// 
			histogramControlTC.BackColor = Color.Transparent;
			histogramControlTC.Border = 0;
			histogramControlTC.BorderColor = Color.Yellow;
			histogramControlTC.ImageSize = new Size(0, 0);
			histogramControlTC.ImageValues = null;
			resources.ApplyResources(histogramControlTC, "histogramControlTC");
			histogramControlTC.Name = "histogramControlTC";
			histogramControlTC.TabStop = false;
			histogramControlTC.Values = null;
			histogramControlTC.ValuesLimit = 256;
			// 
			// panelTabTC
			// 
			panelTabTC.BackColor = Color.Transparent;
			panelTabTC.Controls.Add(sldBlackPointTC);
			panelTabTC.Controls.Add(sldWhitePointTC);
			resources.ApplyResources(panelTabTC, "panelTabTC");
			panelTabTC.Name = "panelTabTC";
			// 
			// sldBlackPointTC
			// 
			sldBlackPointTC.BackColor = Color.Transparent;
			sldBlackPointTC.BigValue = 10f;
			sldBlackPointTC.CurrentValue = 0f;
			sldBlackPointTC.DefaultValue = 0f;
			sldBlackPointTC.DisableForSmoothing = true;
			sldBlackPointTC.DoubleClickResetsValue = true;
			resources.ApplyResources(sldBlackPointTC, "sldBlackPointTC");
			sldBlackPointTC.MaxValue = 100f;
			sldBlackPointTC.MinValue = 0f;
			sldBlackPointTC.Name = "sldBlackPointTC";
			sldBlackPointTC.RealTime = false;
			sldBlackPointTC.ShowScale = false;
			sldBlackPointTC.ShowText = true;
			sldBlackPointTC.ShowValueAsFloat = false;
			sldBlackPointTC.SliderSize = KSlider.ESliderSize.Normal;
			sldBlackPointTC.SmallValue = 1f;
			sldBlackPointTC.SpacingBetweenTextAndSlider = 4;
			sldBlackPointTC.TextBoxValueBackColor = Color.FromArgb(236, 236, 236);
			sldBlackPointTC.TextHeight = 12;
			// 
			// sldWhitePointTC
			// 
			sldWhitePointTC.BackColor = Color.Transparent;
			sldWhitePointTC.BigValue = 10f;
			sldWhitePointTC.CurrentValue = 0f;
			sldWhitePointTC.DefaultValue = 0f;
			sldWhitePointTC.DisableForSmoothing = true;
			sldWhitePointTC.DoubleClickResetsValue = true;
			resources.ApplyResources(sldWhitePointTC, "sldWhitePointTC");
			sldWhitePointTC.MaxValue = 100f;
			sldWhitePointTC.MinValue = 0f;
			sldWhitePointTC.Name = "sldWhitePointTC";
			sldWhitePointTC.RealTime = false;
			sldWhitePointTC.ShowScale = false;
			sldWhitePointTC.ShowText = true;
			sldWhitePointTC.ShowValueAsFloat = false;
			sldWhitePointTC.SliderSize = KSlider.ESliderSize.Normal;
			sldWhitePointTC.SmallValue = 1f;
			sldWhitePointTC.SpacingBetweenTextAndSlider = 4;
			sldWhitePointTC.TextBoxValueBackColor = Color.FromArgb(236, 236, 236);
			sldWhitePointTC.TextHeight = 12;
			// 
			// panelMainTC
			// 
			panelMainTC.BackColor = Color.Transparent;
			panelMainTC.Controls.Add(sldTonalRangeTC);
			panelMainTC.Controls.Add(sldContrastTC);
			resources.ApplyResources(panelMainTC, "panelMainTC");
			panelMainTC.Name = "panelMainTC";
			// 
			// sldTonalRangeTC
			// 
			sldTonalRangeTC.BackColor = Color.Transparent;
			sldTonalRangeTC.BigValue = 5f;
			sldTonalRangeTC.CurrentValue = 0f;
			sldTonalRangeTC.DefaultValue = 0f;
			sldTonalRangeTC.DisableForSmoothing = true;
			sldTonalRangeTC.DoubleClickResetsValue = true;
			resources.ApplyResources(sldTonalRangeTC, "sldTonalRangeTC");
			sldTonalRangeTC.MaxValue = 10f;
			sldTonalRangeTC.MinValue = -10f;
			sldTonalRangeTC.Name = "sldTonalRangeTC";
			sldTonalRangeTC.RealTime = false;
			sldTonalRangeTC.ShowScale = false;
			sldTonalRangeTC.ShowText = true;
			sldTonalRangeTC.ShowValueAsFloat = false;
			sldTonalRangeTC.SliderSize = KSlider.ESliderSize.Normal;
			sldTonalRangeTC.SmallValue = 0.1f;
			sldTonalRangeTC.SpacingBetweenTextAndSlider = 4;
			sldTonalRangeTC.TextBoxValueBackColor = Color.FromArgb(236, 236, 236);
			sldTonalRangeTC.TextHeight = 12;
			// 
			// sldContrastTC
			// 
			sldContrastTC.BackColor = Color.Transparent;
			sldContrastTC.BigValue = 5f;
			sldContrastTC.CurrentValue = 0f;
			sldContrastTC.DefaultValue = 0f;
			sldContrastTC.DisableForSmoothing = true;
			sldContrastTC.DoubleClickResetsValue = true;
			resources.ApplyResources(sldContrastTC, "sldContrastTC");
			sldContrastTC.MaxValue = 10f;
			sldContrastTC.MinValue = -10f;
			sldContrastTC.Name = "sldContrastTC";
			sldContrastTC.RealTime = false;
			sldContrastTC.ShowScale = false;
			sldContrastTC.ShowText = true;
			sldContrastTC.ShowValueAsFloat = false;
			sldContrastTC.SliderSize = KSlider.ESliderSize.Normal;
			sldContrastTC.SmallValue = 0.1f;
			sldContrastTC.SpacingBetweenTextAndSlider = 4;
			sldContrastTC.TextBoxValueBackColor = Color.FromArgb(236, 236, 236);
			sldContrastTC.TextHeight = 12;
			// 
			// ToneCompressorControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.FromArgb(230, 230, 230);
			Controls.Add(panelTabTC);
			Controls.Add(panelHistogramTC);
			Controls.Add(panelMainTC);
			Name = "ToneCompressorControl";
			panelHistogramTC.ResumeLayout(false);
			panelTabTC.ResumeLayout(false);
			panelMainTC.ResumeLayout(false);
			ResumeLayout(false);
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Keeps both slider panels as wide as the control; their heights are left unchanged.
			panelMainTC.Size = new Size(Width, panelMainTC.Height);
			panelTabTC.Size = new Size(Width, panelTabTC.Height);
		}
	}
}
