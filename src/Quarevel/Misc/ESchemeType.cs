namespace Quarevel.Misc
{
    /// <summary>
    /// The user interface skin.
    /// </summary>
    public enum ESchemeType
    {
        Dark,
        Light
    }
}
