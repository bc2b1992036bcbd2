using System;
using System.Drawing;

namespace Quarevel.Imaging
{
    /// <summary>
    /// Pixel operations on photos and exposure estimation.
    /// </summary>
    public static class InteropWrapper
    {
        /// <summary>
        /// The image's pixels turned a quarter clockwise (angle 90) or counter-clockwise (angle 270), in a new
        /// buffer, or null when the image holds no pixels. The image's own size is left for the caller to swap.
        /// </summary>
        public static unsafe PBuffer GetRotatedLdr(PhotoImage image, int angle)
        {
            if (angle != 90 && angle != 270)
            {
                throw new ArgumentOutOfRangeException("angle");
            }
            if (image.ImageBuffer == null)
            {
                return null;
            }
            int w = image.Width;
            int h = image.Height;
            int bpp = image.SamplesPerPixel * image.BitsPerSample / 8;
            PBuffer rotated = MemoryManager.AllocMem((long) w * h * bpp, false);
            byte* src = (byte*) image.ImageBuffer.Address;
            byte* dst = (byte*) rotated.Address;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The rotated picture is h wide and w high.
                    long target = angle == 90 ? (long) x * h + (h - 1 - y) : (long) (w - 1 - x) * h + y;
                    Buffer.MemoryCopy(src + ((long) y * w + x) * bpp, dst + target * bpp, bpp, bpp);
                }
            }
            return rotated;
        }

        /// <summary>
        /// The pixels of rect, in a new buffer, or null when the image holds no pixels.
        /// </summary>
        public static unsafe PBuffer GetCroppedImage(PhotoImage image, Rectangle rect)
        {
            if (image.ImageBuffer == null)
            {
                return null;
            }
            int bpp = image.SamplesPerPixel * image.BitsPerSample / 8;
            int rowBytes = rect.Width * bpp;
            PBuffer cropped = MemoryManager.AllocMem((long) rowBytes * rect.Height, false);
            byte* src = (byte*) image.ImageBuffer.Address;
            for (int y = 0; y < rect.Height; y++)
            {
                Buffer.MemoryCopy(src + ((long) (rect.Y + y) * image.Width + rect.X) * bpp, (byte*) cropped.Address + (long) y * rowBytes, rowBytes, rowBytes);
            }
            return cropped;
        }

        /// <summary>
        /// Estimates the exposures of count photos from their median 8-bit levels. evs receives the EVs in
        /// order of brightness (brightest first, or darkest first when brightestFirst is false), relative to
        /// the middle one, which gets middleEV; medians is overwritten with the photo index of each rank.
        /// </summary>
        public static void GuessEV(bool brightestFirst, int count, float middleEV, int[] medians, float[] evs)
        {
            int[] order = new int[count];
            double[] linear = new double[count];
            for (int i = 0; i < count; i++)
            {
                order[i] = i;
                // Levels are gamma encoded: 2.2 brings them back to light, a level of 0 counting as 1.
                linear[i] = Math.Pow(Math.Max(medians[i], 1) / 255.0, 2.2);
            }
            // Stable insertion sort, so photos of equal brightness keep their order.
            for (int i = 1; i < count; i++)
            {
                int k = order[i];
                int j = i - 1;
                for (; j >= 0 && (brightestFirst ? linear[order[j]] < linear[k] : linear[order[j]] > linear[k]); j--)
                {
                    order[j + 1] = order[j];
                }
                order[j + 1] = k;
            }
            double middle = linear[order[count / 2]];
            for (int i = 0; i < count; i++)
            {
                evs[i] = middleEV + (float) (Math.Log(linear[order[i]] / middle) / Math.Log(2));
                medians[i] = order[i];
            }
        }
    }
}
