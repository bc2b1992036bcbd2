/*
 * Presents the details-enhancer tone-mapping options as sliders, a 360-panorama checkbox and a
 * light-smoothing sub-control, all kept in step with a ToneMappingSettings object. The constructor
 * builds the controls, creates sticky or default settings, copies them into the controls with
 * SetSliderValues and only then attaches the change handlers. User edits flow back the other way
 * through SetSettingsValue and NotifySettingsChanged. White and black points are shown on a
 * nonlinear clip scale, using GetClippedValue and GetSliderValueForClip in both directions. The
 * advanced-settings disclosure panel shifts the controls below it when toggled, resizes this
 * control, stores its state in the registry and raises ExpandedStateChanged.
 */
namespace ZaltaNix.ToneMapping {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Quarevel.Misc;
	using Quarevel.Imaging.Processing.Settings;

public class DetailsEnhancerControl : ToneMappingControl {
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private KSlider sldWhitePointDE;
	private KSlider sldBlackPointDE;
	private KSlider sldSatHighDE;
	private KSlider sldSatShadDE;
	private KSlider sldMicroContrastDE;
	private KSlider sldMicroSmoothingDE;
	private KSlider sldHighSmoothDE;
	private KSlider sldShadSmoothDE;
	private KSlider sldShadClipDE;
	private RoundedPanel panelHistogramDE;
	private HistogramControl histogramControlDE;
	
	public event EventHandler ExpandedStateChanged;
	private System.ComponentModel.Container components = null;

	private bool manualLight = false;
	private KCheckBox chkIsPano360;
	private KSlider sldStrengthDE;
	private KSlider sldLuminosityDE;
	private DisclosureControl dclAdvancedSettings;
	private LightSmoothingControl ctrlLightSmoothing;

	public LightSmoothingControl LightingAdjustmentsControl {
		get {
			return ctrlLightSmoothing; }
	}
	
	/// <summary>
	/// True only while ReadStickySettings restores the disclosure state, so that SaveStickySettings
	/// skips writing the value it is reading.
	/// </summary>
	private bool restoringStickySettings = false;

	public Color DisclosureControlsForeColor {
		get {
			return dclAdvancedSettings.ButtonForeColor;
		}
		set {
			dclAdvancedSettings.ButtonForeColor = value;
		}
	}

	/// <summary>
	/// After the base scaling, the light-smoothing control's width is multiplied again by the
	/// horizontal factor; a factor of 1.5 turns a width of 200 into 300.
	/// </summary>
	protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
		base.ScaleControl(factor, specified);
		ctrlLightSmoothing.Width = (int)(ctrlLightSmoothing.Width * factor.Width);
	}

	bool clipPowSet = false;
	float clipPow = 0;
	/// <summary>
	/// Computed on first use and cached. The value is the exponent p for which 0.3 raised to p
	/// equals 0.025: ln(0.025)/ln(0.3) ≈ -3.689/-1.204 ≈ 3.06.
	/// </summary>
	protected override float ClipPowerOf2 {
		get {
			if (!clipPowSet) {
				clipPow = (float)(Math.Log(2.5e-2) / Math.Log(0.3));
				clipPowSet = true;
			}
			return clipPow;
		}
	}

	private KSlider sldSmoothing;
	private readonly string[] LightSmoothingValues = new string[] {
																	  LocalText.TextCmbTmVeryLow,
																	  LocalText.TextCmbTmLow,
																	  LocalText.TextCmbTmMediuum,
																	  LocalText.TextCmbTmHigh,
																	  LocalText.TextCmbTmVeryHigh
																	  
																  };
	private int lastSmoothingValue = 4;

	/// <summary>
	/// Forwards to the light-smoothing child control. The setter also raises manualLight, and that
	/// includes the call made from SetSliderValues.
	/// </summary>
	public int LightSmoothing {
		get {
			return ctrlLightSmoothing.LightSmoothing;
		}
		set {
			manualLight = true;
			ctrlLightSmoothing.LightSmoothing = value;
		}
	}

	string txtMoreClosed, txtMoreExpanded, txtAdvClosed, txtAdvExpanded;

	private EHdrDocumentType documentType;

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public override HistogramControl Histogram
	{
		get { return histogramControlDE; }
		set { histogramControlDE = value; }
	}

	/// <summary>
	/// The getter reports the panel's own visibility, while the setter defers to the base class;
	/// the constructor points the inherited panelHistogram at panelHistogramDE.
	/// </summary>
	public override bool ShowHistogram
	{
		get { return panelHistogramDE.Visible; }
		set { base.ShowHistogram = value; }
	}

	public override EToneMappingMethod Method
	{
		get { return EToneMappingMethod.DetailsEnhancer; }
	}

