/*
 * Each static property hands the user interface one text by passing its own name as the key to a
 * single shared ResourceManager. No culture is passed, so every read takes the CurrentUICulture at
 * that moment. A culture change therefore shows up on the next read, with no reset and nothing
 * cached in this class. IsDefaultLanguage lets callers tell an English or invariant UI language
 * from any other.
 */
using System.Globalization;
using System.Resources;

namespace ZaltaNix
{
    /// <summary>
    /// The user interface texts, read from the LocalText resources in the current UI culture.
    /// </summary>
    public static class LocalText
    {
        /// <summary>
        /// Created once, when the class is first used. A culture with no entry for a key falls back
        /// to the neutral resources. The base name must match the embedded resource name, or every
        /// property read throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager resources = new ResourceManager("ZaltaNix.LocalText", typeof(LocalText).Assembly);

        /// <summary>
        /// True when the user interface is in English (or the invariant culture).
        /// </summary>
        public static bool IsDefaultLanguage
        {
            get
            {
                // TwoLetterISOLanguageName drops the region, so en-US and en-GB both give "en".
                // The invariant culture gives "iv".
                string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                return language == "en" || language == "iv";
            }
        }

        /// <summary>
        /// Each property passes its own name as the key, so a property and its resource entry must
        /// keep identical spelling. If one is renamed without the other, GetString returns null for
        /// that key.
        /// </summary>
        public static string TextResizeOptionKeepOriginal
        {
            get { return resources.GetString("TextResizeOptionKeepOriginal"); }
        }

        public static string TextResizeOptionHalfSize
        {
            get { return resources.GetString("TextResizeOptionHalfSize"); }
        }

        public static string TextResizeOptionLowRes1024
        {
            get { return resources.GetString("TextResizeOptionLowRes1024"); }
        }

        /// <summary>
        /// Every read asks the ResourceManager again. A text shown earlier and one read now can
        /// differ if the UI culture changed in between.
        /// </summary>
        public static string TextResizeOptionLowRes800
        {
            get { return resources.GetString("TextResizeOptionLowRes800"); }
        }

        public static string TextResizeOptionCustomNoSizeSpecified
        {
            get { return resources.GetString("TextResizeOptionCustomNoSizeSpecified"); }
        }

        public static string TextResizeOptionCustom
        {
            get { return resources.GetString("TextResizeOptionCustom"); }
        }

        public static string TextResizeOptionMlsStandard
        {
            get { return resources.GetString("TextResizeOptionMlsStandard"); }
        }

        public static string TextResizeOptionMlsHiRes
        {
            get { return resources.GetString("TextResizeOptionMlsHiRes"); }
        }

        /// <summary>
        /// Texts come back exactly as stored and this class does no formatting, so any placeholders
        /// in a text are left for the caller to fill.
        /// </summary>
        public static string TextMsgErrLoad
        {
            get { return resources.GetString("TextMsgErrLoad"); }
        }

        public static string TextMergeLoadsPhotoBelow
        {
            get { return resources.GetString("TextMergeLoadsPhotoBelow"); }
        }

        public static string TextLabelReadFromExif
        {
            get { return resources.GetString("TextLabelReadFromExif"); }
        }

        public static string TextEntryEVFormMissingMetadataAbreviationOfSecond
        {
            get { return resources.GetString("TextEntryEVFormMissingMetadataAbreviationOfSecond"); }
        }

        public static string TextMergeRequiresAtLeast2Photos
        {
            get { return resources.GetString("TextMergeRequiresAtLeast2Photos"); }
        }

        public static string TextMergeCancelToLoadSingle
        {
            get { return resources.GetString("TextMergeCancelToLoadSingle"); }
        }

        public static string TextEntryEVFormMissingMetadata
        {
            get { return resources.GetString("TextEntryEVFormMissingMetadata"); }
        }

        public static string TextEntryEVFormMissingMetadataEstimationInfo
        {
            get { return resources.GetString("TextEntryEVFormMissingMetadataEstimationInfo"); }
        }

        /// <summary>
        /// Returned as one string with no splitting done here; any list packed into it is split by
        /// the caller.
        /// </summary>
        public static string TextNumberWords
        {
            get { return resources.GetString("TextNumberWords"); }
        }

        public static string TextWhiteBalanceTempTooLow
        {
            get { return resources.GetString("TextWhiteBalanceTempTooLow"); }
        }

        /// <summary>
        /// Each text stands alone; nothing in this class ties the too-low and too-high messages to
        /// any limit values.
        /// </summary>
        public static string TextWhiteBalanceTempTooHigh
        {
            get { return resources.GetString("TextWhiteBalanceTempTooHigh"); }
        }

        public static string TextWhiteBalanceTempCantParse
        {
            get { return resources.GetString("TextWhiteBalanceTempCantParse"); }
        }

        public static string TextToolTipAdjustWhiteClip
        {
            get { return resources.GetString("TextToolTipAdjustWhiteClip"); }
        }

