using System.Collections.Generic;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging.Processing
{
    /// <summary>
    /// Opens the photos to merge and tells whether their EXIF exposure data can be used.
    /// </summary>
    public class ImageLoader
    {
        /// <summary>
        /// Set when the photos are loaded to be shown as thumbnails.
        /// </summary>
        public bool isThumbnail;

        /// <summary>
        /// Whether pixel memory is to come from the memory manager (RegistryAccess.UseMemoryManager).
        /// </summary>
        public bool UseGlobalBuffer { private get; set; }

        public PhotoImage[] OutputPhotos { get; private set; }

        /// <summary>
        /// The first photo loaded, or null.
        /// </summary>
        public PhotoImage OutputPhoto
        {
            get { return this.OutputPhotos != null && this.OutputPhotos.Length > 0 ? this.OutputPhotos[0] : null; }
        }

        /// <summary>
        /// Opens each file, header and EXIF data only; CantOpenImageException for one that cannot be opened.
        /// </summary>
        public void LoadInputPhotos(string[] fileNames)
        {
            List<PhotoImage> photos = new List<PhotoImage>();
            foreach (string fileName in fileNames)
            {
                photos.Add(new PhotoImage(fileName, false));
            }
            this.OutputPhotos = photos.ToArray();
        }

        /// <summary>
        /// Throws when the photos do not all have the same size, so they cannot be merged.
        /// </summary>
        public void CheckIntegrity()
        {
            foreach (PhotoImage photo in this.OutputPhotos)
            {
                if (photo.Size != this.OutputPhotos[0].Size)
                {
                    throw new System.InvalidOperationException(string.Format("{0} is {1} x {2} pixels, {3} is {4} x {5}.",
                        photo.FileName, photo.Width, photo.Height, this.OutputPhotos[0].FileName, this.OutputPhotos[0].Width, this.OutputPhotos[0].Height));
                }
            }
        }

        /// <summary>
        /// Valid when every photo has an exposure time and no two share exposure time, aperture and ISO;
        /// HasEstimatedData when some exposure time is missing; SameExposure otherwise.
        /// </summary>
        public EExposureInfo ExifMissing()
        {
            EExposureInfo result = EExposureInfo.Valid;
            for (int i = 0; i < this.OutputPhotos.Length; i++)
            {
                int[] exif = this.OutputPhotos[i].ExifBuffer;
                if (exif[(int) EExifType.ExposureTimeNumerator] <= 0 || exif[(int) EExifType.ExposureTimeDenominator] <= 0)
                {
                    return EExposureInfo.HasEstimatedData;
                }
                for (int j = 0; j < i; j++)
                {
                    if (SameExposure(exif, this.OutputPhotos[j].ExifBuffer))
                    {
                        result = EExposureInfo.SameExposure;
                    }
                }
            }
            return result;
        }

        private static bool SameExposure(int[] a, int[] b)
        {
            return a[(int) EExifType.ExposureTimeNumerator] == b[(int) EExifType.ExposureTimeNumerator]
                && a[(int) EExifType.ExposureTimeDenominator] == b[(int) EExifType.ExposureTimeDenominator]
                && a[(int) EExifType.ApertureNumerator] == b[(int) EExifType.ApertureNumerator]
                && a[(int) EExifType.ApertureDenominator] == b[(int) EExifType.ApertureDenominator]
                && a[(int) EExifType.ISO] == b[(int) EExifType.ISO];
        }
    }
}
