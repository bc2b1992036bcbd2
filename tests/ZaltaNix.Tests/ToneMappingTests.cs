/*
 * Exercises the tone mapping controls. A small subclass opens the protected slider-to-clip
 * conversions for a chosen method, and the static gamma conversions are checked beside it. The
 * other tests show a tone compressor, details enhancer, light smoothing or colour settings control
 * on a form from TestForms and look up child controls by name. They drive those controls through
 * SetValue, PerformClick or Checked, then read CurrentSettings, counted events and layout.
 * Assigning or resetting CurrentSettings pushes values back into the sliders, and the disclosure
 * test saves and restores the registry flag it changes.
 */
using System.Linq;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Utils;
using Xunit;
using ZaltaNix.ToneMapping;

namespace ZaltaNix.Tests
{
    public class ToneMappingTests
    {

        /// <summary>
        /// Opens the protected clip conversions of ToneMappingControl for a chosen method.
        /// </summary>
        private class ClipScale : ToneMappingControl
        {
            /// <summary>
            /// Returned by Method, which the base conversions read to pick their scale: HDRDetails2
            /// maps sliders on a curve, HDRDetails1 maps slider 50 to 5 and back.
            /// </summary>
            private readonly EToneMappingMethod method;
            public ClipScale(EToneMappingMethod method) { this.method = method; }
            public override EToneMappingMethod Method { get { return method; } }
            public float Curve(float slider) { return GetFloatClippedValue(slider); }
            public float Slider(float clip) { return GetSliderValueForClip(clip); }
            public string Label(float slider) { return GetClippedValue(slider); }
        }

        [Fact]
        public void ClipAndGammaConversionsGiveTheValuesTheirCommentsState()
        {
            ClipScale curved = new ClipScale(EToneMappingMethod.HDRDetails2);
            // On the HDRDetails2 curve the middle of the slider gives 3.345 and the full slider
            // the top value 10, well below the 5 a straight line would give at 50; Slider undoes
            // Curve.
            Assert.Equal(3.345f, curved.Curve(50f), 3);
            Assert.Equal(10f, curved.Curve(100f), 4);
            Assert.Equal(50f, curved.Slider(curved.Curve(50f)), 3);
            // The HDRDetails2 label is the clip followed by a percent sign, while DetailsEnhancer
            // at slider 25 shows a bare 2.5 without one.
            Assert.Equal("3.345%", curved.Label(50f));
            Assert.Equal("2.5", new ClipScale(EToneMappingMethod.DetailsEnhancer).Label(25f));
            ClipScale linear = new ClipScale(EToneMappingMethod.HDRDetails1);
            Assert.Equal(5f, linear.Curve(50f), 4);
            Assert.Equal(50f, linear.Slider(5f), 4);

            // Gamma labels carry two decimals: slider 0 gives 2.00, 50 gives 1.00 and 100 gives
            // 0.50, so each 50 steps halve it. GetSliderValueForGamma maps 1 and 2 back to 50 and
            // 0.
            Assert.Equal("1.00", ToneMappingControl.GetGammaValue(50f));
            Assert.Equal("2.00", ToneMappingControl.GetGammaValue(0f));
            Assert.Equal("0.50", ToneMappingControl.GetGammaValue(100f));
            Assert.Equal(50f, ToneMappingControl.GetSliderValueForGamma(1f), 3);
            Assert.Equal(0f, ToneMappingControl.GetSliderValueForGamma(2f), 3);
        }

