/*
 * Tests how ResizeControl fills its size list for an image and which size each entry maps to. It
 * also tests how the custom entry asks a static handler and stores the answer. Every test starts
 * from zeroed registry values and an en-US UI culture, because the entry texts and the real-estate
 * sizes depend on both. Dispose restores the saved values and the culture, and resets the handler,
 * which is static and would otherwise carry over into later tests.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;

namespace ZaltaNix.Tests
{
    public class ResizeControlTests : IDisposable
    {
        /// <summary>
        /// These are the registry values the control reads or writes; each is set to 0 before a
        /// test.
        /// </summary>
        private static readonly string[] Names = { "IsRealEstateMode", "ResizeSizeSelectedIndex", "ResizeSizeCustomWidth", "ResizeSizeCustomHeight" };
        private readonly object[] saved;
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

        public ResizeControlTests()
        {
            // SetRegistry returns the previous value, which is kept here in the same order so that
            // Dispose can put each one back.
            this.saved = Names.Select(n => TestForms.SetRegistry(n, 0)).ToArray();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            for (int i = 0; i < Names.Length; i++)
            {
                TestForms.SetRegistry(Names[i], this.saved[i]);
            }
            Thread.CurrentThread.CurrentUICulture = this.culture;
            ResizeControl.CustomResizeHandler = null;
        }

        private static ComboBox Sizes(ResizeControl control)
        {
            return (ComboBox)control.Controls.Find("cbxResizeSizes", true)[0];
        }

        /// <summary>
        /// The sizes offered for an image, in list order, each chosen in turn as the user would.
        /// </summary>
        private static Size[] Offered(Size image, out string[] texts)
        {
            ResizeControl control = new ResizeControl();
            using (Form form = TestForms.Show(control))
            {
                control.FormatTextForSize(image);
                ComboBox box = Sizes(control);
                texts = box.Items.Cast<string>().ToArray();
                // There is one size fewer than items, because the last entry is the custom size,
                // and selecting it would ask CustomResizeHandler instead of mapping to a fixed
                // size.
                Size[] sizes = new Size[box.Items.Count - 1];
                for (int i = 0; i < sizes.Length; i++)
                {
                    // Setting SelectedIndex runs the same change handling as a user's pick, and
                    // only then is SizeToResizeTo read.
                    box.SelectedIndex = i;
                    sizes[i] = control.SizeToResizeTo;
                }
                return sizes;
            }
        }

        [Fact]
        public void ListsTheSizesForTheImage()
        {
            string[] texts;
            // For 3000 × 2000, half is 1500 × 1000; the low-resolution entries fix the long side,
            // giving 2000 × 1024 / 3000 = 682.67 and 2000 × 800 / 3000 = 533.33, both truncated.
            Assert.Equal(new[] { new Size(3000, 2000), new Size(1500, 1000), new Size(1024, 682), new Size(800, 533) },
                Offered(new Size(3000, 2000), out texts));
            Assert.Equal(new[] { "Keep original size", "Half size", "Low resolution (1024 pixels)", "Low resolution (800 pixels)", "Custom size..." }, texts);
            // A portrait image gives the same sizes with width and height swapped.
            Assert.Equal(new[] { new Size(2000, 3000), new Size(1000, 1500), new Size(682, 1024), new Size(533, 800) },
                Offered(new Size(2000, 3000), out texts));

            // Real-estate mode adds the two MLS sizes for 4:3 images on an English UI only.
            TestForms.SetRegistry("IsRealEstateMode", 1);
            // For a 4:3 image the two MLS sizes, 1000 × 750 and 640 × 480, come right after keep
            // and half and before the low-resolution entries, which give exactly 1024 × 768 and
            // 800 × 600 at 4:3.
            Assert.Equal(new[] { new Size(1600, 1200), new Size(800, 600), new Size(1000, 750), new Size(640, 480), new Size(1024, 768), new Size(800, 600) },
                Offered(new Size(1600, 1200), out texts));
            Assert.Equal("MLS high resolution", texts[2]);
            Assert.Equal("MLS standard", texts[3]);
            // A 3:2 image, and a French UI even for a 4:3 image, keep the usual four sizes in
            // real-estate mode.
            Assert.Equal(4, Offered(new Size(3000, 2000), out texts).Length);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal(4, Offered(new Size(1600, 1200), out texts).Length);
        }

        [Fact]
        public void ASecondFormatKeepsTheMlsSizesInLine()
        {
            TestForms.SetRegistry("IsRealEstateMode", 1);
            ResizeControl control = new ResizeControl();
            using (Form form = TestForms.Show(control))
            {
                control.FormatTextForSize(new Size(1600, 1200));
                // Formatting the same size twice must not add the MLS entries again: 6 sizes plus
                // the custom entry make 7 items.
                control.FormatTextForSize(new Size(1600, 1200));
                Assert.Equal(7, Sizes(control).Items.Count);
                Assert.Equal("Low resolution (1024 pixels)", Sizes(control).Items[4]);
                Sizes(control).SelectedIndex = 4;
                Assert.Equal(new Size(1024, 768), control.SizeToResizeTo);

                // A 3:2 image after it drops the two MLS entries.
                control.FormatTextForSize(new Size(3000, 2000));
                // The list shrinks to 5 items and the 1024-pixel entry moves from index 4 to index
                // 2, now mapping to the 3:2 size 1024 × 682.
                Assert.Equal(5, Sizes(control).Items.Count);
                Assert.Equal("Low resolution (1024 pixels)", Sizes(control).Items[2]);
                Sizes(control).SelectedIndex = 2;
                Assert.Equal(new Size(1024, 682), control.SizeToResizeTo);
            }
        }

        [Fact]
        public void CustomSizeIsAskedForAndRemembered()
        {
            int requested = 0, asked = 0;
            // The handler receives the image size and the name passed to the constructor, and
            // answers 640 × 360; asked counts its calls.
            ResizeControl.CustomResizeHandler = (size, name) =>
            {
                asked++;
                Assert.Equal(new Size(3000, 2000), size);
                Assert.Equal("photo.jpg", name);
                return new Size(640, 360);
            };
            ResizeControl control = new ResizeControl("photo.jpg");
            control.CustomSizeRequested += (s, e) => requested++;
            using (Form form = TestForms.Show(control))
            {
                control.FormatTextForSize(new Size(3000, 2000));
                // Before any selection, the control offers the original size.
                Assert.Equal(new Size(3000, 2000), control.SizeToResizeTo);
                // Index 4 is the custom entry in the five-item list for a 3:2 image.
                Sizes(control).SelectedIndex = 4;
                Application.DoEvents();
                Assert.Equal(1, requested);
                Assert.Equal(1, asked);
                Assert.Equal(new Size(640, 360), control.SizeToResizeTo);
                // The entry's text now shows the chosen size, and both the index and the size are
                // saved to the registry.
                Assert.Equal("Custom size (640 x 360)", Sizes(control).Items[4]);
                Assert.Equal(4, RegistryAccess.ResizeSizeSelectedIndex);
                Assert.Equal(new Size(640, 360), RegistryAccess.ResizeSizeCustomSize);
            }

            // A fresh control, with real-estate mode still 0, restores the custom choice from the
            // registry for a different image without asking the handler again.
            ResizeControl next = new ResizeControl();
            using (Form form = TestForms.Show(next))
            {
                next.FormatTextForSize(new Size(4000, 3000));
                Assert.Equal(4, Sizes(next).SelectedIndex);
                Assert.Equal(new Size(640, 360), next.SizeToResizeTo);
                Assert.Equal("Custom size (640 x 360)", Sizes(next).Items[4]);
                // Leaving the custom entry asks nothing and saves the new index.
                Sizes(next).SelectedIndex = 3;
                Assert.Equal(1, asked);
                Assert.Equal(3, RegistryAccess.ResizeSizeSelectedIndex);
            }
        }
    }
}
