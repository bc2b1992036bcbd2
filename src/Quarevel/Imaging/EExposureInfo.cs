namespace Quarevel.Imaging
{
    /// <summary>
    /// What the exposure data of a set of photos allows.
    /// </summary>
    public enum EExposureInfo
    {
        /// <summary>Every photo has its own exposure.</summary>
        Valid,
        /// <summary>Exposure data is missing, so the exposures must be estimated.</summary>
        HasEstimatedData,
        /// <summary>Some photos share the same exposure time, aperture and ISO.</summary>
        SameExposure
    }
}
