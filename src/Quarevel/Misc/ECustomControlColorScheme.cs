namespace Quarevel.Misc
{
    /// <summary>
    /// The skin variant of a control. Each scheme has two names that mean the same value.
    /// </summary>
    public enum ECustomControlColorScheme
    {
        Dark,
        Light,
        ccsDefault = Dark,
        ccsLightStyle = Light
    }
}
