namespace Quarevel.Misc
{
    /// <summary>
    /// The size variant of a control; Small and ccsSmall are one value.
    /// </summary>
    public enum ECustomControlSize
    {
        Normal,
        Small,
        Medium,
        ccsSmall = Small
    }
}
