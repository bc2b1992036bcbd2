namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balances offered to the user, in the order shown, and their texts at the same
    /// indices.
    /// </summary>
    public static class WhiteBalanceHelper
    {
        private static readonly EWhiteBalance[] values = new EWhiteBalance[] {
            EWhiteBalance.EWBTemperature, EWhiteBalance.EWBDaylight, EWhiteBalance.EWBCloudy,
            EWhiteBalance.EWBShade, EWhiteBalance.EWBTungsten, EWhiteBalance.EWBFluorescent,
            EWhiteBalance.EWBFlash, EWhiteBalance.EWBAtCursor, EWhiteBalance.EWBManual };

        private static readonly string[] texts = new string[] {
            "As Shot", "Daylight", "Cloudy", "Shade", "Tungsten", "Fluorescent", "Flash",
            "At Cursor", "Manual" };

        public static EWhiteBalance[] WhiteBalanceValues
        {
            get { return values; }
        }

        public static string[] WhiteBalanceTexts
        {
            get { return texts; }
        }
    }
}
