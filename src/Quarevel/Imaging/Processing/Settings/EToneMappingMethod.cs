namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The tone-mapping methods; the value is the settings' MethodNumber.
    /// </summary>
    public enum EToneMappingMethod
    {
        QuarevelCompatibility = 0,
        DetailsEnhancer = 1,
        ToneCompressor = 2,
        HDRDetails1 = 3,
        HDRDetails2 = 4
    }
}
