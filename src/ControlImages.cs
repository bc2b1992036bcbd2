using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    /// The skin images the K controls draw with. Images come from the embedded ZaltaNix.ControlImages
    /// resources. A sprite holds its states stacked vertically; unless a cell size is given, each state
    /// is a square as wide as the sprite. Images, their nine parts and joined controls are kept once made
    /// and are owned here: callers must not dispose them.
    /// </summary>
    public static class ControlImages
    {
        private static readonly ResourceManager resources = new ResourceManager("ZaltaNix.ControlImages", typeof(ControlImages).Assembly);
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
        private static readonly Dictionary<Bitmap, Bitmap[]> slices = new Dictionary<Bitmap, Bitmap[]>();
        private static readonly Dictionary<Tuple<Bitmap[], Size, bool>, Bitmap> joinedControls = new Dictionary<Tuple<Bitmap[], Size, bool>, Bitmap>();
        private static Brush defaultFontBrush;

        /// <summary>
        /// The brush of text drawn on a light skin.
        /// </summary>
        public static Brush DefaultFontBrush
        {
            get
            {
                if (defaultFontBrush == null)
                {
                    defaultFontBrush = new SolidBrush(QuarevelConstants.ColorForeDark);
                }
                return defaultFontBrush;
            }
        }

        /// <summary>
        /// The name of the light variant of an image when light is true, else the name itself.
        /// </summary>
        public static string GetSkinDependentFileName(string name, bool light)
        {
            return light && name != null ? name + "_Light" : name;
        }

        /// <summary>
        /// The image scaled to the screen's DPI.
        /// </summary>
        public static Bitmap GetImage(string name)
        {
            return GetImage(name, GraphicsUtils.DpiRatioX);
        }

        /// <summary>
        /// The image scaled by scale; -1 gives it as stored.
        /// </summary>
        public static Bitmap GetImage(string name, float scale)
        {
            if (name == null)
            {
                return null;
            }
            string key = name + "|" + scale;
            Bitmap image;
            if (!images.TryGetValue(key, out image))
            {
                Bitmap stored = (Bitmap)resources.GetObject(name);
                if (stored == null)
                {
                    throw new ArgumentException("No skin image named " + name, "name");
                }
                image = scale == -1 || scale == 1 ? stored : Resize(stored, new Size((int)Math.Round(stored.Width * scale), (int)Math.Round(stored.Height * scale)));
                images[key] = image;
            }
            return image;
        }

        /// <summary>
        /// The image scaled by scale (-1: as stored). The skin art holds its own shadow, which is kept whatever drawShadow says.
        /// </summary>
        public static Bitmap GetImage(string name, float scale, bool drawShadow)
        {
            return GetImage(name, scale);
        }

        /// <summary>
        /// The first state of a sprite.
        /// </summary>
        public static Bitmap GetImage(string name, bool drawShadow)
        {
            return GetImage(name, drawShadow, 0);
        }

        /// <summary>
        /// The state of a sprite at index direction, its states being squares as wide as the DPI-scaled sprite.
        /// </summary>
        public static Bitmap GetImage(string name, bool drawShadow, int direction)
        {
            Bitmap image = GetImage(name);
            return image == null ? null : GetImage(name, drawShadow, direction, new Size(image.Width, image.Width));
        }

        /// <summary>
        /// The state of a sprite at index direction, its states being cells of the given size stacked
        /// vertically in the DPI-scaled sprite.
        /// </summary>
        public static Bitmap GetImage(string name, bool drawShadow, int direction, Size size)
        {
            Bitmap image = GetImage(name);
            if (image == null)
            {
                return null;
            }
            string key = name + "|" + direction + "|" + size;
            Bitmap state;
            if (!images.TryGetValue(key, out state))
            {
                state = Crop(image, new Rectangle(0, direction * size.Height, size.Width, size.Height));
                images[key] = state;
            }
            return state;
        }

        /// <summary>
        /// Nine parts of an image, with corners a third of its smaller side; the same parts each time, so
        /// that joining them again finds the joined control already made.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image)
        {
            Bitmap[] parts;
            if (!slices.TryGetValue(image, out parts))
            {
                parts = SliceImage(image, Math.Min(image.Width, image.Height) / 3);
                slices[image] = parts;
            }
            return parts;
        }

        /// <summary>
        /// Nine parts of an image, with square corners of cornerSize.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, int cornerSize)
        {
            return SliceImage(image, new Padding(cornerSize));
        }

        /// <summary>
        /// Nine parts of the cell at row in a strip of cells of cellSize stacked vertically; a strip of
        /// one slice a row (rowNumber 1) gives the whole cell, which is stretched when joined.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, int row, Size cellSize, int rowNumber)
        {
            Bitmap cell = Crop(image, new Rectangle(0, row * cellSize.Height, cellSize.Width, cellSize.Height));
            return rowNumber == 1 ? new Bitmap[] { cell } : SliceImage(cell);
        }

        /// <summary>
        /// Nine parts of the state at index of a sprite of cells of cellSize, cut at the padding's margins.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, bool drawShadow, int index, Size cellSize, Padding padding)
        {
            return SliceImage(Crop(image, new Rectangle(0, index * cellSize.Height, cellSize.Width, cellSize.Height)), padding);
        }

        /// <summary>
        /// Nine parts: top-left, top, top-right, left, centre, right, bottom-left, bottom, bottom-right.
        /// </summary>
        private static Bitmap[] SliceImage(Bitmap image, Padding margins)
        {
            int[] xs = { 0, margins.Left, image.Width - margins.Right, image.Width };
            int[] ys = { 0, margins.Top, image.Height - margins.Bottom, image.Height };
            Bitmap[] parts = new Bitmap[9];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    parts[row * 3 + col] = Crop(image, Rectangle.FromLTRB(xs[col], ys[row], xs[col + 1], ys[row + 1]));
                }
            }
            return parts;
        }

        /// <summary>
        /// The parts joined at size: corners as they are, edges and centre stretched between them; one part
        /// is stretched whole. Null for an empty size. smooth interpolates the stretched parts.
        /// </summary>
        public static Bitmap BuildJoinedControl(Bitmap[] parts, Size size, bool smooth)
        {
            if (parts == null || size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            Tuple<Bitmap[], Size, bool> key = Tuple.Create(parts, size, smooth);
            Bitmap joined;
            if (joinedControls.TryGetValue(key, out joined))
            {
                return joined;
            }
            joined = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(joined))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                g.InterpolationMode = smooth ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                if (parts.Length == 1)
                {
                    Draw(g, parts[0], new Rectangle(Point.Empty, size), attributes);
                }
                else
                {
                    int left = Math.Min(parts[0].Width, size.Width / 2);
                    int top = Math.Min(parts[0].Height, size.Height / 2);
                    int right = Math.Min(parts[8].Width, size.Width - left);
                    int bottom = Math.Min(parts[8].Height, size.Height - top);
                    int[] xs = { 0, left, size.Width - right, size.Width };
                    int[] ys = { 0, top, size.Height - bottom, size.Height };
                    for (int row = 0; row < 3; row++)
                    {
                        for (int col = 0; col < 3; col++)
                        {
                            Draw(g, parts[row * 3 + col], Rectangle.FromLTRB(xs[col], ys[row], xs[col + 1], ys[row + 1]), attributes);
                        }
                    }
                }
            }
            joinedControls[key] = joined;
            return joined;
        }

        /// <summary>
        /// True when the first opaque background behind the control is dark.
        /// </summary>
        public static bool IsDark(Control control)
        {
            Control c = control;
            while (c != null && c.BackColor.A < 255)
            {
                c = c.Parent;
            }
            Color back = c == null ? SystemColors.Control : c.BackColor;
            return back.GetBrightness() < 0.5f;
        }

        /// <summary>
        /// Multiplies the colour of every pixel of the image by level, keeping its transparency.
        /// </summary>
        public static void ChangeLightLevel(Bitmap image, float level)
        {
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color c = image.GetPixel(x, y);
                    image.SetPixel(x, y, Color.FromArgb(c.A, Math.Min(255, (int)(c.R * level)), Math.Min(255, (int)(c.G * level)), Math.Min(255, (int)(c.B * level))));
                }
            }
        }

        /// <summary>
        /// The width of the text in the control's font.
        /// </summary>
        public static int GetTextWidth(Control control, string text)
        {
            return TextRenderer.MeasureText(text, control.Font).Width;
        }

        private static void Draw(Graphics g, Bitmap part, Rectangle dest, ImageAttributes attributes)
        {
            if (dest.Width > 0 && dest.Height > 0 && part.Width > 0 && part.Height > 0)
            {
                g.DrawImage(part, dest, 0, 0, part.Width, part.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        private static Bitmap Crop(Bitmap image, Rectangle rect)
        {
            Bitmap part = new Bitmap(Math.Max(1, rect.Width), Math.Max(1, rect.Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(part))
            {
                g.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }
            return part;
        }

        private static Bitmap Resize(Bitmap image, Size size)
        {
            Bitmap resized = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(Point.Empty, size));
            }
            return resized;
        }
    }
}
