namespace Quarevel.Misc
{
    /// <summary>
    /// What a set of loaded photos is; the order is compared: from ImagesNotSelected on, several photos are loaded.
    /// </summary>
    public enum ESourceChooserFormCase
    {
        None,
        LdrSingle,
        HdrFile,
        ImagesNotSelected,
        MultiExpoSequence
    }
}
