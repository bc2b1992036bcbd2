namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The colours that have their own brightness, hue and saturation, All being every colour at once.
    /// The order is that of the names in LocalText.TextColorSettingsNames.
    /// </summary>
    public enum ESettingsColorNames
    {
        All = 0,
        Red,
        Orange,
        Yellow,
        Green,
        Aqua,
        Blue,
        Purple,
        Magenta
    }
}
