using System;
using System.Collections.Generic;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// Settings of one tone-mapping method, with the colour settings it shares with the other
    /// methods. The details enhancer keeps its white and black points on the 0..10 clip scale; the
    /// tone compressor keeps them as fractions of the tones, 0.0025 being 50 on its slider.
    /// </summary>
    public class ToneMappingSettings : SharedProcessingSettings
    {
        private enum EValue
        {
            Strength,
            Luminosity,
            WhitePoint,
            BlackPoint,
            SaturationHighlights,
            SaturationShadows,
            MicroContrast,
            MicroSmoothing,
            HighlightsSmoothing,
            ShadowsSmoothing,
            ShadowsClipping,
            Smoothing,
            LightSmoothing,
            Compression,
            Contrast
        }

        /// <summary>
        /// The default of each value for each method.
        /// </summary>
        private static readonly Dictionary<EToneMappingMethod, float[]> defaults = new Dictionary<EToneMappingMethod, float[]>
        {
            // Columns in EValue order: Strength, Luminosity, WhitePoint, BlackPoint, SaturationHighlights, SaturationShadows, MicroContrast,
            // MicroSmoothing, HighlightsSmoothing, ShadowsSmoothing, ShadowsClipping, Smoothing, LightSmoothing, Compression, Contrast.
            { EToneMappingMethod.QuarevelCompatibility, new float[] { 70f, 0f, 0.25f,   0.25f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f } },
            { EToneMappingMethod.DetailsEnhancer,       new float[] { 70f, 0f, 0.25f,   0.25f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f } },
            { EToneMappingMethod.ToneCompressor,        new float[] { 0f,  0f, 0.0025f, 0.001f,  0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f } },
            { EToneMappingMethod.HDRDetails1,           new float[] { 70f, 0f, 1f,      1f,      0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f } },
            { EToneMappingMethod.HDRDetails2,           new float[] { 70f, 0f, 0.5f,    0.5f,    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f } },
        };

        /// <summary>
        /// The settings last made sticky for each method; their current values are the ones the
        /// next SetSticky for that method loads.
        /// </summary>
        private static readonly Dictionary<EToneMappingMethod, ToneMappingSettings> stickySettings = new Dictionary<EToneMappingMethod, ToneMappingSettings>();

        private readonly EToneMappingMethod method;
        private float[] values = new float[Enum.GetValues(typeof(EValue)).Length];
        private bool isSmoothingLight;
        private bool isPano360;

        /// <summary>
        /// Values are left unset until SetDefault or SetSticky is called.
        /// </summary>
        public ToneMappingSettings(EToneMappingMethod method) : this(method, EHdrDocumentType.Ldr)
        {
        }

        /// <summary>
        /// The defaults are the same for every document type.
        /// </summary>
        public ToneMappingSettings(EToneMappingMethod method, EHdrDocumentType docType)
        {
            this.method = method;
            this.methodNumber = (int)method;
        }

        public ToneMappingSettings(EToneMappingMethod method, XmpSettings.ESettingsType type) : this(method, type, EHdrDocumentType.Ldr)
        {
        }

        public ToneMappingSettings(EToneMappingMethod method, XmpSettings.ESettingsType type, EHdrDocumentType docType) : this(method, docType)
        {
            if (type == XmpSettings.ESettingsType.Default)
                SetDefault();
        }

        public override void SetDefault()
        {
            base.SetDefault();
            values = (float[])defaults[method].Clone();
            isSmoothingLight = true;
            isPano360 = false;
        }

        /// <summary>
        /// Loads the values of the settings last made sticky for this method, or the defaults when
        /// there are none, and makes these settings the sticky ones.
        /// </summary>
        public void SetSticky()
        {
            ToneMappingSettings last;
            if (stickySettings.TryGetValue(method, out last))
            {
                values = (float[])last.values.Clone();
                isSmoothingLight = last.isSmoothingLight;
                isPano360 = last.isPano360;
                ApplyColorSettings(last);
            }
            else
                SetDefault();
            stickySettings[method] = this;
        }

        /// <summary>
        /// A parameter as a slider position, scale being slider units per parameter unit.
        /// </summary>
        public float ParamToSlider(int param, double scale)
        {
            return (float)(param * scale);
        }

        /// <summary>
        /// Inverse of ParamToSlider.
        /// </summary>
        public float SliderToParam(int slider, double scale)
        {
            return (float)(slider / scale);
        }

        public override object Clone()
        {
            ToneMappingSettings copy = (ToneMappingSettings)base.Clone();
            copy.values = (float[])values.Clone();
            return copy;
        }

        #region Values
        public float Strength
        {
            get { return values[(int)EValue.Strength]; }
            set { values[(int)EValue.Strength] = value; }
        }

        public float Luminosity
        {
            get { return values[(int)EValue.Luminosity]; }
            set { values[(int)EValue.Luminosity] = value; }
        }

        public float WhitePoint
        {
            get { return values[(int)EValue.WhitePoint]; }
            set { values[(int)EValue.WhitePoint] = value; }
        }

        public float BlackPoint
        {
            get { return values[(int)EValue.BlackPoint]; }
            set { values[(int)EValue.BlackPoint] = value; }
        }

        public float SaturationHighlights
        {
            get { return values[(int)EValue.SaturationHighlights]; }
            set { values[(int)EValue.SaturationHighlights] = value; }
        }

        public float SaturationShadows
        {
            get { return values[(int)EValue.SaturationShadows]; }
            set { values[(int)EValue.SaturationShadows] = value; }
        }

        public float MicroContrast
        {
            get { return values[(int)EValue.MicroContrast]; }
            set { values[(int)EValue.MicroContrast] = value; }
        }

        public float MicroSmoothing
        {
            get { return values[(int)EValue.MicroSmoothing]; }
            set { values[(int)EValue.MicroSmoothing] = value; }
        }

        public float HighlightsSmoothing
        {
            get { return values[(int)EValue.HighlightsSmoothing]; }
            set { values[(int)EValue.HighlightsSmoothing] = value; }
        }

        public float ShadowsSmoothing
        {
            get { return values[(int)EValue.ShadowsSmoothing]; }
            set { values[(int)EValue.ShadowsSmoothing] = value; }
        }

        public float ShadowsClipping
        {
            get { return values[(int)EValue.ShadowsClipping]; }
            set { values[(int)EValue.ShadowsClipping] = value; }
        }

        /// <summary>
        /// The lighting slider's value, used when IsSmoothingLight is false.
        /// </summary>
        public float Smoothing
        {
            get { return values[(int)EValue.Smoothing]; }
            set { values[(int)EValue.Smoothing] = value; }
        }

        /// <summary>
        /// The lighting preset, 0 to 4, used when IsSmoothingLight is true.
        /// </summary>
        public float LightSmoothing
        {
            get { return values[(int)EValue.LightSmoothing]; }
            set { values[(int)EValue.LightSmoothing] = value; }
        }

        public float Compression
        {
            get { return values[(int)EValue.Compression]; }
            set { values[(int)EValue.Compression] = value; }
        }

        public float Contrast
        {
            get { return values[(int)EValue.Contrast]; }
            set { values[(int)EValue.Contrast] = value; }
        }

        /// <summary>
        /// True when the lighting is set by preset (LightSmoothing), false when by slider (Smoothing).
        /// </summary>
        public bool IsSmoothingLight
        {
            get { return isSmoothingLight; }
            set { isSmoothingLight = value; }
        }

        public bool IsPano360
        {
            get { return isPano360; }
            set { isPano360 = value; }
        }
        #endregion
    }
}
