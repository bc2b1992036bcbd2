/*
 * Tests how PhotosListView and ImagePreviewUserControl load photos from disk. Each test writes
 * synthetic JPEG, Radiance and TIFF files into a temporary directory for that test instance, then
 * passes their paths to LoadPhotos or LoadImage. It pumps the message queue with
 * Application.DoEvents and reads back grid cells, labels, panels and photo objects. The JPEG
 * writer builds a small little-endian TIFF/EXIF block by hand and splices it in as an APP1
 * segment, so each file can set its own exposure time, f-number, ISO, orientation and embedded
 * thumbnail. LoadUnknownExposures is shared setup for tests that need three files without EXIF
 * whose load order differs from their sorted order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Xunit;

namespace ZaltaNix.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own directory and at most
    /// one shown form; Dispose closes that form and removes the directory together with every file
    /// written into it.
    /// </summary>
    public class PhotoLoadingTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) keeps the directories of concurrent
        /// runs apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "zn-photos-" + Guid.NewGuid().ToString("N"));
        private Form form;

        public PhotoLoadingTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Dispose();
            }
            // Deleted recursively, since the tests leave their written files inside.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A JPEG whose left and right halves have the given colours.
        /// </summary>
        private static byte[] Jpeg(int width, int height, Color left, Color right)
        {
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(new SolidBrush(left), 0, 0, width / 2, height);
                    // The right half starts at width / 2 and takes width - width / 2 columns, so
                    // an odd width such as 33 gives 16 left and 17 right columns with none left
                    // unpainted.
                    g.FillRectangle(new SolidBrush(right), width / 2, 0, width - width / 2, height);
                }
                // The returned bytes begin with the 2-byte JPEG start-of-image marker, which
                // WriteJpeg relies on when it splices its APP1 segment in after them.
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the full path, which is what LoadPhotos and LoadImage are given.
        /// </summary>
        private string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Writes a grey JPEG; with exposure data it gets an EXIF block (orientation, exposure time,
        /// f-number in tenths, ISO) and, when given, an embedded thumbnail.
        /// </summary>
        private string WriteJpeg(string name, int grey, int expNum = 0, int expDen = 0, int fNumber = 0, int iso = 0,
            int orientation = 1, byte[] thumbnail = null, int width = 64, int height = 48)
        {
            Color color = Color.FromArgb(grey, grey, grey);
            byte[] jpeg = Jpeg(width, height, color, color);
            // A file with neither an exposure denominator nor a thumbnail is written plain; a
            // thumbnail alone still gets the full EXIF block, with zero exposure values.
            if (expDen == 0 && thumbnail == null)
            {
                return Write(name, jpeg);
            }
            // Little-endian TIFF: IFD0 at 8, EXIF IFD at 38, rationals at 80, IFD1 at 96, thumbnail at 126.
            List<byte> t = new List<byte> { (byte) 'I', (byte) 'I', 42, 0 };
            // Bytes are appended in little-endian order to match the "II" header; u32 writes its
            // low 16 bits first, and entry writes one 12-byte IFD entry: tag, type, count 1 and
            // the value, which for a rational is an offset instead.
            Action<int> u16 = v => { t.Add((byte) v); t.Add((byte) (v >> 8)); };
            Action<int> u32 = v => { u16(v & 0xFFFF); u16(v >> 16); };
            Action<int, int, int> entry = (tag, type, value) => { u16(tag); u16(type); u32(1); u32(value); };
            // Offset of IFD0 from the start of the TIFF header: the 8 header bytes come straight
            // before it.
            u32(8);
            // IFD0 has a 2-byte count, two 12-byte entries and a 4-byte next-IFD offset, 30 bytes
            // in all, so the EXIF IFD starts at 8 + 30 = 38; the next-IFD offset points to IFD1
            // only when a thumbnail follows.
            u16(2); entry(0x0112, 3, orientation); entry(0x8769, 4, 38); u32(thumbnail == null ? 0 : 96);
            // The EXIF IFD takes 2 + 3 × 12 + 4 = 42 bytes and ends at 80, where the two rationals
            // (type 5) start; ISO is a short stored directly in its entry.
            u16(3); entry(0x829A, 5, 80); entry(0x829D, 5, 88); entry(0x8827, 3, iso); u32(0);
            // Exposure time is expNum/expDen at bytes 80..87, and the f-number is fNumber/10 at
            // 88..95, so 56 gives f/5.6; IFD1 therefore starts at 96.
            u32(expNum); u32(expDen); u32(fNumber); u32(10);
            if (thumbnail != null)
            {
                // IFD1 is again 30 bytes, and 96 + 30 = 126, so the thumbnail bytes appended next
                // sit at the offset given by its first entry, with their length in the second.
                u16(2); entry(0x0201, 4, 126); entry(0x0202, 4, thumbnail.Length); u32(0);
                t.AddRange(thumbnail);
            }
            // The APP1 length counts its own 2 bytes and the 6-byte "Exif\0\0" identifier besides
            // the TIFF data, but not the 0xFF 0xE1 marker.
            int length = 8 + t.Count;
            // The length is stored big-endian, as JPEG segment lengths are, so the TIFF data plus
            // 8 must stay below 65536 bytes.
            byte[] app1 = new byte[] { 0xFF, 0xE1, (byte) (length >> 8), (byte) length }.Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(t).ToArray();
            // The segment goes right after the start-of-image marker, ahead of every segment the
            // encoder wrote.
            return Write(name, jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray());
        }

        /// <summary>
        /// An 8 x 2 Radiance file, run-length encoded (a literal of two, then a run of six a channel), each
        /// pixel R 1.0, G 0.5, B 0.25.
        /// </summary>
        private string WriteHdr(string name)
        {
            // The header ends with a blank line; "-Y 2 +X 8" gives 2 scanlines of 8 pixels, stored
            // top to bottom.
            List<byte> d = new List<byte>(Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y 2 +X 8\n"));
            for (int y = 0; y < 2; y++)
            {
                // Each scanline opens with 2, 2 and then the width as a big-endian pair (0, 8),
                // which marks it as run-length encoded.
                d.AddRange(new byte[] { 2, 2, 0, 8 });
                // The four components of each pixel (three mantissas and the shared exponent) are
                // encoded as separate streams, one after another.
                foreach (byte v in new byte[] { 128, 64, 32, 129 })
                {
                    // For each component, count 2 is followed by two literal bytes, then 128 + 6
                    // means the next byte repeats six times, giving the 8 values of a scanline.
                    d.AddRange(new byte[] { 2, v, v, 128 + 6, v });
                }
            }
            return Write(name, d.ToArray());
        }

        /// <summary>
        /// The hosting form is kept in the field so that Dispose closes it.
        /// </summary>
        private PhotosListView ShowList()
        {
            PhotosListView view = new PhotosListView();
            form = TestForms.Show(view);
            return view;
        }

        /// <summary>
        /// Reads the displayed text of one column from top to bottom, so the assertions see the
        /// grid's sort order and formatting, such as the two spaces before file names.
        /// </summary>
        private static string[] Column(DataGridView grid, string column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].FormattedValue.ToString()).ToArray();
        }

        /// <summary>
        /// Three exposures without EXIF data, loaded out of brightness order.
        /// </summary>
        private PhotosListView LoadUnknownExposures(out DataGridView grid)
        {
            PhotosListView view = ShowList();
            // Greys 40, 200 and 100 are loaded in the order dark, bright, mid, so sorting by
            // estimated brightness must reorder them to bright, mid, dark; no EXIF is written
            // because expDen stays 0.
            string[] files = { WriteJpeg("dark.jpg", 40), WriteJpeg("bright.jpg", 200), WriteJpeg("mid.jpg", 100) };
            Assert.Equal(ESourceChooserFormCase.ImagesNotSelected, view.LoadPhotos(files));
            // Pumps pending window messages so that work queued by the view after loading has run
            // before the grid is read.
            Application.DoEvents();
            grid = TestForms.Find<DataGridView>(view, "dgrImages");
            return view;
        }

        [Fact]
        public void OneJpegIsLdrSingleWithItsEmbeddedThumbnail()
        {
            PhotosListView view = ShowList();
            byte[] thumb = Jpeg(32, 24, Color.Red, Color.Blue);
            // A 320 × 240 image at 1/60 s, f/5.6 and ISO 200, carrying a 32 × 24 thumbnail whose
            // left half is red and right half blue.
            string file = WriteJpeg("single.jpg", 128, 1, 60, 56, 200, thumbnail: thumb, width: 320, height: 240);

            Assert.Equal(ESourceChooserFormCase.LdrSingle, view.LoadPhotos(new[] { file }));
            Application.DoEvents();

            DataGridView grid = TestForms.Find<DataGridView>(view, "dgrImages");
            Bitmap shown = (Bitmap) grid.Rows[0].Cells["Image"].Value;
            Assert.Equal(new Size(32, 24), shown.Size);
            // Red at x 4 and blue at x 28 can only come from the embedded thumbnail, since the
            // main image is a uniform grey of 128.
            Assert.True(shown.GetPixel(4, 12).R > 200 && shown.GetPixel(28, 12).B > 200);
            Assert.False(view.ThumbnailsCouldNotBeLoaded);
            Assert.False(view.IsSingleRaw);
        }

        [Fact]
        public void OneHdrFileIsHdrFileWithAClampedThumbnail()
        {
            PhotosListView view = ShowList();

            // A single .hdr file yields HdrFile rather than LdrSingle and is read at 32 bits per
            // sample.
            Assert.Equal(ESourceChooserFormCase.HdrFile, view.LoadPhotos(new[] { WriteHdr("scene.hdr") }));
            Application.DoEvents();

            Assert.Equal(32, view.AllLoadedPhotos[0].BitsPerSample);
            Bitmap shown = (Bitmap) TestForms.Find<DataGridView>(view, "dgrImages").Rows[0].Cells["Image"].Value;
            Assert.Equal(new Size(8, 2), shown.Size);
            // This is the last pixel of the last row; its components 1.0, 0.5 and 0.25 times 255
            // give 255, 128 and 64 after rounding.
            Color pixel = shown.GetPixel(7, 1);
            Assert.Equal(new[] { 255, 128, 64 }, new int[] { pixel.R, pixel.G, pixel.B });
        }

        [Fact]
        public void ARawFileIsNotDecodedAndGetsNoThumbnail()
        {
            PhotosListView view = ShowList();
            // The file is named .dng but holds plain TIFF data; the view still reads its 40 × 30
            // size, yet treats it as raw and shows no thumbnail.
            string file = Path.Combine(dir, "shot.dng");
            using (Bitmap bitmap = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            {
                // A TIFF structure, as TIFF-based raw files have.
                bitmap.Save(file, ImageFormat.Tiff);
            }

            Assert.Equal(ESourceChooserFormCase.LdrSingle, view.LoadPhotos(new[] { file }));
            Application.DoEvents();

            Assert.Equal(new Size(40, 30), view.AllLoadedPhotos[0].Size);
            Assert.True(view.IsSingleRaw);
            Assert.True(view.ThumbnailsCouldNotBeLoaded);
            // An empty image cell holds DBNull rather than a bitmap.
            Assert.IsType<DBNull>(TestForms.Find<DataGridView>(view, "dgrImages").Rows[0].Cells["Image"].Value);
        }

        [Fact]
        public void BracketedJpegsAreAMultiExposureSequenceWithTheirExifText()
        {
            PhotosListView view = ShowList();
            // Exposures of 1/500 s and 1/125 s at f/8, and 2.5 s (5/2) at f/5.6 (56 tenths), all
            // at ISO 100, with the greys rising in the same order.
            string[] files =
            {
                WriteJpeg("a.jpg", 60, 1, 500, 80, 100),
                WriteJpeg("b.jpg", 130, 1, 125, 80, 100),
                WriteJpeg("c.jpg", 220, 5, 2, 56, 100)
            };

            Assert.Equal(ESourceChooserFormCase.MultiExpoSequence, view.LoadPhotos(files));
            Application.DoEvents();

            DataGridView grid = TestForms.Find<DataGridView>(view, "dgrImages");
            Assert.Equal(3, grid.Rows.Count);
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.IsType<Bitmap>(r.Cells["Image"].Value));
            // Sorted by estimated exposure, brightest first.
            Assert.Equal(new[] { "  c.jpg", "  b.jpg", "  a.jpg" }, Column(grid, "FileName"));
            // As the expected strings show, times under a second appear as 1/denominator, longer
            // ones as decimals, and f-numbers without a trailing zero.
            Assert.Equal(new[] { "2.5 s, f/5.6, ISO 100", "1/125 s, f/8, ISO 100", "1/500 s, f/8, ISO 100" }, Column(grid, "Exposure"));
            string[] evs = Column(grid, "EV");
            Assert.StartsWith("+", evs[0]);
            // b.jpg, the middle exposure, is the reference at 0.00; the longer 2.5 s at the wider
            // f/5.6 gets a positive EV, and 1/500 s a negative one.
            Assert.Equal("0.00", evs[1]);
            Assert.StartsWith("-", evs[2]);
            // With EXIF exposures the EV column is read-only; the tests built on
            // LoadUnknownExposures assert the opposite.
            Assert.True(grid.Columns["EV"].ReadOnly);
            Assert.True(TestForms.Find<Panel>(view, "pnlInfoCheckedPhotos").Visible);
            Assert.False(TestForms.Find<Panel>(view, "panelBottom").Visible);
        }

        [Fact]
        public void JpegsWithoutExposureDataGetEstimatedEVsSortedByBrightness()
        {
            DataGridView grid;
            PhotosListView view = LoadUnknownExposures(out grid);

            Assert.Equal(new[] { "  bright.jpg", "  mid.jpg", "  dark.jpg" }, Column(grid, "FileName"));
            float[] evs = Column(grid, "EV").Select(float.Parse).ToArray();
            // The middle row is exactly 0, and greys 200 and 40 sit more than one stop away from
            // 100.
            Assert.True(evs[0] > 1 && evs[1] == 0 && evs[2] < -1);
            // The Exposure column is hidden because no file has exposure data, and the EV column
            // stays editable so values can be typed.
            Assert.False(grid.Columns["Exposure"].Visible);
            Assert.False(grid.Columns["EV"].ReadOnly);
            Assert.Equal(LocalText.TextEntryEVFormMissingMetadata, TestForms.Find<Label>(view, "lblNoDetection").Text);
            Assert.True(TestForms.Find<Panel>(view, "panelBottom").Visible);
        }

        [Fact]
        public void PhotosSharingOneExposureAreCountedInTheMessage()
        {
            PhotosListView view = ShowList();
            string[] files =
            {
                WriteJpeg("1.jpg", 60, 1, 60, 80, 100),
                WriteJpeg("2.jpg", 120, 1, 60, 80, 100),
                WriteJpeg("3.jpg", 180, 1, 15, 80, 100),
                WriteJpeg("4.jpg", 240, 1, 60, 80, 100)
            };

            // Three of the four files share 1/60 s, f/8 and ISO 100; only 3.jpg differs, at 1/15
            // s.
            Assert.Equal(ESourceChooserFormCase.ImagesNotSelected, view.LoadPhotos(files));
            Application.DoEvents();

            // The label spells out the count of shared exposures in words, and the Exposure column
            // stays visible because these files do carry EXIF data.
            Assert.Contains(" three ", TestForms.Find<Label>(view, "lblNoDetection").Text);
            Assert.True(TestForms.Find<DataGridView>(view, "dgrImages").Columns["Exposure"].Visible);
        }

        [Fact]
        public void AFileThatCannotBeOpenedIsPassedToTheCaller()
        {
            PhotosListView view = ShowList();
            string good = WriteJpeg("good.jpg", 100);
            string bad = Write("bad.jpg", Encoding.ASCII.GetBytes("not a picture"));

            // A readable file coming first does not prevent the exception for the unreadable
            // second one, and a path that does not exist raises the same type.
            Assert.Throws<CantOpenImageException>(() => view.LoadPhotos(new[] { good, bad }));
            Assert.Throws<CantOpenImageException>(() => view.LoadPhotos(new[] { Path.Combine(dir, "missing.jpg") }));
            // Neither failed call leaves the view in a loaded state.
            Assert.False(view.PhotosHaveBeenLoaded);
        }

        [Fact]
        public void CheckingRowsUpdatesTheSelectionAndTheNote()
        {
            DataGridView grid;
            PhotosListView view = LoadUnknownExposures(out grid);
            // The note switches between the two LocalText messages depending on whether at least
            // two rows are checked.
            Label note = TestForms.Find<Label>(view, "lblnfoCheckedPhotos1");
            int changes = 0;
            view.CheckStateChanged += (s, e) => changes++;
            // Acts as a user toggling a check box: the cell becomes current, enters edit mode and
            // takes the new value, and the dirty-state change is raised by hand so the view reacts
            // as it would to a click.
            Action<int, bool> check = (row, value) =>
            {
                grid.CurrentCell = grid.Rows[row].Cells["Checkbox"];
                grid.BeginEdit(true);
                ((IDataGridViewEditingCell) grid.CurrentCell).EditingCellFormattedValue = value;
                // What NotifyCurrentCellDirty raises in .NET; Mono's raises nothing.
                ControlInput.Raise(grid, "OnCurrentCellDirtyStateChanged", EventArgs.Empty);
            };

            // All three rows start checked, so unchecking row 0 leaves two.
            check(0, false);
            Assert.Equal(2, view.NumberOfSelectedPhotos);
            Assert.Equal(LocalText.TextMergeLoadsPhotoBelow, note.Text);

            check(2, false);
            // Row 0 is bright.jpg, row 2 dark.jpg: only mid.jpg (the third file) stays checked.
            Assert.Equal(1, view.NumberOfSelectedPhotos);
            Assert.Equal(new[] { "mid.jpg" }, view.SelectedPhotos.Select(p => Path.GetFileName(p.FileName)));
            // CheckablePhotos keeps load order (dark, bright, mid) rather than the grid's sorted
            // order, which is why only the third entry is true.
            Assert.Equal(new[] { false, false, true }, view.CheckablePhotos.Select(c => c.Checked));
            Assert.Equal(LocalText.TextMergeRequiresAtLeast2Photos, note.Text);
            // Each of the two toggles raised CheckStateChanged exactly once.
            Assert.Equal(2, changes);

            check(0, true);
            Assert.Equal(2, view.NumberOfSelectedPhotos);
            Assert.Equal(LocalText.TextMergeLoadsPhotoBelow, note.Text);
        }

        [Fact]
        public void SpacingTypedEVsAndApplyEVChange()
        {
            DataGridView grid;
            PhotosListView view = LoadUnknownExposures(out grid);
            string[] estimates = Column(grid, "EV");
            ComboBox spacing = TestForms.Find<ComboBox>(view, "cbxSpacing");

            // Spacing index 7 replaces the estimates with even steps of 2 EV around the middle
            // row; index 0 brings the original estimates back unchanged.
            spacing.SelectedIndex = 7;
            Assert.Equal(new[] { "+2.00", "0.00", "-2.00" }, Column(grid, "EV"));
            spacing.SelectedIndex = 0;
            Assert.Equal(estimates, Column(grid, "EV"));

            // Row 1 (mid.jpg) gets a typed value.
            grid.CurrentCell = grid.Rows[1].Cells["EV"];
            grid.BeginEdit(true);
            // The text is formatted in the current culture and committed through the editing
            // control and EndEdit, the same path that typed input takes.
            grid.EditingControl.Text = (-1.5f).ToString();
            Assert.True(grid.EndEdit());
            Application.DoEvents();
            Assert.Equal("-1.50", Column(grid, "EV")[1]);

            // ApplyEVChange stores each EV in thousandths as the exposure bias, so -1.5 becomes
            // -1500; the exposure time denominator stays 0 for these files without EXIF.
            view.ApplyEVChange();
            // AllLoadedPhotos is in load order: index 2 is mid.jpg even though its grid row is 1,
            // and index 1 is bright.jpg, whose estimate above +1 EV becomes a bias above 1000.
            int[] mid = view.AllLoadedPhotos[2].ExifBuffer;
            Assert.Equal(-1500, mid[(int) EExifType.ExposureBias]);
            Assert.Equal(0, mid[(int) EExifType.ExposureTimeDenominator]);
            Assert.True(view.AllLoadedPhotos[1].ExifBuffer[(int) EExifType.ExposureBias] > 1000);
        }

        [Fact]
        public void PreviewShowsAnUprightThumbnailWithDepthAndSize()
        {
            ImagePreviewUserControl preview = new ImagePreviewUserControl();
            form = TestForms.Show(preview);
            PictureBox box = TestForms.Find<PictureBox>(preview, "imgPreview");
            Label depth = TestForms.Find<Label>(preview, "lblPixelDepth");
            Label resolution = TestForms.Find<Label>(preview, "lblResolution");

            // Turned a quarter clockwise by orientation 6: the red left half of the thumbnail comes on top.
            byte[] thumb = Jpeg(160, 120, Color.Red, Color.Blue);
            // A 400 × 300 image with orientation 6 and a 160 × 120 thumbnail; the other arguments
            // are grey 90, 1/100 s, f/8 and ISO 100.
            preview.LoadImage(WriteJpeg("turned.jpg", 90, 1, 100, 80, 100, 6, thumb, 400, 300));
            Application.DoEvents();
            Bitmap shown = (Bitmap) box.Image;
            Assert.True(box.Visible);
            // The thumbnail is rotated to 120 × 160, with red at the top and blue at the bottom,
            // and the picture box takes a portrait shape.
            Assert.Equal(new Size(120, 160), shown.Size);
            Assert.True(shown.GetPixel(60, 20).R > 200 && shown.GetPixel(60, 140).B > 200);
            Assert.True(box.Height > box.Width);
            // Depth and size describe the full 400 × 300 image, not the thumbnail.
            Assert.Equal("Pixel depth: 24 bits", depth.Text);
            Assert.Equal("Size: 400 x 300 pixels", resolution.Text);

            preview.LoadImage(WriteJpeg("upright.jpg", 90, 1, 100, 80, 100, 1, thumb, 200, 150));
            Application.DoEvents();
            // Orientation 1 leaves the thumbnail as it is stored.
            Assert.Equal(new Size(160, 120), box.Image.Size);
            Assert.Equal("Size: 200 x 150 pixels", resolution.Text);

            // The file holds only a start-of-image marker and one zero byte; the preview hides its
            // picture box rather than throwing.
            preview.LoadImage(Write("broken.jpg", new byte[] { 0xFF, 0xD8, 0 }));
            Application.DoEvents();
            Assert.False(box.Visible);
        }
    }
}
