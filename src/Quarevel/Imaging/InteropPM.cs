namespace Quarevel.Imaging
{
    /// <summary>
    /// Statistics of pixel buffers.
    /// </summary>
    public static class InteropPM
    {
        /// <summary>
        /// Fills medians with medSize levels of the colour samples of an 8-bit image (alpha left out): for
        /// medSize 1 the median, else the levels at 1/(medSize+1), 2/(medSize+1) ... of the samples.
        /// </summary>
        public static unsafe void ImageMedian(int medSize, int width, int height, int stride, int spp, int bps, PBuffer data, int[] medians)
        {
            long[] histogram = new long[256];
            int channels = spp < 3 ? spp : 3;
            byte* p = (byte*) data.Address;
            for (int y = 0; y < height; y++)
            {
                byte* row = p + (long) y * stride;
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        histogram[row[x * spp + c]]++;
                    }
                }
            }
            long total = (long) width * height * channels;
            for (int m = 0; m < medSize; m++)
            {
                long rank = total * (m + 1) / (medSize + 1);
                long seen = 0;
                int level = 0;
                while (level < 255 && seen + histogram[level] <= rank)
                {
                    seen += histogram[level++];
                }
                medians[m] = level;
            }
        }
    }
}
