/*
 * Edits the brightness, temperature and saturation of one selectable color in the settings of
 * whichever panel the host supplies through SettingsGetter. CurrentSettings turns that panel into
 * its SharedProcessingSettings, and the dropdown picks which color the three sliders read from and
 * write to. Picking a color reloads the sliders. Each reload also marks with " *" every color
 * whose values differ from a fresh default set. Changed and changing events raised here are passed
 * on to the associated panel, so SettingsGetter should return a panel before edits begin.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using ZaltaNix.Blending;
using ZaltaNix;

namespace ZaltaNix.ToneMapping
{
    public class ColorSettingsControl : ProcessingSettingsControl
    {
        #region Events
        public event EventHandler ShowBrushToolButtonClicked;
        /// <summary>
        /// Raises ShowBrushToolButtonClicked with this control as sender, and only when something
        /// has subscribed.
        /// </summary>
        private void FireShowBrushToolButtonClicked()
        {
            if (ShowBrushToolButtonClicked != null )
                ShowBrushToolButtonClicked( this, new EventArgs() );
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Lets the host decide at call time which settings panel this control edits, rather than
        /// fixing it once.
        /// </summary>
        public delegate ProcessingSettingsControl ProcessingSettingsGetter();

        private ProcessingSettingsGetter setGetter;
        public ProcessingSettingsGetter SettingsGetter
        {
            get { return setGetter; }
            set
            {
                // A new getter may point at different settings, so the " *" markers are recomputed
                // right away.
                setGetter = value;
                UpdateComboColorItems();
            }
        }

        public ProcessingSettingsControl CurrentlyAssociatedSettingsControl
        {
            get
            {
                if (SettingsGetter != null)
                    return SettingsGetter();
                else
                    return null;
            }
        }

        /// <summary>
        /// Tries the six known panel types in turn and returns the CurrentSettings of the first
        /// match. Any other panel, or no getter, yields null, and every caller here treats null as
        /// nothing to edit and returns early.
        /// </summary>
        public SharedProcessingSettings CurrentSettings
        {
            get
            {
                ToneMappingControl currentControl = CurrentlyAssociatedSettingsControl as ToneMappingControl;
                if (currentControl != null)
                    return currentControl.CurrentSettings;

                AdjustSlidersControl controlAdjSliders = CurrentlyAssociatedSettingsControl as AdjustSlidersControl;
                if (controlAdjSliders != null)
                    return controlAdjSliders.CurrentSettings;

                RealisticSlidersControl controlRealSliders = CurrentlyAssociatedSettingsControl as RealisticSlidersControl;
                if (controlRealSliders != null)
                    return controlRealSliders.CurrentSettings;

                IntensiveSlidersControl controlIntSliders = CurrentlyAssociatedSettingsControl as IntensiveSlidersControl;
                if (controlIntSliders != null)
                    return controlIntSliders.CurrentSettings;

                TwoImagesControl controlTwoImages = CurrentlyAssociatedSettingsControl as TwoImagesControl;
                if (controlTwoImages != null)
                    return controlTwoImages.CurrentSettings;

                BlendingControl controlBlending = CurrentlyAssociatedSettingsControl as BlendingControl;
                if (controlBlending != null)
                    return controlBlending.CurrentSettings;

                return null;
            }
        }

        /// <summary>
        /// Shared by all instances and split on ':' only once. Entry i is the label for the i-th
        /// value of ESettingsColorNames.
        /// </summary>
        private static String[] txtColorNames;
        private static String[] TextColorNames
        {
            get
            {
                if (txtColorNames == null)
                    txtColorNames = LocalText.TextColorSettingsNames.Split(':');
                return txtColorNames;
            }
        }

        private ESettingsColorNames CurrentColor
        {
            get
            {
                // The dropdown index is used as a position in the array from Enum.GetValues. No
                // selection (-1) or an index past the array falls back to All.
                ESettingsColorNames[] colors = Enum.GetValues(typeof(ESettingsColorNames)) as ESettingsColorNames[];
                int currentIndex = cbxColorsList.SelectedIndex;
                if (currentIndex >= 0 && currentIndex < colors.Length)
                    return colors[currentIndex];
                else
                    return ESettingsColorNames.All;
            }
        }        
        #endregion

        #region Members
        /// <summary>
        /// Holds the designer's temperature caption so it can be restored when All is selected
        /// again, because picking a single color swaps the caption for the hue text.
        /// </summary>
        private String textGlobalTemperature;

        /// <summary>
        /// Only labFuncStd is given to the sliders below; it formats values through GetFloatValue.
        /// </summary>
        private KSlider.SliderLabelFunction labFuncStd;
        private KSlider.SliderLabelFunction labFuncGamma;
        private KSlider.SliderLabelFunction labFuncDefault;
        private KSlider.SliderInvertFunction unLabFuncGamma;
        #endregion

        #region Constructors
        public ColorSettingsControl()
        {
            InitializeComponent();

            textGlobalTemperature = sldTemperature.Text;

            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;

            // This runs before the slider handlers are attached below, so loading the first values
            // cannot reach SlidersValueChanged.
            if (!DesignMode)            
                SetSliderValues();

            sldBrightness.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
            sldTemperature.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
            sldSaturation.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
            // Two handlers end up on SettingsChanged: this one refreshes the markers, and the one
            // added further down forwards the change to the associated panel.
            this.SettingsChanged += HandleColorSettingsControlSettingsChanged;

            labFuncDefault = new KSlider.SliderLabelFunction(KSlider.DefaultLabelFunction);
            labFuncStd     = new KSlider.SliderLabelFunction(GetFloatValue);
            labFuncGamma   = new KSlider.SliderLabelFunction(ToneMappingControl.GetGammaValue);
            unLabFuncGamma = new KSlider.SliderInvertFunction(ToneMappingControl.GetSliderValueForGamma);

            sldSaturation.LabelFunction  = labFuncStd;
            sldTemperature.LabelFunction = labFuncStd;
            sldBrightness.LabelFunction  = labFuncStd;

            ESettingsColorNames[] colors = Enum.GetValues(typeof(ESettingsColorNames)) as ESettingsColorNames[];
            // Adds one label per enum value and stops at whichever list is shorter.
            for (int i = 0; i < colors.Length; i++)
            {
                if (i >= TextColorNames.Length)
                    break;
                cbxColorsList.Items.Add(TextColorNames[i]);
            }

            // The first item is selected before HandleColorIndexChanged is attached, so this
            // selection does not trigger a reload.
            cbxColorsList.SelectedIndex = 0;
            cbxColorsList.SelectedIndexChanged += new EventHandler(HandleColorIndexChanged);

            KSlider.RegisterFocusChanges(this);

            this.SettingsChanged += ColorSettingsChanged;
            this.SettingsChanging += ColorSettingsChanging;

            btnShowBrushDialog.Click += new EventHandler(ShowBrushButtonClicked);
        }

        /// <summary>
        /// Uses the enum's numeric value as the dropdown index. CurrentColor maps back by position,
        /// so the two agree only while the enum values are 0, 1, 2 and so on in order.
        /// </summary>
        public void SelectGivenColor(ESettingsColorNames givenColor)
        {
            cbxColorsList.SelectedIndex = (int)givenColor;
        }
        #endregion        

        #region Misc.
        /// <summary>
        /// Builds default settings of the same kind as the current ones: a ToneMappingSettings for
        /// HDRDetails2, otherwise a plain SharedProcessingSettings. It then compares each color's
        /// three values with exact equality. For example, if a color's brightness is 0.5 and its
        /// default is 0, its label L is rewritten as "L *".
        /// </summary>
        void UpdateComboColorItems()
        {
            SharedProcessingSettings settings = new SharedProcessingSettings();
            SharedProcessingSettings refSettings = CurrentSettings;   // from associated control
            if (refSettings == null)
                return;

            if (refSettings.MethodNumber == (int)EToneMappingMethod.HDRDetails2)
                settings = new ToneMappingSettings(EToneMappingMethod.HDRDetails2);
            settings.SetDefault();

            ESettingsColorNames[] colors = Enum.GetValues(typeof(ESettingsColorNames)) as ESettingsColorNames[];
            // The index handler is detached while item texts are replaced, so that rewriting them
            // cannot start a slider reload. Such a reload, through SetSliderValues, would call
            // this method again.
            cbxColorsList.SelectedIndexChanged -= new EventHandler(HandleColorIndexChanged);
            for (int i = 0; i < colors.Length; i++)
            {
                // Stops at the shortest of the enum, the label list and the dropdown items.
                if (i >= TextColorNames.Length || i >= cbxColorsList.Items.Count)
                    break;
                bool same = (refSettings.GetGivenColorBrightness(colors[i]) == settings.GetGivenColorBrightness(colors[i]))
                 && (refSettings.GetGivenColorTemperature(colors[i]) == settings.GetGivenColorTemperature(colors[i]))
                 && (refSettings.GetGivenColorSaturation(colors[i]) == settings.GetGivenColorSaturation(colors[i]));

                cbxColorsList.Items[i] = String.Format("{0}{1}", TextColorNames[i], same ? "" : " *");
            }
            cbxColorsList.SelectedIndexChanged += new EventHandler(HandleColorIndexChanged);
        }

        void HandleColorSettingsControlSettingsChanged(bool manual)
        {
            UpdateComboColorItems();
        }

        void HandleColorIndexChanged(object sender, EventArgs e)
        {
            // A single color relabels the temperature slider as hue. All restores the caption
            // saved in the constructor.
            sldTemperature.Text = (CurrentColor == ESettingsColorNames.All) ? textGlobalTemperature : LocalText.TextIndividualHue;

            SetToolTips();
            SetSliderValues();
        }

        private void ColorSettingsChanged( bool manual )
        {
            // Makes edits here count as settings changes of the associated panel.
            CurrentlyAssociatedSettingsControl.NotifySettingsChanged();
        }

        private void ColorSettingsChanging( bool manual )
        {
            CurrentlyAssociatedSettingsControl.NotifySettingsChanging();
        }
        #endregion
        
        #region Tooltips
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetToolTips();
        }

        public override void SetToolTips()
        {
            ToolTip tt = ToolTipInstance;

            tt.SetToolTip(sldSaturation, CurrentColor == ESettingsColorNames.All ? LocalText.TextTooltipColorSaturationAll : LocalText.TextTooltipColorSaturationIndividual);
            tt.SetToolTip(sldTemperature, CurrentColor == ESettingsColorNames.All ? LocalText.TextTooltipColorTemperature : LocalText.TextTooltipColorHue);
            tt.SetToolTip(sldBrightness, CurrentColor == ESettingsColorNames.All ? LocalText.TextTooltipColorBrightness : LocalText.TextTooltipColorBrightnessIndividual);
        }            
        #endregion

        #region SetSliderDefaults
        /// <summary>
        /// Slider defaults follow the selected color and the current method, so a double-click
        /// reset returns that color's own default rather than a fixed value.
        /// </summary>
        protected override void SetSliderDefaultValues()
        {
            base.SetSliderDefaultValues();

            SharedProcessingSettings settings = new SharedProcessingSettings();
            if (CurrentSettings != null && CurrentSettings.MethodNumber == (int)EToneMappingMethod.HDRDetails2)
                settings = new ToneMappingSettings(EToneMappingMethod.HDRDetails2);
            settings.SetDefault();

            sldBrightness.DefaultValue = (float)settings.GetGivenColorSettingAtIndex(CurrentColor, SharedProcessingSettings.ESettingColorIndex.Brightness);
            sldTemperature.DefaultValue = (float)settings.GetGivenColorSettingAtIndex(CurrentColor, SharedProcessingSettings.ESettingColorIndex.Temperature);
            sldSaturation.DefaultValue = (float)settings.GetGivenColorSettingAtIndex(CurrentColor, SharedProcessingSettings.ESettingColorIndex.Saturation);
        }
        #endregion
        #region SetSliderValues
        /// <summary>
        /// Does nothing without settings. Otherwise it loads the selected color's three values into
        /// the sliders and then refreshes the " *" markers.
        /// </summary>
        public override void SetSliderValues()
        {
            SharedProcessingSettings settings = CurrentSettings;
            if (settings == null)
                return;

            sldBrightness.CurrentValue = (float)settings.GetGivenColorBrightness(CurrentColor);
            sldTemperature.CurrentValue = (float)settings.GetGivenColorTemperature(CurrentColor);
            sldSaturation.CurrentValue = (float)settings.GetGivenColorSaturation(CurrentColor);
            
            UpdateComboColorItems();
        }
        #endregion
        #region SetSettingsValue
        /// <summary>
        /// Writes the slider values into the selected color only; the other colors are untouched.
        /// </summary>
        protected override void SetSettingsValue()
        {
            SharedProcessingSettings settings = CurrentSettings;
            if (settings == null)
                return;

            settings.SetGivenColorBrightness(CurrentColor, sldBrightness.CurrentValue);
            settings.SetGivenColorTemperature(CurrentColor, sldTemperature.CurrentValue);
            settings.SetGivenColorSaturation(CurrentColor, sldSaturation.CurrentValue);
        }
        #endregion

        private void ShowBrushButtonClicked(object sender, EventArgs e)
        {
            FireShowBrushToolButtonClicked();
        }

        /// <summary>
        /// Applies the color settings of a fresh default set of the matching kind, reloads the
        /// sliders, and raises SettingsChanged. ColorSettingsChanged then passes that event on to
        /// the associated panel.
        /// </summary>
        private void HandleResetButtonClicked(object sender, EventArgs e)
        {
            SharedProcessingSettings settings = CurrentSettings;
            if (settings == null)
                return;

            SharedProcessingSettings defaults = new SharedProcessingSettings();

            if ( settings.MethodNumber == (int)EToneMappingMethod.HDRDetails2 )
                defaults = new ToneMappingSettings(EToneMappingMethod.HDRDetails2);
            defaults.SetDefault();

            CurrentSettings.ApplyColorSettings(defaults);

            this.SetSliderValues();
            this.NotifySettingsChanged();
        }

        /// <summary>
        /// A positive difference moves the reset button left by that many pixels; a negative one
        /// moves it right.
        /// </summary>
        public void ResizeButtons(int widthDifference)
        {
            btnReset.Left -= widthDifference;
        }

        /// <summary>
        /// Enabled greys the brush button out, while IsBrushToolAvailable below shows or hides it.
        /// </summary>
        public bool IsBrushButtonEnabled
        {
            get { return btnShowBrushDialog.Enabled; }
            set { btnShowBrushDialog.Enabled = value; }
        }

        public bool IsBrushToolAvailable
        {
            get { return btnShowBrushDialog.Visible; }
            set { btnShowBrushDialog.Visible = value; }
        }

        #region Designer
        private System.ComponentModel.IContainer components = null;

        private KSlider sldSaturation;
        private KSlider sldBrightness;
        private KSlider sldTemperature;
        private KComboBox cbxColorsList;
        private KButton btnShowBrushDialog;
        private KButton btnReset;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All three sliders span -10 to 10, with steps of 0.1 and 5, and are not real-time.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorSettingsControl));
            this.sldSaturation = new KSlider();
            this.sldBrightness = new KSlider();
            this.sldTemperature = new KSlider();
            this.cbxColorsList = new KComboBox();
            this.btnShowBrushDialog = new KButton();
            this.btnReset = new KButton();
            this.SuspendLayout();
            // 
            // sldSaturation
            // 
            this.sldSaturation.BackColor = System.Drawing.Color.Transparent;
            this.sldSaturation.BigValue = 5F;
            this.sldSaturation.CurrentValue = 0F;
            this.sldSaturation.DefaultValue = 0F;
            this.sldSaturation.DisableForSmoothing = true;
            this.sldSaturation.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldSaturation, "sldSaturation");
            this.sldSaturation.MaxValue = 10F;
            this.sldSaturation.MinValue = -10F;
            this.sldSaturation.Name = "sldSaturation";
            this.sldSaturation.RealTime = false;
            this.sldSaturation.ShowScale = false;
            this.sldSaturation.ShowText = true;
            this.sldSaturation.ShowValueAsFloat = false;
            this.sldSaturation.SliderSize = KSlider.ESliderSize.Normal;
            this.sldSaturation.SmallValue = 0.1F;
            this.sldSaturation.SpacingBetweenTextAndSlider = 4;
            this.sldSaturation.TextBoxValueBackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.sldSaturation.TextHeight = 12;
            // 
            // sldBrightness
            // 
            this.sldBrightness.BackColor = System.Drawing.Color.Transparent;
            this.sldBrightness.BigValue = 5F;
            this.sldBrightness.CurrentValue = 0.4F;
            this.sldBrightness.DefaultValue = 0F;
            this.sldBrightness.DisableForSmoothing = true;
            this.sldBrightness.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldBrightness, "sldBrightness");
            this.sldBrightness.MaxValue = 10F;
            this.sldBrightness.MinValue = -10F;
            this.sldBrightness.Name = "sldBrightness";
            this.sldBrightness.RealTime = false;
            this.sldBrightness.ShowScale = false;
            this.sldBrightness.ShowText = true;
            this.sldBrightness.ShowValueAsFloat = false;
            this.sldBrightness.SliderSize = KSlider.ESliderSize.Normal;
            this.sldBrightness.SmallValue = 0.1F;
            this.sldBrightness.SpacingBetweenTextAndSlider = 4;
            this.sldBrightness.TextBoxValueBackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.sldBrightness.TextHeight = 12;
            // 
            // sldTemperature
            // 
            this.sldTemperature.BackColor = System.Drawing.Color.Transparent;
            this.sldTemperature.BigValue = 5F;
            this.sldTemperature.CurrentValue = 0F;
            this.sldTemperature.DefaultValue = 0F;
            this.sldTemperature.DisableForSmoothing = true;
            this.sldTemperature.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldTemperature, "sldTemperature");
            this.sldTemperature.MaxValue = 10F;
            this.sldTemperature.MinValue = -10F;
            this.sldTemperature.Name = "sldTemperature";
            this.sldTemperature.RealTime = false;
            this.sldTemperature.ShowScale = false;
            this.sldTemperature.ShowText = true;
            this.sldTemperature.ShowValueAsFloat = false;
            this.sldTemperature.SliderSize = KSlider.ESliderSize.Normal;
            this.sldTemperature.SmallValue = 0.1F;
            this.sldTemperature.SpacingBetweenTextAndSlider = 4;
            this.sldTemperature.TextBoxValueBackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.sldTemperature.TextHeight = 12;
            // 
            // cbxColorsList
            // 
            this.cbxColorsList.BackColor = System.Drawing.Color.Transparent;
            this.cbxColorsList.CustomControlSize = Quarevel.Misc.ECustomControlSize.Small;
            this.cbxColorsList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbxColorsList.DropDownHeight = 350;
            this.cbxColorsList.DropDownItemHeight = 15;
            this.cbxColorsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxColorsList, "cbxColorsList");
            this.cbxColorsList.FormattingEnabled = true;
            this.cbxColorsList.ItemsCanBeChecked = true;
            this.cbxColorsList.Name = "cbxColorsList";
            this.cbxColorsList.TabStop = false;
            // 
            // btnShowBrushDialog
            // 
            this.btnShowBrushDialog.ControlType = Quarevel.Misc.ECustomControlType.BrushButton;
            resources.ApplyResources(this.btnShowBrushDialog, "btnShowBrushDialog");
            this.btnShowBrushDialog.Icon = null;
            this.btnShowBrushDialog.IsExpanded = false;
            this.btnShowBrushDialog.IsFlatButton = false;
            this.btnShowBrushDialog.IsPushButton = false;
            this.btnShowBrushDialog.IsSelectePushButton = true;
            this.btnShowBrushDialog.IsToggleButton = false;
            this.btnShowBrushDialog.IsToggled = false;
            this.btnShowBrushDialog.Name = "btnShowBrushDialog";
            this.btnShowBrushDialog.PushButtonFace = null;
            this.btnShowBrushDialog.TabStop = false;
            this.btnShowBrushDialog.UseVisualStyleBackColor = true;
            // 
            // btnReset
            // 
            this.btnReset.ControlType = Quarevel.Misc.ECustomControlType.ResetButton;
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Icon = null;
            this.btnReset.IsExpanded = false;
            this.btnReset.IsFlatButton = false;
            this.btnReset.IsPushButton = false;
            this.btnReset.IsSelectePushButton = true;
            this.btnReset.IsToggleButton = false;
            this.btnReset.IsToggled = false;
            this.btnReset.Name = "btnReset";
            this.btnReset.PushButtonFace = null;
            this.btnReset.TabStop = false;
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.HandleResetButtonClicked);
            // 
            // ColorSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnShowBrushDialog);
            this.Controls.Add(this.cbxColorsList);
            this.Controls.Add(this.sldSaturation);
            this.Controls.Add(this.sldBrightness);
            this.Controls.Add(this.sldTemperature);
            this.Name = "ColorSettingsControl";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
