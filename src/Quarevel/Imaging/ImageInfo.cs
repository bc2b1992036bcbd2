/*
 * Carries a picture's width, height, bits per sample and samples per pixel, fixed at construction,
 * so a holder keeps the values from the moment it was made.
 */
namespace Quarevel.Imaging
{
    /// <summary>
    /// Size and sample layout of a picture.
    /// </summary>
    public class ImageInfo
    {
        internal ImageInfo(int width, int height, int bitsPerSample, int samplesPerPixel)
        {
            this.Width = width;
            this.Height = height;
            this.BitsPerSample = bitsPerSample;
            this.SamplesPerPixel = samplesPerPixel;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int BitsPerSample { get; private set; }

        public int SamplesPerPixel { get; private set; }
    }
}
