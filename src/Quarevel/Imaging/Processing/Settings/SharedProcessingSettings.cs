using System;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// Settings every processing method shares: the brightness, temperature and saturation of all
    /// colours (ESettingsColorNames.All) and of each single colour, for which the temperature value
    /// is its hue. All of them default to 0.
    /// </summary>
    public class SharedProcessingSettings : XmpSettings
    {
        /// <summary>
        /// The position of each value among a colour's settings.
        /// </summary>
        public enum ESettingColorIndex
        {
            Brightness = 0,
            Temperature = 1,
            Saturation = 2
        }

        private static readonly int ColorCount = Enum.GetValues(typeof(ESettingsColorNames)).Length;
        private static readonly int ValueCount = Enum.GetValues(typeof(ESettingColorIndex)).Length;

        /// <summary>
        /// One row per colour, one column per ESettingColorIndex.
        /// </summary>
        private double[,] colorSettings = new double[ColorCount, ValueCount];

        protected int methodNumber = -1;

        /// <summary>
        /// The EToneMappingMethod these settings are for, as a number; -1 for settings of no
        /// tone-mapping method.
        /// </summary>
        public int MethodNumber
        {
            get { return methodNumber; }
        }

        public virtual void SetDefault()
        {
            Array.Clear(colorSettings, 0, colorSettings.Length);
        }

        public double GetGivenColorSettingAtIndex(ESettingsColorNames color, ESettingColorIndex index)
        {
            return colorSettings[(int)color, (int)index];
        }

        private void SetGivenColorSettingAtIndex(ESettingsColorNames color, ESettingColorIndex index, double value)
        {
            colorSettings[(int)color, (int)index] = value;
        }

        public double GetGivenColorBrightness(ESettingsColorNames color)
        {
            return GetGivenColorSettingAtIndex(color, ESettingColorIndex.Brightness);
        }

        public double GetGivenColorTemperature(ESettingsColorNames color)
        {
            return GetGivenColorSettingAtIndex(color, ESettingColorIndex.Temperature);
        }

        public double GetGivenColorSaturation(ESettingsColorNames color)
        {
            return GetGivenColorSettingAtIndex(color, ESettingColorIndex.Saturation);
        }

        public void SetGivenColorBrightness(ESettingsColorNames color, float value)
        {
            SetGivenColorSettingAtIndex(color, ESettingColorIndex.Brightness, value);
        }

        public void SetGivenColorTemperature(ESettingsColorNames color, float value)
        {
            SetGivenColorSettingAtIndex(color, ESettingColorIndex.Temperature, value);
        }

        public void SetGivenColorSaturation(ESettingsColorNames color, float value)
        {
            SetGivenColorSettingAtIndex(color, ESettingColorIndex.Saturation, value);
        }

        /// <summary>
        /// Takes every colour's values from the given settings, which keep their own.
        /// </summary>
        public void ApplyColorSettings(SharedProcessingSettings source)
        {
            colorSettings = (double[,])source.colorSettings.Clone();
        }

        public override object Clone()
        {
            SharedProcessingSettings copy = (SharedProcessingSettings)base.Clone();
            copy.colorSettings = (double[,])colorSettings.Clone();
            return copy;
        }
    }
}
