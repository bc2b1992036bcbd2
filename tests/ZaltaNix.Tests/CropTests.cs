/*
 * Tests the crop tool on a live viewer: a left-button drag draws the crop box, later drags on its
 * corners, edges or middle reshape or move it, and DoCrop cuts the photo to it. Each test gets a
 * fresh form from an ImageViewerTests instance, which Dispose closes.
 */
using System;
using System.Drawing;
using Quarevel.Imaging;
using Xunit;

namespace ZaltaNix.Tests
{
    public class CropTests : IDisposable
    {
        private ImageViewerTests host = new ImageViewerTests();
        private TestViewer viewer;
        private CropController crop;

        public CropTests()
        {
            // The whole 400x300 photo shows at zoom 1 from the control's corner, so client
            // points are photo pixels.
            viewer = host.ShowViewer(400, 300, 450, 350);
            crop = new CropController(viewer);
            // The handles' hit zones are one cursor in size; Mono reports the arrow as 0x0.
            viewer.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Press, one move, then release at the end point, which is the sequence the viewer sees
        /// from a real drag.
        /// </summary>
        private void Drag(int x1, int y1, int x2, int y2)
        {
            viewer.Down(x1, y1);
            viewer.Move(x2, y2);
            viewer.Up(x2, y2);
        }

        private Rectangle CropAndRead()
        {
            crop.DoCrop(viewer.Photo, false);
            return crop.CropRectangle;
        }

        [Fact]
        public void DragDrawsTheBoxAndDoCropCutsAndShowsThePhoto()
        {
            int changes = 0;
            crop.CropStateChanged += delegate { changes++; };
            bool buffered = viewer.EnableDoubleBuffering;
            crop.StartCropMode();
            Assert.True(viewer.EnableDoubleBuffering);

            viewer.Down(50, 40);
            viewer.Move(150, 120);
            Assert.False(crop.CanCrop);
            viewer.Up(150, 120);
            Assert.True(crop.CanCrop);
            // By this point, starting crop mode and the drag together have raised CropStateChanged
            // three times.
            Assert.Equal(3, changes);
            // Client (50, 60) lies on the box's left edge, so the box's drawing has replaced the
            // photo's own colour (50, 60, 128) there.
            Assert.NotEqual(Color.FromArgb(50, 60, 128), ImageViewerTests.Shown(viewer, 50, 60));

            crop.DoCrop(viewer.Photo, true);
            Assert.True(crop.IsCropped);
            Assert.Equal(new Rectangle(50, 40, 100, 80), crop.CropRectangle);
            Assert.Equal(new Size(100, 80), new Size(viewer.Photo.Width, viewer.Photo.Height));
            // After the crop, client (10, 10) shows pixel (60, 50) of the original photo: 50 + 10
            // across and 40 + 10 down.
            Assert.Equal(Color.FromArgb(60, 50, 128), ImageViewerTests.Shown(viewer, 10, 10));
            Assert.False(crop.CanCrop);

            crop.UndoCrop();
            Assert.False(crop.IsCropped);
            Assert.Equal(Rectangle.Empty, crop.CropRectangle);
            crop.StopCropMode();
            Assert.Equal(buffered, viewer.EnableDoubleBuffering);
        }

        [Fact]
        public void CornersAndEdgesResizeAndTheMiddleMovesTheBox()
        {
            crop.StartCropMode();
            Drag(50, 40, 150, 120);
            // Starting from box (50,40,100,80), dragging the bottom-right corner to (170,130)
            // gives (50,40,120,90). Dragging the middle by (10,10) moves it to (60,50,120,90).
            // Dragging the right edge from 180 to 190 widens it to 130. Dragging the top-left
            // corner to (40,40) gives the expected (40,40,150,100).
            Drag(150, 120, 170, 130);
            Drag(110, 85, 120, 95);
            Drag(180, 95, 190, 95);
            Drag(60, 50, 40, 40);
            Assert.Equal(new Rectangle(40, 40, 150, 100), CropAndRead());
        }

        [Fact]
        public void RatioShapesTheBoxAndSmallDragsClearIt()
        {
            crop.StartCropMode();
            Drag(50, 40, 150, 120);
            // A 5-pixel drag away from the box clears it rather than drawing a new one.
            Drag(10, 10, 15, 15);
            Assert.False(crop.CanCrop);

            Drag(50, 40, 150, 120);
            crop.SetRatio(0.5f);
            Drag(150, 90, 160, 110);
            // The result's height, 70, is half its width, 140, which matches the 0.5 ratio.
            Assert.Equal(new Rectangle(50, 40, 140, 70), CropAndRead());
        }

        [Fact]
        public void ABoxPastTheEdgeOfASmallerPhotoCropsNothing()
        {
            crop.StartCropMode();
            // The box spans x 250 to 350, entirely past the right edge of the 200-pixel-wide photo
            // cropped next.
            Drag(250, 40, 350, 120);
            PhotoImage smaller = ImageViewerTests.MakePhoto(200, 300);
            crop.DoCrop(smaller, false);
            Assert.False(crop.IsCropped);
            Assert.Equal(new Size(200, 300), smaller.Size);
        }
    }
}