        [Fact]
        public void ToneCompressorSlidersShowAndWriteTheSettings()
        {
            ToneCompressorControl tc = new ToneCompressorControl();
            using (Form form = TestForms.Show(tc))
            {
                KSlider contrast = TestForms.Find<KSlider>(tc, "sldContrastTC");
                KSlider white = TestForms.Find<KSlider>(tc, "sldWhitePointTC");
                KSlider black = TestForms.Find<KSlider>(tc, "sldBlackPointTC");
                // The default white point 0.0025 shows as 50, as the comments state.
                Assert.Equal(50f, white.CurrentValue);
                // The black point slider uses the same scale as the white point: 20 stands for the
                // 0.001 read back below, just as white 40 becomes 0.002 and 0.0015 shows as 30.
                Assert.Equal(20f, black.CurrentValue);
                // The white label divides the slider by ten and prints one decimal, so 50 shows
                // 5.0, and UnLabelFunction turns a typed 2.5 back into slider 25.
                Assert.Equal("5.0", white.LabelFunction(white.CurrentValue));
                Assert.Equal(25f, white.UnLabelFunction(2.5f));

                int changed = 0;
                tc.SettingsChanged += delegate (bool manual) { changed++; };
                contrast.SetValue(3f);
                white.SetValue(40f);
                Application.DoEvents();
                Assert.Equal(2, changed);
                Assert.Equal(3f, tc.CurrentSettings.Contrast);
                Assert.Equal(0.002f, tc.CurrentSettings.WhitePoint, 6);
                Assert.Equal(0.001f, tc.CurrentSettings.BlackPoint, 6);

                // Assigning a fresh settings object moves the sliders to its values: white point
                // 0.0015 lands at 30, and compression -2 lands on the tonal range slider.
                ToneMappingSettings other = new ToneMappingSettings(EToneMappingMethod.ToneCompressor, XmpSettings.ESettingsType.Default);
                other.WhitePoint = 0.0015f;
                other.Compression = -2f;
                tc.CurrentSettings = other;
                Assert.Equal(30f, white.CurrentValue);
                Assert.Equal(-2f, TestForms.Find<KSlider>(tc, "sldTonalRangeTC").CurrentValue);

                // Reset writes the defaults into the object assigned above, not into a copy. So
                // other itself returns to white point 0.0025 and compression 0, and the sliders
                // follow.
                tc.Reset();
                Assert.Equal(0.0025f, other.WhitePoint);
                Assert.Equal(0f, other.Compression);
                Assert.Equal(50f, white.CurrentValue);
                Assert.Equal(0f, contrast.CurrentValue);
            }
        }

        [Fact]
        public void ToneCompressorHidingTheHistogramMovesTheSlidersUp()
        {
            ToneCompressorControl tc = new ToneCompressorControl();
            using (Form form = TestForms.Show(tc))
            {
                // Hiding the histogram lifts the main panel by exactly the histogram panel's
                // height and shrinks the whole control by the same amount.
                Panel main = TestForms.Find<Panel>(tc, "panelMainTC");
                Control histogram = TestForms.Find<Control>(tc, "panelHistogramTC");
                int top = main.Top, height = tc.Height;
                tc.ShowHistogram = false;
                Application.DoEvents();
                Assert.False(tc.ShowHistogram);
                Assert.Equal(top - histogram.Height, main.Top);
                Assert.Equal(height - histogram.Height, tc.Height);
            }
        }

        [Fact]
        public void StickySettingsKeepTheLastValuesOfTheirMethod()
        {
            // The true argument makes a control sticky: a second sticky tone compressor starts
            // from the contrast 4 the first one wrote, in its settings and on its slider, while a
            // non-sticky one still gets contrast 0.
            ToneCompressorControl first = new ToneCompressorControl(true);
            using (Form form = TestForms.Show(first))
            {
                TestForms.Find<KSlider>(first, "sldContrastTC").SetValue(4f);
                ToneCompressorControl second = new ToneCompressorControl(true);
                Assert.Equal(4f, second.CurrentSettings.Contrast);
                Assert.Equal(4f, TestForms.Find<KSlider>(second, "sldContrastTC").CurrentValue);
                Assert.Equal(0f, new ToneCompressorControl(false).CurrentSettings.Contrast);
                // Sticky values are kept per method, so a sticky details enhancer is untouched by
                // the tone compressor's contrast and starts with the default strength.
                DetailsEnhancerControl de = new DetailsEnhancerControl(true, EHdrDocumentType.Ldr);
                Assert.Equal(new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, XmpSettings.ESettingsType.Default).Strength, de.CurrentSettings.Strength);
            }
        }

