namespace Quarevel.Imaging
{
    /// <summary>
    /// The file format a PhotoImage was read from.
    /// </summary>
    public enum EImageFormatType
    {
        JPEG,
        PNG,
        TIFF,
        BMP,
        HDR,
        RAW
    }
}
