namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// White balance of a photo. The fixed presets are worth their colour temperature in kelvins;
    /// the others are sentinels at or below zero: the photo's own temperature, the one picked at
    /// the cursor, and one typed by the user, below which any value is an error code.
    /// </summary>
    public enum EWhiteBalance
    {
        EWBTemperature = 0,
        EWBAtCursor = -1,
        EWBManual = -2,
        EWBTungsten = 2850,
        EWBFluorescent = 3800,
        EWBDaylight = 5500,
        EWBFlash = 5900,
        EWBCloudy = 6500,
        EWBShade = 7500
    }
}
