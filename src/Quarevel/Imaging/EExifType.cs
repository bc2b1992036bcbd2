namespace Quarevel.Imaging
{
    /// <summary>
    /// Slots of PhotoImage.ExifBuffer. Exposure time and aperture are EXIF rationals; the bias is in thousandths of an EV.
    /// </summary>
    public enum EExifType
    {
        ExposureTimeNumerator,
        ExposureTimeDenominator,
        ApertureNumerator,
        ApertureDenominator,
        ISO,
        ExposureBias
    }
}
