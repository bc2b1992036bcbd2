/*
 * Opens picture files of three kinds: files that System.Drawing decodes, Radiance RGBE files
 * decoded here into floats, and raw camera files of which only the TIFF header and EXIF data are
 * read. The constructor reads the whole file once to set size, format, orientation, EXIF values,
 * ICC profile and thumbnail bytes. LoadBuffer reads the file again to fill the pixel buffer.
 * Resize, GetAsBitmap, GetSample and SetSample check BitsPerSample to choose byte or float access.
 * The instance owns its buffer: replacing it through ImageBuffer or calling Dispose frees the one
 * held before.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging
{
    /// <summary>
    /// A picture file: its size, sample layout, orientation and EXIF data, and its pixels once loaded.
    /// Files that System.Drawing reads give 8-bit B, G, R (and A) samples; Radiance .hdr files give 32-bit
    /// float B, G, R samples. Rows are packed, Width * SamplesPerPixel samples each.
    /// </summary>
    public class PhotoImage : IDisposable
    {
        /// <summary>
        /// Matched against the lowercased file extension, so entries must stay lowercase. A match
        /// marks the file raw before its content is looked at.
        /// </summary>
        private static readonly string[] RawExtensions =
        {
            ".3fr", ".arw", ".cr2", ".cr3", ".crw", ".dcr", ".dng", ".erf", ".kdc", ".mef", ".mos",
            ".mrw", ".nef", ".nrw", ".orf", ".pef", ".raf", ".raw", ".rw2", ".sr2", ".srf", ".srw", ".x3f"
        };

        /// <summary>
        /// Null until pixels are loaded. It is assigned only through the ImageBuffer setter, so the
        /// previous block is always freed.
        /// </summary>
        private PBuffer buffer;
        /// <summary>
        /// Bytes of the thumbnail embedded in the EXIF data, copied out by ReadIfd. The copy
        /// constructor shares this array rather than copying it.
        /// </summary>
        private byte[] thumbnailData;
        /// <summary>
        /// Stays 3 unless System.Drawing reports an alpha format, which makes it 4; ReadHdrHeader
        /// always sets 3.
        /// </summary>
        private int samplesPerPixel = 3;
        /// <summary>
        /// Sizes found in the TIFF and EXIF tags; only raw files take their Size from these.
        /// </summary>
        private int tagWidth;
        private int tagHeight;

        /// <summary>
        /// Opens a picture file, reading its header and EXIF data; its pixels too when loadBuffer is set.
        /// </summary>
        public PhotoImage(string fileName, bool loadBuffer)
        {
            this.FileName = fileName;
            // Flip 1 and 8 bits per sample stay in place when the file has no orientation tag or
            // is not HDR.
            this.Flip = 1;
            this.BitsPerSample = 8;
            // Every EXIF slot starts at zero, which is what callers see for any value the file
            // does not carry.
            this.ExifBuffer = new int[60];
            // Any failure while parsing, such as a short file, an unknown format or a bad header,
            // surfaces as CantOpenImageException with the cause attached. LoadBuffer below runs
            // outside this try, so its exceptions are not wrapped.
            try
            {
                // The whole file is read once; the header, EXIF and HDR parsers all index into
                // this array.
                byte[] data = File.ReadAllBytes(fileName);
                // Path.GetExtension includes the leading dot, as the list entries do.
                this.IsRaw = Array.IndexOf(RawExtensions, Path.GetExtension(fileName).ToLowerInvariant()) >= 0;
                if (this.IsRaw)
                {
                    // Raw pixels are not decoded; TIFF-based raw files still give their size and EXIF data.
                    this.ImageFormat = EImageFormatType.RAW;
                    // Offset 0 because a TIFF-based raw file begins with the TIFF header itself.
                    // When the tags give no positive width and height, the file is rejected below.
                    ReadTiff(data, 0);
                    this.Size = new Size(tagWidth, tagHeight);
                    if (this.Width <= 0 || this.Height <= 0)
                    {
                        throw new CantOpenImageException(fileName);
                    }
                }
                else if (IsHdr(data))
                {
                    this.ImageFormat = EImageFormatType.HDR;
                    this.BitsPerSample = 32;
                    ReadHdrHeader(data);
                }
                else
                {
                    // Image.FromStream gives size and pixel format. The image is released before
                    // the EXIF parsers run over the same bytes.
                    using (Image image = Image.FromStream(new MemoryStream(data)))
                    {
                        this.Size = image.Size;
                        // With 4 samples, SetBuffer later locks the bitmap as 32bpp ARGB to match.
                        this.samplesPerPixel = Image.IsAlphaPixelFormat(image.PixelFormat) ? 4 : 3;
                        this.ImageFormat = GetFormat(image.RawFormat, fileName);
                    }
                    // Only JPEG and TIFF files have EXIF data read here; PNG and BMP keep zeroed
                    // EXIF slots and Flip 1.
                    if (this.ImageFormat == EImageFormatType.JPEG)
                    {
                        ReadJpegSegments(data);
                    }
                    else if (this.ImageFormat == EImageFormatType.TIFF)
                    {
                        ReadTiff(data, 0);
                    }
                }
            }
            catch (Exception e) when (!(e is CantOpenImageException))
            {
                // The filter lets a CantOpenImageException thrown above pass through as is, so it
                // is never wrapped twice.
                throw new CantOpenImageException(fileName, e);
            }

            // With loadBuffer set, a raw file always ends in CantOpenImageException, because
            // LoadBuffer rejects raw files.
            if (loadBuffer)
            {
                LoadBuffer();
            }
        }

        /// <summary>
        /// A copy of another photo's description and EXIF data, without its pixels.
        /// </summary>
        public PhotoImage(PhotoImage source)
        {
            // Only the description is taken; the new photo has no pixel buffer. ExifBuffer is
            // cloned, so editing the copy's values leaves the source alone. IccProfile and the
            // thumbnail bytes remain the same arrays as the source's.
            this.FileName = source.FileName;
            this.Size = source.Size;
            this.BitsPerSample = source.BitsPerSample;
            this.samplesPerPixel = source.samplesPerPixel;
            this.Flip = source.Flip;
            this.IsRaw = source.IsRaw;
            this.ImageFormat = source.ImageFormat;
            this.ExifBuffer = (int[]) source.ExifBuffer.Clone();
            this.IccProfile = source.IccProfile;
            this.ProfileLen = source.ProfileLen;
            this.thumbnailData = source.thumbnailData;
        }

        /// <summary>
        /// Used for the EXIF thumbnail. samplesPerPixel keeps its default 3, so SetBuffer copies
        /// the bitmap as 24bpp.
        /// </summary>
        private PhotoImage(Bitmap bitmap, string fileName)
        {
            this.FileName = fileName;
            this.Flip = 1;
            this.BitsPerSample = 8;
            this.ExifBuffer = new int[60];
            this.ImageFormat = EImageFormatType.JPEG;
            SetBuffer(bitmap);
        }

        public string FileName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Not stored: a view over Width and Height. Setting it is how the parsers and Resize
        /// update both at once.
        /// </summary>
        public Size Size
        {
            get { return new Size(this.Width, this.Height); }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>
        /// The EXIF orientation, 1 when upright.
        /// </summary>
        public int Flip { get; private set; }

        public bool IsRaw { get; private set; }

        /// <summary>
        /// HDR pictures, with 32-bit float samples, are the only ones that are not LDR.
        /// </summary>
        public bool IsLdr
        {
            get { return this.BitsPerSample < 32; }
        }

        public bool IsHorizontal
        {
            // A square picture counts as horizontal.
            get { return this.Width >= this.Height; }
        }

        public bool HasBuffer
        {
            get { return buffer != null; }
        }

        public int LongestSide
        {
            get { return Math.Max(this.Width, this.Height); }
        }

        public int BitsPerSample { get; private set; }

        public EImageFormatType ImageFormat { get; private set; }

        public ImageInfo Info
        {
            // A new ImageInfo on every read, holding the values of that moment.
            get { return new ImageInfo(this.Width, this.Height, this.BitsPerSample, samplesPerPixel); }
        }

        /// <summary>
        /// The pixels; a buffer set here replaces, and frees, the one held before.
        /// </summary>
        public PBuffer ImageBuffer
        {
            internal get { return buffer; }
            set
            {
                // Setting the same buffer again does not free it. Setting null frees the current
                // one, which is how Dispose releases the pixels.
                if (buffer != null && buffer != value)
                {
                    buffer.Dispose();
                }
                buffer = value;
            }
        }

        internal int SamplesPerPixel
        {
            get { return samplesPerPixel; }
        }

        /// <summary>
        /// The EXIF values at the EExifType slots.
        /// </summary>
        public int[] ExifBuffer { get; set; }

        public byte[] IccProfile { get; set; }

        public int ProfileLen { get; set; }

        /// <summary>
        /// The EXIF thumbnail embedded in the file, with its pixels, or null when there is none.
        /// </summary>
        public PhotoImage GetThumbnailImage()
        {
            // Null when no IFD held both a thumbnail offset and length, and for PNG and BMP files,
            // whose EXIF data is not read.
            if (thumbnailData == null)
            {
                return null;
            }
            // Decodes the stored bytes on every call. The new photo gets its own copy of the
            // pixels, so the bitmap can be disposed right after.
            using (Bitmap bitmap = new Bitmap(new MemoryStream(thumbnailData)))
            {
                return new PhotoImage(bitmap, this.FileName);
            }
        }

        /// <summary>
        /// The size that fits within maxWidth x maxHeight keeping the ratio, never larger than the picture.
        /// </summary>
        public Size GetPreviewSize(int maxWidth, int maxHeight)
        {
            // Example: 4000 x 3000 into 800 x 800 gives scale min(1, 0.2, 0.267) = 0.2, so 800 x
            // 600. A 400 x 300 picture gets scale 1 and keeps its size, because the outer Min caps
            // the scale at 1.
            float scale = Math.Min(1f, Math.Min((float) maxWidth / this.Width, (float) maxHeight / this.Height));
            // Each side is rounded and kept at least 1, so a very thin picture never shrinks to
            // zero pixels across.
            return new Size(Math.Max(1, (int) Math.Round(this.Width * scale)), Math.Max(1, (int) Math.Round(this.Height * scale)));
        }

        /// <summary>
        /// Reads the pixels of the file named by FileName.
        /// </summary>
        public void LoadBuffer()
        {
            // Checked before reading the file, so a raw photo fails without touching the disk.
            if (this.IsRaw)
            {
                throw new CantOpenImageException(this.FileName);
            }
            // Reads the file again instead of reusing the constructor's bytes, so the file must
            // still exist when this runs.
            byte[] data = File.ReadAllBytes(this.FileName);
            if (this.ImageFormat == EImageFormatType.HDR)
            {
                // ReadHdrHeader runs again to find where the pixel data starts; it also resets
                // Size from the header.
                LoadHdrPixels(data, ReadHdrHeader(data));
            }
            else
            {
                using (Bitmap bitmap = new Bitmap(new MemoryStream(data)))
                {
                    // SetBuffer takes the size from the decoded bitmap.
                    SetBuffer(bitmap);
                }
            }
        }

        /// <summary>
        /// Scales the pixels to newSize, each new pixel averaging the pixels it covers.
        /// </summary>
        public unsafe void Resize(Size newSize)
        {
            // Without pixels, only the recorded Size changes.
            if (buffer != null)
            {
                int spp = samplesPerPixel;
                // BitsPerSample / 8 gives 1 byte per 8-bit sample and 4 per float sample.
                PBuffer resized = MemoryManager.AllocMem((long) newSize.Width * newSize.Height * spp * (this.BitsPerSample / 8), false);
                byte* src = (byte*) buffer.Address;
                byte* dst = (byte*) resized.Address;
                for (int y = 0; y < newSize.Height; y++)
                {
                    // Source rows y0 to y1 - 1 cover output row y. The long product keeps y *
                    // Height from overflowing int. Example: 10 rows to 4 gives source rows 0-1,
                    // 2-4, 5-6 and 7-9.
                    int y0 = (int) ((long) y * this.Height / newSize.Height);
                    // The Max keeps at least one source row when enlarging. Example: 2 rows to 4
                    // gives source rows 0, 0, 1, 1, so enlarging repeats pixels.
                    int y1 = Math.Max(y0 + 1, (int) ((long) (y + 1) * this.Height / newSize.Height));
                    for (int x = 0; x < newSize.Width; x++)
                    {
                        // Columns follow the same rule as rows.
                        int x0 = (int) ((long) x * this.Width / newSize.Width);
                        int x1 = Math.Max(x0 + 1, (int) ((long) (x + 1) * this.Width / newSize.Width));
                        for (int c = 0; c < spp; c++)
                        {
                            double sum = 0;
                            for (int sy = y0; sy < y1; sy++)
                            {
                                for (int sx = x0; sx < x1; sx++)
                                {
                                    sum += GetSample(src, ((long) sy * this.Width + sx) * spp + c);
                                }
                            }
                            // The sum is divided by the number of source pixels in the box;
                            // SetSample rounds the result for 8-bit samples.
                            SetSample(dst, ((long) y * newSize.Width + x) * spp + c, sum / ((y1 - y0) * (x1 - x0)));
                        }
                    }
                }
                // The old buffer is freed here, once the loop has finished reading it. Size
                // changes last because the loop uses the old Width and Height.
                this.ImageBuffer = resized;
            }
            this.Size = newSize;
        }

        /// <summary>
        /// The pixels as a bitmap; float samples are clamped to 0..1 and scaled to 8 bits.
        /// </summary>
        public unsafe Bitmap GetAsBitmap()
        {
            int spp = samplesPerPixel;
            // The bitmap format matches the sample count. System.Drawing keeps these formats in B,
            // G, R (and A) byte order, the order of the buffer, so samples copy straight across.
            Bitmap bitmap = new Bitmap(this.Width, this.Height, spp == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            byte* src = (byte*) buffer.Address;
            for (int y = 0; y < this.Height; y++)
            {
                // Bitmap rows are Stride bytes apart, which can be more than Width * spp because
                // of padding, while buffer rows are packed.
                byte* row = (byte*) data.Scan0 + (long) y * data.Stride;
                for (int i = 0; i < this.Width * spp; i++)
                {
                    double v = GetSample(src, (long) y * this.Width * spp + i);
                    // 8-bit samples copy unchanged; float samples are clamped and rounded.
                    // Example: 0.5 gives 0.5 * 255 + 0.5 = 128.
                    row[i] = this.BitsPerSample == 8 ? (byte) v : (byte) (v <= 0 ? 0 : v >= 1 ? 255 : v * 255 + 0.5);
                }
            }
            // The returned bitmap belongs to the caller, who disposes it.
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public void Dispose()
        {
            // Frees the pixels through the ImageBuffer setter; the description and EXIF data stay
            // usable afterwards.
            this.ImageBuffer = null;
        }

        private unsafe double GetSample(byte* p, long i)
        {
            // i counts samples, not bytes. For float samples the pointer is cast before indexing,
            // so i addresses the i-th float.
            return this.BitsPerSample == 8 ? p[i] : ((float*) p)[i];
        }

        private unsafe void SetSample(byte* p, long i, double v)
        {
            if (this.BitsPerSample == 8)
            {
                // Adding 0.5 before truncating rounds to the nearest byte, so 127.6 gives 128. The
                // value is an average of bytes, so it never passes 255.5 and fits in a byte.
                p[i] = (byte) (v + 0.5);
            }
            else
            {
                ((float*) p)[i] = (float) v;
            }
        }

        private unsafe void SetBuffer(Bitmap bitmap)
        {
            // Set first, so the Width and Height used below come from the bitmap.
            this.Size = bitmap.Size;
            int rowBytes = this.Width * samplesPerPixel;
            // LockBits with an explicit format converts the pixels to 24 or 32 bits per pixel,
            // whatever format the bitmap is stored in.
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly,
                samplesPerPixel == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            PBuffer pixels = MemoryManager.AllocMem((long) rowBytes * this.Height, false);
            for (int y = 0; y < this.Height; y++)
            {
                // Copies row by row to drop the Stride padding, giving the packed layout the rest
                // of the class reads.
                Buffer.MemoryCopy((byte*) data.Scan0 + (long) y * data.Stride, (byte*) pixels.Address + (long) y * rowBytes, rowBytes, rowBytes);
            }
            bitmap.UnlockBits(data);
            this.ImageBuffer = pixels;
        }

        private static EImageFormatType GetFormat(System.Drawing.Imaging.ImageFormat format, string fileName)
        {
            if (format.Equals(System.Drawing.Imaging.ImageFormat.Jpeg)) return EImageFormatType.JPEG;
            if (format.Equals(System.Drawing.Imaging.ImageFormat.Png)) return EImageFormatType.PNG;
            if (format.Equals(System.Drawing.Imaging.ImageFormat.Tiff)) return EImageFormatType.TIFF;
            if (format.Equals(System.Drawing.Imaging.ImageFormat.Bmp)) return EImageFormatType.BMP;
            // Formats other than JPEG, PNG, TIFF and BMP are refused, even when System.Drawing
            // decoded them.
            throw new CantOpenImageException(fileName);
        }

        #region EXIF

        /// <summary>
        /// le selects little-endian ("II") byte order; otherwise the bytes are read big-endian
        /// ("MM").
        /// </summary>
        private static int Short(byte[] d, int o, bool le)
        {
            return le ? d[o] | d[o + 1] << 8 : d[o] << 8 | d[o + 1];
        }

        private static int Int(byte[] d, int o, bool le)
        {
            return le ? d[o] | d[o + 1] << 8 | d[o + 2] << 16 | d[o + 3] << 24 : d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3];
        }

        private static bool Matches(byte[] d, int o, string text)
        {
            // The bounds are checked first, so text that would run past the end gives false rather
            // than an exception.
            return o + text.Length <= d.Length && Encoding.ASCII.GetString(d, o, text.Length) == text;
        }

        /// <summary>
        /// Reads the EXIF block and the ICC profile from the APP1 and APP2 segments before the image data.
        /// </summary>
        private void ReadJpegSegments(byte[] d)
        {
            MemoryStream icc = new MemoryStream();
            // Starts past the 2-byte start-of-image marker. Each segment is FF, a marker byte,
            // then a big-endian length that counts its own 2 bytes but not the marker.
            int pos = 2;
            // Stops at the start-of-scan marker FF DA, at a byte that is not FF, or at the end of
            // the data.
            while (pos + 4 <= d.Length && d[pos] == 0xFF && d[pos + 1] != 0xDA)
            {
                int length = d[pos + 2] << 8 | d[pos + 3];
                int body = pos + 4;
                if (d[pos + 1] == 0xE1 && Matches(d, body, "Exif\0\0"))
                {
                    try
                    {
                        // EXIF offsets are relative to the TIFF header, which follows the 6-byte
                        // Exif identifier.
                        ReadTiff(d, body + 6);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // A damaged EXIF block leaves the values read so far.
                    }
                }
                else if (d[pos + 1] == 0xE2 && Matches(d, body, "ICC_PROFILE\0"))
                {
                    // The profile data starts after the 12-byte identifier and two more bytes. The
                    // body is length - 2 bytes, so length - 16 of them are profile data. Pieces
                    // are appended in the order the segments appear in the file.
                    icc.Write(d, body + 14, length - 16);
                }
                // 2 for the marker, plus length, which already counts the 2 length bytes.
                pos += 2 + length;
            }
            if (icc.Length > 0)
            {
                this.IccProfile = icc.ToArray();
                this.ProfileLen = this.IccProfile.Length;
            }
        }

        /// <summary>
        /// Reads a TIFF structure starting at start: IFD0 (size, orientation, EXIF IFD) and IFD1 (thumbnail).
        /// </summary>
        private void ReadTiff(byte[] d, int start)
        {
            // 'I' means the "II" little-endian order; any other first byte is read as big-endian.
            // Bytes 4 to 7 hold the offset of IFD0.
            bool le = d[start] == 'I';
            int next = ReadIfd(d, start, le, Int(d, start + 4, le));
            // IFD0's next-IFD offset leads to IFD1, where the thumbnail tags live; zero means
            // there is none.
            if (next > 0)
            {
                ReadIfd(d, start, le, next);
            }
        }

        private int ReadIfd(byte[] d, int start, bool le, int offset)
        {
            int pos = start + offset;
            int count = Short(d, pos, le);
            int thumbOffset = 0;
            int thumbLength = 0;
            for (int i = 0; i < count; i++)
            {
                // Each entry is 12 bytes: tag, type, count, then a 4-byte value or offset.
                int entry = pos + 2 + i * 12;
                int type = Short(d, entry + 2, le);
                // A type 3 (SHORT) value sits in the first two bytes of the field; every other
                // type is read as 4 bytes.
                int value = type == 3 ? Short(d, entry + 8, le) : Int(d, entry + 8, le);
                // For RATIONAL (5) and SRATIONAL (10), value is an offset from the TIFF header to
                // a 4-byte numerator followed by a 4-byte denominator.
                bool rational = type == 5 || type == 10;
                int num = rational ? Int(d, start + value, le) : 0;
                int den = rational ? Int(d, start + value + 4, le) : 0;
                switch (Short(d, entry, le))
                {
                    // ImageWidth and ImageLength only fill a size not found yet. PixelXDimension
                    // and PixelYDimension from the EXIF IFD overwrite whatever was read before
                    // them.
                    case 0x0100: if (tagWidth == 0) tagWidth = value; break;
                    case 0x0101: if (tagHeight == 0) tagHeight = value; break;
                    case 0xA002: tagWidth = value; break;
                    case 0xA003: tagHeight = value; break;
                    // Orientation; the last IFD read that holds this tag sets Flip.
                    case 0x0112: this.Flip = value; break;
                    // Follows the EXIF sub-IFD at once; its next-IFD value is ignored.
                    case 0x8769: ReadIfd(d, start, le, value); break;
                    // Offset and length are kept only when both turn up in this same IFD.
                    case 0x0201: thumbOffset = value; break;
                    case 0x0202: thumbLength = value; break;
                    case 0x829A:
                        this.ExifBuffer[(int) EExifType.ExposureTimeNumerator] = num;
                        this.ExifBuffer[(int) EExifType.ExposureTimeDenominator] = den;
                        break;
                    case 0x829D:
                        this.ExifBuffer[(int) EExifType.ApertureNumerator] = num;
                        this.ExifBuffer[(int) EExifType.ApertureDenominator] = den;
                        break;
                    case 0x8827: this.ExifBuffer[(int) EExifType.ISO] = value; break;
                    // Stored in thousandths, rounded: a bias of -2/3 gives -667, and a zero
                    // denominator stores 0.
                    case 0x9204: this.ExifBuffer[(int) EExifType.ExposureBias] = den == 0 ? 0 : (int) Math.Round(num * 1000.0 / den); break;
                }
            }
            if (thumbOffset > 0 && thumbLength > 0)
            {
                thumbnailData = new byte[thumbLength];
                // The thumbnail offset is relative to the TIFF header, like the other offsets.
                Array.Copy(d, start + thumbOffset, thumbnailData, 0, thumbLength);
            }
            // The 4-byte next-IFD offset follows the last entry.
            return Int(d, pos + 2 + count * 12, le);
        }

        #endregion

        #region Radiance HDR

        private static bool IsHdr(byte[] d)
        {
            // Recognized only by the signature at the very start of the file.
            return Matches(d, 0, "#?RADIANCE") || Matches(d, 0, "#?RGBE");
        }

        private static string ReadLine(byte[] d, ref int pos)
        {
            int start = pos;
            while (d[pos] != '\n')
            {
                pos++;
            }
            // pos ends just past the newline, and the returned text leaves the newline out.
            return Encoding.ASCII.GetString(d, start, pos++ - start);
        }

        /// <summary>
        /// Reads the header lines up to the empty one and the "-Y height +X width" line; returns where the pixels start.
        /// </summary>
        private int ReadHdrHeader(byte[] d)
        {
            int pos = 0;
            // Skips every line up to and including the first empty one, the signature line among
            // them.
            while (ReadLine(d, ref pos).Length > 0)
            {
            }
            // Example: "-Y 768 +X 1024" gives height 768 and width 1024; any other orientation is
            // refused.
            string[] resolution = ReadLine(d, ref pos).Split(' ');
            if (resolution.Length != 4 || resolution[0] != "-Y" || resolution[2] != "+X")
            {
                throw new CantOpenImageException(this.FileName);
            }
            this.Size = new Size(int.Parse(resolution[3]), int.Parse(resolution[1]));
            this.samplesPerPixel = 3;
            return pos;
        }

        /// <summary>
        /// Decodes RGBE scan lines, run-length encoded or flat, into float samples.
        /// </summary>
        private unsafe void LoadHdrPixels(byte[] d, int pos)
        {
            int w = this.Width;
            float[] scale = new float[256];
            // scale[e] is 2^(e - 128) divided by 256, so a mantissa byte times scale[e] is the
            // float value; e = 0 stays 0 and gives black. Example: mantissa 128 with exponent 129
            // gives 128 * 2^-7 = 1.0.
            for (int e = 1; e < 256; e++)
            {
                scale[e] = (float) Math.Pow(2, e - 136);
            }
            PBuffer pixels = MemoryManager.AllocMem((long) w * this.Height * 3 * sizeof(float), false);
            float* dst = (float*) pixels.Address;
            // One scan line of R, G, B, E bytes per pixel, reused for every row.
            byte[] line = new byte[w * 4];
            for (int y = 0; y < this.Height; y++)
            {
                // A run-length line starts with 2, 2 and the width as a big-endian 16-bit number.
                // Only widths 8 to 32767 use it; any other line is read as flat RGBE bytes.
                if (w >= 8 && w < 0x8000 && d[pos] == 2 && d[pos + 1] == 2 && (d[pos + 2] << 8 | d[pos + 3]) == w)
                {
                    pos += 4;
                    // Each of the four components is stored for the whole line before the next one
                    // begins, and is interleaved into line at x * 4 + c.
                    for (int c = 0; c < 4; c++)
                    {
                        for (int x = 0; x < w; )
                        {
                            int n = d[pos++];
                            // A count above 128 repeats the next byte count - 128 times; a count
                            // of 1 to 128 copies that many literal bytes.
                            if (n > 128)
                            {
                                byte v = d[pos++];
                                for (n -= 128; n > 0; n--) line[x++ * 4 + c] = v;
                            }
                            else if (n == 0)
                            {
                                // This runs from LoadBuffer, outside the constructor's try, so it
                                // reaches the caller as InvalidDataException.
                                throw new InvalidDataException("Empty run in " + this.FileName);
                            }
                            else
                            {
                                for (; n > 0; n--) line[x++ * 4 + c] = d[pos++];
                            }
                        }
                    }
                }
                else
                {
                    // Flat line: 4 bytes per pixel copied as they are.
                    Array.Copy(d, pos, line, 0, w * 4);
                    pos += w * 4;
                }
                for (int x = 0; x < w; x++)
                {
                    float f = scale[line[x * 4 + 3]];
                    float* p = dst + ((long) y * w + x) * 3;
                    // Written as B, G, R to match the order of the 8-bit samples.
                    p[0] = line[x * 4 + 2] * f;
                    p[1] = line[x * 4 + 1] * f;
                    p[2] = line[x * 4] * f;
                }
            }
            this.ImageBuffer = pixels;
        }

        #endregion
    }
}