	/// <summary>
	/// Both shorter constructors chain here with no sticky settings; the parameterless one also
	/// uses an LDR document.
	/// </summary>
	public DetailsEnhancerControl() : this(false, EHdrDocumentType.Ldr) {}
	public DetailsEnhancerControl(EHdrDocumentType docType) : this(false, docType) {}
	public DetailsEnhancerControl(bool hasStickySettings, EHdrDocumentType docType) {
		documentType = docType;
		// This call is required by the Windows Form Designer.
		InitializeComponent();
		
		// + any initialization after the InitializeComponent call
		dclAdvancedSettings.SetExpandButtonMargins(new Padding(5, 0, 0, 0));
		dclAdvancedSettings.TabStop = false;
		panelHistogramDE.TabStop = histogramControlDE.TabStop = false;
		
		this.dclAdvancedSettings.ButtonText = LocalText.TextSectionAdvancedTextShow;
		this.txtMoreExpanded = LocalText.TextSectionMoreTextHide;
		this.txtAdvClosed = this.dclAdvancedSettings.ButtonText;
		this.txtAdvExpanded = LocalText.TextSectionAdvancedTextHide;

		// The smoothing slider belongs to the light-smoothing child. Holding it here lets it share
		// the slider hooks, labeller, defaults and tooltip with the sliders owned by this control.
		sldSmoothing = ctrlLightSmoothing.SmoothingSlider;
		
		// Moves each slider one level inside a disclosure panel 10 pixels to the left, which
		// covers the four advanced sliders. Controls nested deeper are not touched.
		foreach (Control ctrl in this.Controls) {
			if (ctrl is DisclosureControl) {
				foreach (Control ctrlChild in ctrl.Controls) {
					if (ctrlChild is KSlider) {
						ctrlChild.Left -= 10;
					}
				}
			}
		}
		
		// In design mode, failures from here on are swallowed so the designer can still show the
		// control; at runtime they are rethrown.
		try {
			this.panelHistogram = this.panelHistogramDE;
		
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			
			this.settings = new ToneMappingSettings (EToneMappingMethod.DetailsEnhancer, docType);
			
			if (hasStickySettings) {
				this.settings.SetSticky();
			} else {
				this.settings.SetDefault();
			}
			
			// Values are written before the hooks are attached, so these initial assignments never
			// reach SlidersValueChanged.
			SetSliderValues();
			SetSliderHooks();
			
			// White and black point sliders show and parse their text through the clip mapping
			// instead of using the raw slider position.
			sldWhitePointDE.LabelFunction = new KSlider.SliderLabelFunction(GetClippedValue);
			sldWhitePointDE.UnLabelFunction = new KSlider.SliderInvertFunction(GetSliderValueForClip);
			
			sldBlackPointDE.LabelFunction = new KSlider.SliderLabelFunction(GetClippedValue);
			sldBlackPointDE.UnLabelFunction = new KSlider.SliderInvertFunction(GetSliderValueForClip);
			
			KSlider.SliderLabelFunction floatLabeller = new KSlider.SliderLabelFunction(GetFloatValue);
			
			sldLuminosityDE.LabelFunction = floatLabeller;
			sldSatHighDE.LabelFunction = floatLabeller;
			sldSatShadDE.LabelFunction = floatLabeller;
			sldMicroSmoothingDE.LabelFunction = floatLabeller;
			sldSmoothing.LabelFunction = floatLabeller;
			sldMicroContrastDE.LabelFunction = floatLabeller;
			
			SetSmoothingEnability();
			
			// Subscribed before ReadStickySettings, so restoring an expanded state re-lays out the
			// controls through ExpandedChanged.
			dclAdvancedSettings.ExpandedChanged += new EventHandler(this.ExpandedChanged);
			
			ReadStickySettings();
		} catch (Exception) {
			if (!this.InDesignMode)
				throw;
		}
	}
	
	/// <summary>
	/// SetSliderValues removes these handlers before its writes and adds them back afterwards.
	/// Every register must therefore be matched by exactly one unregister.
	/// </summary>
	protected void RegisterSettingsChangedHook() {
		this.ctrlLightSmoothing.LightSmoothingChanged += new EventHandler(this.LightCheckedChanged);
		this.chkIsPano360.CheckedChanged += new EventHandler(this.Check360CheckedChanged);
	}
	
	protected void UnRegisterSettingsChangedHook() {
		this.ctrlLightSmoothing.LightSmoothingChanged -= new EventHandler(this.LightCheckedChanged);
		this.chkIsPano360.CheckedChanged -= new EventHandler(this.Check360CheckedChanged);
	}