        public static string TextToolTipAdjustBlackClip
        {
            get { return resources.GetString("TextToolTipAdjustBlackClip"); }
        }

        public static string TextTooltipToneCompressorSldTonalRange
        {
            get { return resources.GetString("TextTooltipToneCompressorSldTonalRange"); }
        }

        public static string TextTooltipToneCompressorSldContrastAdaptation
        {
            get { return resources.GetString("TextTooltipToneCompressorSldContrastAdaptation"); }
        }

        public static string TextUnCheckedLightingLabel
        {
            get { return resources.GetString("TextUnCheckedLightingLabel"); }
        }

        public static string TextHlpTmSmooth
        {
            get { return resources.GetString("TextHlpTmSmooth"); }
        }

        public static string TextToolTipLightEffectsMode
        {
            get { return resources.GetString("TextToolTipLightEffectsMode"); }
        }

        public static string TextToolTipLightEffectsLabel
        {
            get { return resources.GetString("TextToolTipLightEffectsLabel"); }
        }

        /// <summary>
        /// The five TextCmbTm texts are read one by one; any order they take in a list is set
        /// wherever they are used, not here.
        /// </summary>
        public static string TextCmbTmVeryLow
        {
            get { return resources.GetString("TextCmbTmVeryLow"); }
        }

        public static string TextCmbTmLow
        {
            get { return resources.GetString("TextCmbTmLow"); }
        }

        public static string TextCmbTmMediuum
        {
            get { return resources.GetString("TextCmbTmMediuum"); }
        }

        public static string TextCmbTmHigh
        {
            get { return resources.GetString("TextCmbTmHigh"); }
        }

        public static string TextCmbTmVeryHigh
        {
            get { return resources.GetString("TextCmbTmVeryHigh"); }
        }

        /// <summary>
        /// Show and hide texts are separate entries, so each has its own translation in each
        /// culture.
        /// </summary>
        public static string TextSectionAdvancedTextShow
        {
            get { return resources.GetString("TextSectionAdvancedTextShow"); }
        }

        public static string TextSectionAdvancedTextHide
        {
            get { return resources.GetString("TextSectionAdvancedTextHide"); }
        }

        public static string TextSectionMoreTextHide
        {
            get { return resources.GetString("TextSectionMoreTextHide"); }
        }

        /// <summary>
        /// Keys follow the property names exactly, mixed Tooltip and TextTooltip prefixes included,
        /// so each property finds only the entry with its very name.
        /// </summary>
        public static string TooltipSldStrength
        {
            get { return resources.GetString("TooltipSldStrength"); }
        }

        public static string TooltipSldLumin
        {
            get { return resources.GetString("TooltipSldLumin"); }
        }

        public static string TooltipSldMC
        {
            get { return resources.GetString("TooltipSldMC"); }
        }

        public static string TooltipWhitePoint
        {
            get { return resources.GetString("TooltipWhitePoint"); }
        }

        public static string TooltipBlackPoint
        {
            get { return resources.GetString("TooltipBlackPoint"); }
        }

        public static string TooltipSldSatHL
        {
            get { return resources.GetString("TooltipSldSatHL"); }
        }

        public static string TooltipSldSatSH
        {
            get { return resources.GetString("TooltipSldSatSH"); }
        }

        public static string TextHlpTmMs
        {
            get { return resources.GetString("TextHlpTmMs"); }
        }

        public static string TooltipSldHL
        {
            get { return resources.GetString("TooltipSldHL"); }
        }

        public static string TooltipSldShS
        {
            get { return resources.GetString("TooltipSldShS"); }
        }

        public static string TooltipSldShC
        {
            get { return resources.GetString("TooltipSldShC"); }
        }

        public static string TooltipChkPano
        {
            get { return resources.GetString("TooltipChkPano"); }
        }

        /// <summary>
        /// Like TextNumberWords, a single string with no splitting done here.
        /// </summary>
        public static string TextColorSettingsNames
        {
            get { return resources.GetString("TextColorSettingsNames"); }
        }

        public static string TextIndividualHue
        {
            get { return resources.GetString("TextIndividualHue"); }
        }

        public static string TextTooltipColorSaturationAll
        {
            get { return resources.GetString("TextTooltipColorSaturationAll"); }
        }

        public static string TextTooltipColorSaturationIndividual
        {
            get { return resources.GetString("TextTooltipColorSaturationIndividual"); }
        }

        public static string TextTooltipColorTemperature
        {
            get { return resources.GetString("TextTooltipColorTemperature"); }
        }

        public static string TextTooltipColorHue
        {
            get { return resources.GetString("TextTooltipColorHue"); }
        }

        public static string TextTooltipColorBrightness
        {
            get { return resources.GetString("TextTooltipColorBrightness"); }
        }

        /// <summary>
        /// A missing entry in the current culture falls back through the ResourceManager's usual
        /// lookup to the neutral resources.
        /// </summary>
        public static string TextTooltipColorBrightnessIndividual
        {
            get { return resources.GetString("TextTooltipColorBrightnessIndividual"); }
        }
    }
}