        [Fact]
        public void ClonedSettingsChangeApartFromTheirOriginal()
        {
            ToneMappingSettings original = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, XmpSettings.ESettingsType.Default);
            original.Strength = 5f;
            // Clone must copy the per-colour values too: after the copy's strength and blue
            // saturation change, the original keeps strength 5 and blue saturation 0.
            ToneMappingSettings copy = (ToneMappingSettings)original.Clone();
            copy.Strength = 1f;
            copy.SetGivenColorSaturation(ESettingsColorNames.Blue, 3f);
            Assert.Equal(5f, original.Strength);
            Assert.Equal(0.0, original.GetGivenColorSaturation(ESettingsColorNames.Blue));
        }

        [Fact]
        public void DetailsEnhancerSlidersPanoAndLightingWriteTheSettings()
        {
            DetailsEnhancerControl de = new DetailsEnhancerControl();
            using (Form form = TestForms.Show(de))
            {
                ToneMappingSettings defaults = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, XmpSettings.ESettingsType.Default);
                KSlider strength = TestForms.Find<KSlider>(de, "sldStrengthDE");
                KSlider white = TestForms.Find<KSlider>(de, "sldWhitePointDE");
                Assert.Equal(defaults.Strength, strength.CurrentValue);
                // 0.3 raised to the details enhancer's power is 0.025, so slider 30 is clip 0.25.
                Assert.Equal(30f, white.CurrentValue, 3);

                int changed = 0;
                de.SettingsChanged += delegate (bool manual) { changed++; };
                // Strength is written straight through, so 55 on the slider gives 55 in the
                // settings.
                strength.SetValue(55f);
                white.SetValue(60f);
                Assert.Equal(55f, de.CurrentSettings.Strength);
                // The white point follows the details enhancer curve: 10 times the slider fraction
                // raised to ln(0.025)/ln(0.3), a power of about 3.06. Slider 60 therefore gives
                // about 10 × 0.209 ≈ 2.09.
                Assert.Equal(10f * (float)System.Math.Pow(0.6, System.Math.Log(0.025) / System.Math.Log(0.3)), de.CurrentSettings.WhitePoint, 4);

                // The pano check box writes IsPano360, and disabling pano through
                // SetIsPanoEnability clears the flag as well.
                TestForms.Find<CheckBox>(de, "chkIsPano360").Checked = true;
                Assert.True(de.CurrentSettings.IsPano360);
                de.SetIsPanoEnability(false);
                Assert.False(de.CurrentSettings.IsPano360);

                // The High preset button sits inside LightingAdjustmentsControl and sets
                // LightSmoothing to 1, the same level LightSmoothingControl gives btnHigh.
                KButton high = TestForms.Find<KButton>(de.LightingAdjustmentsControl, "btnHigh");
                high.PerformClick();
                Application.DoEvents();
                Assert.Equal(1f, de.CurrentSettings.LightSmoothing);
                // The changes made above, from the sliders, the pano box and call and the preset
                // button, add up to five SettingsChanged notifications.
                Assert.Equal(5, changed);

                // With presets off, the smoothing slider writes Smoothing directly and
                // IsSmoothingLight turns false.
                de.LightingAdjustmentsControl.IsPreset = false;
                de.LightingAdjustmentsControl.SmoothingSlider.SetValue(-3f);
                Assert.False(de.CurrentSettings.IsSmoothingLight);
                Assert.Equal(-3f, de.CurrentSettings.Smoothing);

                // Assigning CurrentSettings, even to the instance it already holds, reloads every
                // slider from it; that is how the in-place Luminosity edit reaches its slider.
                de.CurrentSettings.Luminosity = 2f;
                de.CurrentSettings = de.CurrentSettings;
                Assert.Equal(2f, TestForms.Find<KSlider>(de, "sldLuminosityDE").CurrentValue);
                // Reset restores the default strength and light smoothing mode and clears pano.
                de.Reset();
                Assert.Equal(defaults.Strength, strength.CurrentValue);
                Assert.Equal(defaults.IsSmoothingLight, de.CurrentSettings.IsSmoothingLight);
                Assert.False(de.CurrentSettings.IsPano360);
            }
        }

        [Fact]
        public void DetailsEnhancerAdvancedSettingsOpenCloseAndAreRemembered()
        {
            // The disclosed flag is kept in the registry and read by every new
            // DetailsEnhancerControl. It is therefore saved here and written back in finally,
            // whatever the test does.
            bool saved = RegistryAccess.ToneMappingAdvancedSettingsDisclosed;
            try
            {
                RegistryAccess.ToneMappingAdvancedSettingsDisclosed = false;
                DetailsEnhancerControl de = new DetailsEnhancerControl();
                using (Form form = TestForms.Show(de))
                {
                    DisclosureControl dcl = TestForms.Find<DisclosureControl>(de, "dclAdvancedSettings");
                    // The disclosure control's only KButton is its toggle.
                    KButton button = dcl.Controls.OfType<KButton>().Single();
                    int events = 0;
                    de.ExpandedStateChanged += delegate { events++; };
                    Assert.False(dcl.Expanded);
                    int collapsedHeight = de.Height;

                    button.PerformClick();
                    Application.DoEvents();
                    Assert.True(dcl.Expanded);
                    Assert.Equal(dcl.GetSize(true), dcl.Size);
                    // Expanding grows the details enhancer by the difference between the
                    // disclosure's expanded and collapsed heights. The click also writes the
                    // registry flag and raises ExpandedStateChanged once.
                    Assert.Equal(collapsedHeight + dcl.GetSize(true).Height - dcl.GetSize(false).Height, de.Height);
                    Assert.True(RegistryAccess.ToneMappingAdvancedSettingsDisclosed);
                    Assert.Equal(1, events);

                    // A control built now reads the flag just written and opens expanded.
                    DetailsEnhancerControl reopened = new DetailsEnhancerControl();
                    Assert.True(TestForms.Find<DisclosureControl>(reopened, "dclAdvancedSettings").Expanded);

                    // Collapsing returns to the first height exactly, clears the flag and raises a
                    // second event.
                    button.PerformClick();
                    Application.DoEvents();
                    Assert.False(dcl.Expanded);
                    Assert.Equal(collapsedHeight, de.Height);
                    Assert.False(RegistryAccess.ToneMappingAdvancedSettingsDisclosed);
                    Assert.Equal(2, events);
                }
            }
            finally
            {
                RegistryAccess.ToneMappingAdvancedSettingsDisclosed = saved;
            }
        }

        [Fact]
        public void LightSmoothingPresetButtonsPickTheLevelAndThePresetsOffSliderReplacesThem()
        {
            LightSmoothingControl light = new LightSmoothingControl();
            using (Form form = TestForms.Show(light))
            {
                int changed = 0;
                light.LightSmoothingChanged += delegate { changed++; };
                // The buttons run from btnMin to btnMax and set levels 4 down to 0, so btnMin
                // gives 4, btnMid 2 and btnMax 0. Each click selects only its own button and
                // raises LightSmoothingChanged once.
                string[] buttons = { "btnMin", "btnLow", "btnMid", "btnHigh", "btnMax" };
                for (int i = 0; i < buttons.Length; i++)
                {
                    KButton button = TestForms.Find<KButton>(light, buttons[i]);
                    button.PerformClick();
                    Application.DoEvents();
                    Assert.Equal(4 - i, light.LightSmoothing);
                    Assert.Same(button, light.SelectedPushButton);
                    Assert.Single(buttons.Where(b => TestForms.Find<KButton>(light, b).IsSelectePushButton));
                    Assert.Equal(i + 1, changed);
                }
                // Setting the level from code raises nothing.
                light.LightSmoothing = 2;
                Assert.Equal(2, light.LightSmoothing);
                Assert.Equal(5, changed);

                // Turning presets mode off raises LightSmoothingChanged a sixth time, hides the
                // button panel and shows the smoothing slider instead.
                TestForms.Find<CheckBox>(light, "chkPresetsMode").Checked = false;
                Application.DoEvents();
                Assert.Equal(6, changed);
                Assert.False(light.IsPreset);
                Assert.True(light.SmoothingSlider.Visible);
                Assert.False(TestForms.Find<Panel>(light, "pnlButtons").Visible);
                float moved = float.NaN;
                // SliderValueChanged is raised when the smoothing slider moves, and by then
                // CurrentValue already holds the new value 4.
                light.SliderValueChanged += delegate (object s, SliderArgs a) { moved = light.SmoothingSlider.CurrentValue; };
                light.SmoothingSlider.SetValue(4f);
                Assert.Equal(4f, moved);
            }
        }

        [Fact]
        public void LightSmoothingNotifiesAfterAnUnchangedPresetModeAndWidensItsSlider()
        {
            LightSmoothingControl light = new LightSmoothingControl();
            using (Form form = TestForms.Show(light))
            {
                int changed = 0;
                light.LightSmoothingChanged += delegate { changed++; };
                // Setting IsPreset from code raises nothing, so the one notification counted comes
                // from unchecking the presets box.
                light.IsPreset = true;
                TestForms.Find<CheckBox>(light, "chkPresetsMode").Checked = false;
                Application.DoEvents();
                Assert.Equal(1, changed);

                int width = light.SmoothingSlider.Width;
                // ChangeWidth(true) widens the slider by 10 pixels scaled by the horizontal DPI
                // ratio and truncated, for example 15 at a ratio of 1.5.
                light.ChangeWidth(true);
                Assert.Equal(width + (int)(10 * GraphicsUtils.DpiRatioX), light.SmoothingSlider.Width);
            }
        }

        [Fact]
        public void ColorSettingsEditTheColoursOfTheAssociatedPanel()
        {
            ToneCompressorControl tc = new ToneCompressorControl();
            ColorSettingsControl colors = new ColorSettingsControl();
            using (Form form = TestForms.Show(tc, colors))
            {
                // The colour control is placed below the tone compressor and edits that control's
                // settings through SettingsGetter.
                colors.Top = tc.Bottom;
                tc.CurrentSettings.SetGivenColorBrightness(ESettingsColorNames.Red, 2f);
                colors.SettingsGetter = () => tc;
                ComboBox list = TestForms.Find<ComboBox>(colors, "cbxColorsList");
                KSlider brightness = TestForms.Find<KSlider>(colors, "sldBrightness");
                KSlider temperature = TestForms.Find<KSlider>(colors, "sldTemperature");
                KSlider saturation = TestForms.Find<KSlider>(colors, "sldSaturation");
                Assert.Equal("All", list.Items[0]);
                // Red's brightness was set through the tone compressor, so the list shows Red with
                // an asterisk as a colour holding changes, while Orange stays plain.
                Assert.Equal("Red *", list.Items[1]);
                Assert.Equal("Orange", list.Items[2]);
                // Kept to compare against the temperature slider's text once All is selected
                // again.
                string temperatureText = temperature.Text;

                tc.CurrentSettings.SetGivenColorTemperature(ESettingsColorNames.Red, -1f);
                // Selecting a single colour loads its brightness and temperature into the sliders
                // and relabels the temperature slider with TextIndividualHue.
                colors.SelectGivenColor(ESettingsColorNames.Red);
                Application.DoEvents();
                Assert.Equal(2f, brightness.CurrentValue);
                Assert.Equal(-1f, temperature.CurrentValue);
                Assert.Equal(LocalText.TextIndividualHue, temperature.Text);

                int changed = 0;
                tc.SettingsChanged += delegate (bool manual) { changed++; };
                // Sliders write into the selected colour only: Red gets saturation 4 while All
                // stays at 0, and the move raises the tone compressor's SettingsChanged.
                saturation.SetValue(4f);
                Assert.Equal(1, changed);
                Assert.Equal(4.0, tc.CurrentSettings.GetGivenColorSaturation(ESettingsColorNames.Red));
                Assert.Equal(0.0, tc.CurrentSettings.GetGivenColorSaturation(ESettingsColorNames.All));

                // Back on All, the temperature text returns to what it was and the sliders show
                // All's values.
                colors.SelectGivenColor(ESettingsColorNames.All);
                Assert.Equal(temperatureText, temperature.Text);
                Assert.Equal(0f, saturation.CurrentValue);

                // Reset clears the colour values, drops the asterisk from Red and notifies once.
                TestForms.Find<KButton>(colors, "btnReset").PerformClick();
                Application.DoEvents();
                Assert.Equal(2, changed);
                Assert.Equal(0.0, tc.CurrentSettings.GetGivenColorBrightness(ESettingsColorNames.Red));
                Assert.Equal("Red", list.Items[1]);

                int brush = 0;
                colors.ShowBrushToolButtonClicked += delegate { brush++; };
                // The brush button does nothing but raise ShowBrushToolButtonClicked.
                TestForms.Find<KButton>(colors, "btnShowBrushDialog").PerformClick();
                Assert.Equal(1, brush);
            }
        }
    }
}