	/// <summary>
	/// Called from OnLoad. The light-smoothing child receives the same ToolTip instance for its own
	/// controls.
	/// </summary>
	public override void SetToolTips() {
		ToolTip ttControl = ToolTipInstance;
		
		ttControl.SetToolTip(sldStrengthDE, LocalText.TooltipSldStrength);
		ttControl.SetToolTip(sldLuminosityDE, LocalText.TooltipSldLumin);
		ttControl.SetToolTip(sldMicroContrastDE, LocalText.TooltipSldMC);
		ttControl.SetToolTip(sldSmoothing, LocalText.TextHlpTmSmooth);
		ttControl.SetToolTip(sldWhitePointDE, LocalText.TooltipWhitePoint);
		ttControl.SetToolTip(sldBlackPointDE, LocalText.TooltipBlackPoint);
		ttControl.SetToolTip(sldSatHighDE, LocalText.TooltipSldSatHL);
		ttControl.SetToolTip(sldSatShadDE, LocalText.TooltipSldSatSH);
		ttControl.SetToolTip(sldMicroSmoothingDE, LocalText.TextHlpTmMs);
		ttControl.SetToolTip(sldHighSmoothDE, LocalText.TooltipSldHL);
		ttControl.SetToolTip(sldShadSmoothDE, LocalText.TooltipSldShS);
		ttControl.SetToolTip(sldShadClipDE, LocalText.TooltipSldShC);
		ttControl.SetToolTip(chkIsPano360, LocalText.TooltipChkPano);

		ctrlLightSmoothing.SetToolTips(ttControl);
	}

	/// <summary> 
	/// Set the event handlers for the slider values changing
	/// </summary>
	private void SetSliderHooks() {
		// All twelve sliders, including the one borrowed from the light-smoothing child, report to
		// the same handler.
		sldStrengthDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldLuminosityDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldWhitePointDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldBlackPointDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldSatHighDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldSatShadDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldMicroContrastDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldMicroSmoothingDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldHighSmoothDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldShadSmoothDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldShadClipDE.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		sldSmoothing.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
		
		KSlider.RegisterFocusChanges(this);
	}
	
	/// <summary>
	/// Defaults come from a fresh Default-type settings object for the same document type. White
	/// and black defaults are converted into slider scale so that double-click reset lands on the
	/// matching clip value.
	/// </summary>
	protected override void SetSliderDefaultValues() {
		base.SetSliderDefaultValues();
		//settings
		ToneMappingSettings defaults = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, XmpSettings.ESettingsType.Default, documentType);
		
		sldStrengthDE.DefaultValue = defaults.Strength;
		sldLuminosityDE.DefaultValue = defaults.Luminosity;
		sldWhitePointDE.DefaultValue = GetSliderValueForClip(defaults.WhitePoint);
		sldBlackPointDE.DefaultValue = GetSliderValueForClip(defaults.BlackPoint);
		sldSatHighDE.DefaultValue = defaults.SaturationHighlights;
		sldSatShadDE.DefaultValue = defaults.SaturationShadows;
		sldMicroContrastDE.DefaultValue = defaults.MicroContrast;	
		sldMicroSmoothingDE.DefaultValue = defaults.MicroSmoothing;			
		sldHighSmoothDE.DefaultValue = defaults.HighlightsSmoothing;
		sldShadSmoothDE.DefaultValue = defaults.ShadowsSmoothing;
		sldShadClipDE.DefaultValue = defaults.ShadowsClipping;
		sldSmoothing.DefaultValue = defaults.Smoothing;
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad (e);
		SetToolTips();
	}

	protected void ReadStickySettings() {
		try {
			// This flag stops SaveStickySettings from writing back to the registry while Expanded
			// is being restored. Setting Expanded raises ExpandedChanged, which saves. The finally
			// block clears the flag even if the registry read fails.
			this.restoringStickySettings = true;
			this.dclAdvancedSettings.Expanded =
				RegistryAccess.ToneMappingAdvancedSettingsDisclosed;
		} finally {
			this.restoringStickySettings = false;
		}
	}

	/// <summary>
	/// Persists whether the advanced section is expanded, except while that same value is being
	/// restored.
	/// </summary>
	protected void SaveStickySettings() {
		if (!this.restoringStickySettings) {
			RegistryAccess.ToneMappingAdvancedSettingsDisclosed =
				this.dclAdvancedSettings.Expanded;
		}
	}
	
	/// <summary>
	/// Sets the slider values to match the values in the current settings
	/// </summary>
	public override void SetSliderValues() {
		// The handlers are detached during the writes and reattached in the finally block, even if
		// one of the writes throws.
		try {
			UnRegisterSettingsChangedHook();
			
			sldStrengthDE.CurrentValue = CurrentSettings.Strength;
			sldLuminosityDE.CurrentValue = CurrentSettings.Luminosity;
			sldWhitePointDE.CurrentValue = GetSliderValueForClip(CurrentSettings.WhitePoint);
			sldBlackPointDE.CurrentValue = GetSliderValueForClip(CurrentSettings.BlackPoint);
			sldSatHighDE.CurrentValue = CurrentSettings.SaturationHighlights;
			sldSatShadDE.CurrentValue = CurrentSettings.SaturationShadows;
			sldMicroContrastDE.CurrentValue = CurrentSettings.MicroContrast;
			sldMicroSmoothingDE.CurrentValue = CurrentSettings.MicroSmoothing;		 
			sldHighSmoothDE.CurrentValue = CurrentSettings.HighlightsSmoothing;
			sldShadSmoothDE.CurrentValue = CurrentSettings.ShadowsSmoothing;
			sldShadClipDE.CurrentValue = CurrentSettings.ShadowsClipping;
			// IsPreset is set before LightSmoothing. The stored float is truncated by the int
			// cast, so 2.7 becomes 2.
			ctrlLightSmoothing.IsPreset = this.settings.IsSmoothingLight;
			LightSmoothing = (int) CurrentSettings.LightSmoothing;
			sldSmoothing.CurrentValue = CurrentSettings.Smoothing;
			
			chkIsPano360.Checked = CurrentSettings.IsPano360;
		} finally {
			RegisterSettingsChangedHook();
		}
	}


	/// <summary> 
	/// Sets the values in Settings according to the slider values
	/// </summary>
	protected override void SetSettingsValue() {
		settings.Strength = sldStrengthDE.CurrentValue;
		lastSmoothingValue = LightSmoothing;
		settings.Luminosity = sldLuminosityDE.CurrentValue;
		settings.WhitePoint = GetFloatClippedValue(sldWhitePointDE.CurrentValue);
		settings.BlackPoint = GetFloatClippedValue(sldBlackPointDE.CurrentValue);
		settings.SaturationHighlights = sldSatHighDE.CurrentValue;
		settings.SaturationShadows = sldSatShadDE.CurrentValue;
		settings.MicroContrast = sldMicroContrastDE.CurrentValue;
		settings.MicroSmoothing = sldMicroSmoothingDE.CurrentValue;
		settings.HighlightsSmoothing = sldHighSmoothDE.CurrentValue;
		settings.ShadowsSmoothing = sldShadSmoothDE.CurrentValue;
		settings.ShadowsClipping = sldShadClipDE.CurrentValue;
		// A disabled checkbox always stores false, whatever its checked state.
		settings.IsPano360 = chkIsPano360.Checked && chkIsPano360.Enabled;
		settings.IsSmoothingLight = ctrlLightSmoothing.IsPreset;
		settings.Smoothing = sldSmoothing.CurrentValue;
		settings.LightSmoothing = (float) LightSmoothing;
	}
	
	/// <summary>
	/// Disabling also unchecks the box. If it was checked, the CheckedChanged handler then pushes
	/// the change into the settings.
	/// </summary>
	public void SetIsPanoEnability(bool enable) {
		chkIsPano360.Enabled = enable;
		if (!enable) chkIsPano360.Checked = false;
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if( components != null)
				components.Dispose();

		}
		base.Dispose(disposing);
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailsEnhancerControl));
		this.ctrlLightSmoothing = new ZaltaNix.ToneMapping.LightSmoothingControl();
		this.dclAdvancedSettings = new ZaltaNix.ToneMapping.DisclosureControl();
		this.sldShadSmoothDE = new ZaltaNix.KSlider();
		this.sldShadClipDE = new ZaltaNix.KSlider();
		this.sldSatHighDE = new ZaltaNix.KSlider();
		this.sldSatShadDE = new ZaltaNix.KSlider();
		this.sldMicroSmoothingDE = new ZaltaNix.KSlider();
		this.sldBlackPointDE = new ZaltaNix.KSlider();
		this.chkIsPano360 = new ZaltaNix.KCheckBox();
		this.sldLuminosityDE = new ZaltaNix.KSlider();
		this.sldWhitePointDE = new ZaltaNix.KSlider();
		this.sldStrengthDE = new ZaltaNix.KSlider();
		this.sldHighSmoothDE = new ZaltaNix.KSlider();
		this.panelHistogramDE = new ZaltaNix.RoundedPanel();
		this.histogramControlDE = new ZaltaNix.HistogramControl();
		this.sldMicroContrastDE = new ZaltaNix.KSlider();
		this.dclAdvancedSettings.SuspendLayout();
		this.panelHistogramDE.SuspendLayout();
		this.SuspendLayout();
		// 
		// ctrlLightSmoothing
		// 
		this.ctrlLightSmoothing.IsPreset = true;
		this.ctrlLightSmoothing.LightSmoothing = 4;
		resources.ApplyResources(this.ctrlLightSmoothing, "ctrlLightSmoothing");
		this.ctrlLightSmoothing.Name = "ctrlLightSmoothing";
		this.ctrlLightSmoothing.TabStop = false;
		// 
		// dclAdvancedSettings
		// 
		this.dclAdvancedSettings.BackColor = System.Drawing.Color.Transparent;
		this.dclAdvancedSettings.ButtonForeColor = System.Drawing.Color.FromArgb(((System.Byte)(33)), ((System.Byte)(33)), ((System.Byte)(33)));
		resources.ApplyResources(this.dclAdvancedSettings, "dclAdvancedSettings");
		this.dclAdvancedSettings.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.sldShadSmoothDE,
																						   this.sldShadClipDE,
																						   this.sldSatHighDE,
																						   this.sldSatShadDE});
		this.dclAdvancedSettings.ControlType = Quarevel.Misc.ECustomControlType.Disclosure_Expander;
		this.dclAdvancedSettings.Expanded = false;
		this.dclAdvancedSettings.IconAlwaysVisible = false;
		this.dclAdvancedSettings.IconLeftMargin = 0;
		this.dclAdvancedSettings.ImageIcon = null;
		this.dclAdvancedSettings.IsExpandable = true;
		this.dclAdvancedSettings.Name = "dclAdvancedSettings";
		this.dclAdvancedSettings.ShowIcon = false;
		this.dclAdvancedSettings.SizeOriginal = new System.Drawing.Size(284, 190);
		this.dclAdvancedSettings.Tag = "Hide Additional Options";
		this.dclAdvancedSettings.UseBackgroundImage = true;
		// 
		// sldShadSmoothDE
		// 
		this.sldShadSmoothDE.BackColor = System.Drawing.Color.Transparent;
		this.sldShadSmoothDE.BigValue = 10F;
		this.sldShadSmoothDE.CurrentValue = 0F;
		this.sldShadSmoothDE.DefaultValue = 0F;
		this.sldShadSmoothDE.DisableForSmoothing = true;
		this.sldShadSmoothDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldShadSmoothDE, "sldShadSmoothDE");
		this.sldShadSmoothDE.MaxValue = 100F;
		this.sldShadSmoothDE.MinValue = 0F;
		this.sldShadSmoothDE.Name = "sldShadSmoothDE";
		this.sldShadSmoothDE.RealTime = false;
		this.sldShadSmoothDE.ShowScale = false;
		this.sldShadSmoothDE.ShowText = true;
		this.sldShadSmoothDE.ShowValueAsFloat = false;
		this.sldShadSmoothDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldShadSmoothDE.SmallValue = 1F;
		this.sldShadSmoothDE.SpacingBetweenTextAndSlider = 4;
		this.sldShadSmoothDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldShadSmoothDE.TextHeight = 12;
		// 
		// sldShadClipDE
		// 
		this.sldShadClipDE.BackColor = System.Drawing.Color.Transparent;
		this.sldShadClipDE.BigValue = 10F;
		this.sldShadClipDE.CurrentValue = 0F;
		this.sldShadClipDE.DefaultValue = 0F;
		this.sldShadClipDE.DisableForSmoothing = true;
		this.sldShadClipDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldShadClipDE, "sldShadClipDE");
		this.sldShadClipDE.MaxValue = 100F;
		this.sldShadClipDE.MinValue = 0F;
		this.sldShadClipDE.Name = "sldShadClipDE";
		this.sldShadClipDE.RealTime = false;
		this.sldShadClipDE.ShowScale = false;
		this.sldShadClipDE.ShowText = true;
		this.sldShadClipDE.ShowValueAsFloat = false;
		this.sldShadClipDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldShadClipDE.SmallValue = 1F;
		this.sldShadClipDE.SpacingBetweenTextAndSlider = 4;
		this.sldShadClipDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldShadClipDE.TextHeight = 12;
		// 
		// sldSatHighDE
		// 
		this.sldSatHighDE.BackColor = System.Drawing.Color.Transparent;
		this.sldSatHighDE.BigValue = 4F;
		this.sldSatHighDE.CurrentValue = 0F;
		this.sldSatHighDE.DefaultValue = 0F;
		this.sldSatHighDE.DisableForSmoothing = true;
		this.sldSatHighDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldSatHighDE, "sldSatHighDE");
		this.sldSatHighDE.MaxValue = 10F;
		this.sldSatHighDE.MinValue = -10F;
		this.sldSatHighDE.Name = "sldSatHighDE";
		this.sldSatHighDE.RealTime = false;
		this.sldSatHighDE.ShowScale = false;
		this.sldSatHighDE.ShowText = true;
		this.sldSatHighDE.ShowValueAsFloat = false;
		this.sldSatHighDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldSatHighDE.SmallValue = 0.1F;
		this.sldSatHighDE.SpacingBetweenTextAndSlider = 4;
		this.sldSatHighDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldSatHighDE.TextHeight = 12;
		// 
		// sldSatShadDE
		// 
		this.sldSatShadDE.BackColor = System.Drawing.Color.Transparent;
		this.sldSatShadDE.BigValue = 10F;
		this.sldSatShadDE.CurrentValue = 0F;
		this.sldSatShadDE.DefaultValue = 0F;
		this.sldSatShadDE.DisableForSmoothing = true;
		this.sldSatShadDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldSatShadDE, "sldSatShadDE");
		this.sldSatShadDE.MaxValue = 10F;
		this.sldSatShadDE.MinValue = -10F;
		this.sldSatShadDE.Name = "sldSatShadDE";
		this.sldSatShadDE.RealTime = false;
		this.sldSatShadDE.ShowScale = false;
		this.sldSatShadDE.ShowText = true;
		this.sldSatShadDE.ShowValueAsFloat = false;
		this.sldSatShadDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldSatShadDE.SmallValue = 0.1F;
		this.sldSatShadDE.SpacingBetweenTextAndSlider = 4;
		this.sldSatShadDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldSatShadDE.TextHeight = 12;
		// 
		// sldMicroSmoothingDE
		// 
		this.sldMicroSmoothingDE.BackColor = System.Drawing.Color.Transparent;
		this.sldMicroSmoothingDE.BigValue = 5F;
		this.sldMicroSmoothingDE.CurrentValue = 0.4F;
		this.sldMicroSmoothingDE.DefaultValue = 0F;
		this.sldMicroSmoothingDE.DisableForSmoothing = true;
		this.sldMicroSmoothingDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldMicroSmoothingDE, "sldMicroSmoothingDE");
		this.sldMicroSmoothingDE.MaxValue = 30F;
		this.sldMicroSmoothingDE.MinValue = 0F;
		this.sldMicroSmoothingDE.Name = "sldMicroSmoothingDE";
		this.sldMicroSmoothingDE.RealTime = false;
		this.sldMicroSmoothingDE.ShowScale = false;
		this.sldMicroSmoothingDE.ShowText = true;
		this.sldMicroSmoothingDE.ShowValueAsFloat = false;
		this.sldMicroSmoothingDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldMicroSmoothingDE.SmallValue = 0.1F;
		this.sldMicroSmoothingDE.SpacingBetweenTextAndSlider = 4;
		this.sldMicroSmoothingDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldMicroSmoothingDE.TextHeight = 12;
		// 
		// sldBlackPointDE
		// 
		this.sldBlackPointDE.BackColor = System.Drawing.Color.Transparent;
		this.sldBlackPointDE.BigValue = 10F;
		this.sldBlackPointDE.CurrentValue = 0F;
		this.sldBlackPointDE.DefaultValue = 0F;
		this.sldBlackPointDE.DisableForSmoothing = true;
		this.sldBlackPointDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldBlackPointDE, "sldBlackPointDE");
		this.sldBlackPointDE.MaxValue = 100F;
		this.sldBlackPointDE.MinValue = 0F;
		this.sldBlackPointDE.Name = "sldBlackPointDE";
		this.sldBlackPointDE.RealTime = false;
		this.sldBlackPointDE.ShowScale = false;
		this.sldBlackPointDE.ShowText = true;
		this.sldBlackPointDE.ShowValueAsFloat = false;
		this.sldBlackPointDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldBlackPointDE.SmallValue = 1F;
		this.sldBlackPointDE.SpacingBetweenTextAndSlider = 4;
		this.sldBlackPointDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldBlackPointDE.TextHeight = 12;
		// 
		// chkIsPano360
		// 
		this.chkIsPano360.BackColor = System.Drawing.Color.Transparent;
		this.chkIsPano360.CustomControlSize = Quarevel.Misc.ECustomControlSize.Small;
		resources.ApplyResources(this.chkIsPano360, "chkIsPano360");
		this.chkIsPano360.Name = "chkIsPano360";
		this.chkIsPano360.TabStop = false;
		this.chkIsPano360.UseVisualStyleBackColor = false;
		this.chkIsPano360.CheckedChanged += new System.EventHandler(this.Check360CheckedChanged);
		// 
		// sldLuminosityDE
		// 
		this.sldLuminosityDE.BackColor = System.Drawing.Color.Transparent;
		this.sldLuminosityDE.BigValue = 4F;
		this.sldLuminosityDE.CurrentValue = 0F;
		this.sldLuminosityDE.DefaultValue = 0F;
		this.sldLuminosityDE.DisableForSmoothing = true;
		this.sldLuminosityDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldLuminosityDE, "sldLuminosityDE");
		this.sldLuminosityDE.MaxValue = 10F;
		this.sldLuminosityDE.MinValue = -10F;
		this.sldLuminosityDE.Name = "sldLuminosityDE";
		this.sldLuminosityDE.RealTime = false;
		this.sldLuminosityDE.ShowScale = false;
		this.sldLuminosityDE.ShowText = true;
		this.sldLuminosityDE.ShowValueAsFloat = false;
		this.sldLuminosityDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldLuminosityDE.SmallValue = 0.1F;
		this.sldLuminosityDE.SpacingBetweenTextAndSlider = 4;
		this.sldLuminosityDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldLuminosityDE.TextHeight = 12;
		// 
		// sldWhitePointDE
		// 
		this.sldWhitePointDE.BackColor = System.Drawing.Color.Transparent;
		this.sldWhitePointDE.BigValue = 10F;
		this.sldWhitePointDE.CurrentValue = 0.4F;
		this.sldWhitePointDE.DefaultValue = 0F;
		this.sldWhitePointDE.DisableForSmoothing = true;
		this.sldWhitePointDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldWhitePointDE, "sldWhitePointDE");
		this.sldWhitePointDE.MaxValue = 100F;
		this.sldWhitePointDE.MinValue = 0F;
		this.sldWhitePointDE.Name = "sldWhitePointDE";
		this.sldWhitePointDE.RealTime = false;
		this.sldWhitePointDE.ShowScale = false;
		this.sldWhitePointDE.ShowText = true;
		this.sldWhitePointDE.ShowValueAsFloat = false;
		this.sldWhitePointDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldWhitePointDE.SmallValue = 1F;
		this.sldWhitePointDE.SpacingBetweenTextAndSlider = 4;
		this.sldWhitePointDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldWhitePointDE.TextHeight = 12;
		// 
		// sldStrengthDE
		// 
		this.sldStrengthDE.BackColor = System.Drawing.Color.Transparent;
		this.sldStrengthDE.BigValue = 10F;
		this.sldStrengthDE.CurrentValue = 0.4F;
		this.sldStrengthDE.DefaultValue = 0F;
		this.sldStrengthDE.DisableForSmoothing = true;
		this.sldStrengthDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldStrengthDE, "sldStrengthDE");
		this.sldStrengthDE.MaxValue = 100F;
		this.sldStrengthDE.MinValue = 0F;
		this.sldStrengthDE.Name = "sldStrengthDE";
		this.sldStrengthDE.RealTime = false;
		this.sldStrengthDE.ShowScale = false;
		this.sldStrengthDE.ShowText = true;
		this.sldStrengthDE.ShowValueAsFloat = false;
		this.sldStrengthDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldStrengthDE.SmallValue = 1F;
		this.sldStrengthDE.SpacingBetweenTextAndSlider = 4;
		this.sldStrengthDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldStrengthDE.TextHeight = 12;
		// 
		// sldHighSmoothDE
		// 
		this.sldHighSmoothDE.BackColor = System.Drawing.Color.Transparent;
		this.sldHighSmoothDE.BigValue = 10F;
		this.sldHighSmoothDE.CurrentValue = 0F;
		this.sldHighSmoothDE.DefaultValue = 0F;
		this.sldHighSmoothDE.DisableForSmoothing = true;
		this.sldHighSmoothDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldHighSmoothDE, "sldHighSmoothDE");
		this.sldHighSmoothDE.MaxValue = 100F;
		this.sldHighSmoothDE.MinValue = 0F;
		this.sldHighSmoothDE.Name = "sldHighSmoothDE";
		this.sldHighSmoothDE.RealTime = false;
		this.sldHighSmoothDE.ShowScale = false;
		this.sldHighSmoothDE.ShowText = true;
		this.sldHighSmoothDE.ShowValueAsFloat = false;
		this.sldHighSmoothDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldHighSmoothDE.SmallValue = 1F;
		this.sldHighSmoothDE.SpacingBetweenTextAndSlider = 4;
		this.sldHighSmoothDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldHighSmoothDE.TextHeight = 12;
		// 
		// panelHistogramDE
		// 
		this.panelHistogramDE.BackColor = System.Drawing.Color.White;
		this.panelHistogramDE.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.histogramControlDE});
		this.panelHistogramDE.ControlType = Quarevel.Misc.ECustomControlType.RoundedPanel;
		resources.ApplyResources(this.panelHistogramDE, "panelHistogramDE");
		this.panelHistogramDE.Name = "panelHistogramDE";
		// 
		// histogramControlDE
		// 
		this.histogramControlDE.BackColor = System.Drawing.Color.Transparent;
		this.histogramControlDE.Border = 0;
		this.histogramControlDE.BorderColor = System.Drawing.Color.Yellow;
		this.histogramControlDE.ImageSize = new System.Drawing.Size(0, 0);
		this.histogramControlDE.ImageValues = null;
		resources.ApplyResources(this.histogramControlDE, "histogramControlDE");
		this.histogramControlDE.Name = "histogramControlDE";
		this.histogramControlDE.TabStop = false;
		this.histogramControlDE.Values = null;
		this.histogramControlDE.ValuesLimit = 256;
		// 
		// sldMicroContrastDE
		// 
		this.sldMicroContrastDE.BackColor = System.Drawing.Color.Transparent;
		this.sldMicroContrastDE.BigValue = 4F;
		this.sldMicroContrastDE.CurrentValue = 0F;
		this.sldMicroContrastDE.DefaultValue = 0F;
		this.sldMicroContrastDE.DisableForSmoothing = true;
		this.sldMicroContrastDE.DoubleClickResetsValue = true;
		resources.ApplyResources(this.sldMicroContrastDE, "sldMicroContrastDE");
		this.sldMicroContrastDE.MaxValue = 10F;
		this.sldMicroContrastDE.MinValue = -10F;
		this.sldMicroContrastDE.Name = "sldMicroContrastDE";
		this.sldMicroContrastDE.RealTime = false;
		this.sldMicroContrastDE.ShowScale = false;
		this.sldMicroContrastDE.ShowText = true;
		this.sldMicroContrastDE.ShowValueAsFloat = false;
		this.sldMicroContrastDE.SliderSize = ZaltaNix.KSlider.ESliderSize.Normal;
		this.sldMicroContrastDE.SmallValue = 0.1F;
		this.sldMicroContrastDE.SpacingBetweenTextAndSlider = 4;
		this.sldMicroContrastDE.TextBoxValueBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(236)), ((System.Byte)(236)));
		this.sldMicroContrastDE.TextHeight = 12;
		// 
		// $this
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(230)), ((System.Byte)(230)));
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
																	  this.ctrlLightSmoothing,
																	  this.dclAdvancedSettings,
																	  this.sldMicroSmoothingDE,
																	  this.sldBlackPointDE,
																	  this.chkIsPano360,
																	  this.sldLuminosityDE,
																	  this.sldWhitePointDE,
																	  this.sldStrengthDE,
																	  this.sldHighSmoothDE,
																	  this.panelHistogramDE,
																	  this.sldMicroContrastDE});
		this.Name = "DetailsEnhancerControl";
		this.dclAdvancedSettings.ResumeLayout(false);
		this.panelHistogramDE.ResumeLayout(false);
		this.ResumeLayout(false);

	}
	#endregion
	
	/// <summary>
	/// Copies every control value into the settings, not just the checkbox, and then notifies
	/// listeners.
	/// </summary>
	private void Check360CheckedChanged(object sender, System.EventArgs e) {
		SetSettingsValue();
		NotifySettingsChanged();	
	}

	private void expandedChanging(object sender, System.EventArgs e) {}

	public void SetDarkBackgroundScheme() {
		this.ctrlLightSmoothing.SetDarkBackgroundScheme();
	}
	
	/// <summary>
	/// Shifts every control that starts below the disclosure panel by the height change. For
	/// example, expanded 190 against collapsed 20 moves them down by 170 on expanding and up by 170
	/// on collapsing. It then fits this control's height to the lowest bottom edge.
	/// </summary>
	private void ExpandedChanged(object sender, System.EventArgs e) {
		DisclosureControl dclSender = (DisclosureControl)sender;

		Size sizeNew = dclSender.GetSize(dclSender.Expanded);
		Size sizeOld = dclSender.GetSize(!dclSender.Expanded);
		int yDiff = sizeNew.Height - sizeOld.Height;

		// Bottoms are compared after each control has been moved, so the final height reflects the
		// new layout. This relies on Controls holding at least one child, which
		// InitializeComponent ensures.
		Control ctrlLast = this.Controls[0];
		foreach (Control ctrl in this.Controls) {
			if (ctrl.Top > dclSender.Top) {
				ctrl.Top += yDiff;
			}

			if (ctrl.Bottom > ctrlLast.Bottom) {
				ctrlLast = ctrl;
			}
		}

		this.Size = new Size(this.Size.Width, ctrlLast.Bottom);

		if (this.Parent != null) {
			this.Parent.Refresh();
		}
		// Runs on every toggle, but is a no-op during ReadStickySettings.
		SaveStickySettings();

		// only allow tabbing if we're expanded.
		dclSender.TabStop = dclSender.Expanded;

		// Raised with null event arguments after the layout and the registry state are updated.
		if (this.ExpandedStateChanged != null)
			this.ExpandedStateChanged(this, null);
	}

	private void SetSmoothingEnability() {
	}

	/// <summary>
	/// Raised when the light-smoothing child changes. It rewrites all settings from the controls
	/// and notifies listeners.
	/// </summary>
	private void LightCheckedChanged (object sender, System.EventArgs e) {
		this.SetSmoothingEnability();
		SetSettingsValue();
		NotifySettingsChanged();
	}

	/// <summary>
	/// A plain multiple of the strength slider's bottom edge; a bottom of 40 with 3 sliders gives
	/// 120.
	/// </summary>
	public int GetHeightForNumberOfSlidersVisible(int numSliders) {
		return sldStrengthDE.Bottom * numSliders;
	}

	/// <summary>
	/// Top of the disclosure panel plus its expanded height, less the histogram panel height when
	/// ctrlLoaded is false. With a top of 300, a panel height of 100 and an expanded height of 190,
	/// this gives 490 once loaded and 390 before.
	/// </summary>
	public int ExpandedHeight {
		get {
			int yBottom = this.dclAdvancedSettings.Top;
			if (!this.ctrlLoaded)
				yBottom -= this.panelHistogramDE.Height;
			return yBottom + dclAdvancedSettings.GetSize(true).Height;
		}
	}
} // DetailsEnhancerControl
} // ZaltaNix.ToneMapping
