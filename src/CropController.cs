/*
 * Lets the user draw, move and resize a crop box over a DisplayableImageControl, then crops a
 * PhotoImage to it. StartCropMode hooks the control's mouse events. A press starts a drag, each
 * move rebuilds the box from the snapshot taken at the press, and the release ends it, while
 * CropStateChanged reports each step. The box is kept in image pixels, which RefreshCropRect
 * bounds-checks and DoCrop applies, and in screen coordinates for hit testing. An optional
 * height-to-width ratio constrains drawing and resizing.
 */
namespace ZaltaNix
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using Quarevel.Misc;
    using Quarevel.Imaging;

    public class CropController
    {
        /// <summary>
        /// Minimum size, in image pixels, that a newly drawn box must exceed in both directions;
        /// resizing an existing box does not check it.
        /// </summary>
        private const int MinCropRectWidth = 10;
        private const int MinCropRectHeight = 10;

        private DisplayableImageControl ctrlImage;

        private Rectangle cropRect = Rectangle.Empty;
        private bool inCropMode = false;
        private bool inDragMode = false;
        private int startDragX;
        private int startDragY;
        private ERectangleArea startDragPosition = ERectangleArea.MiddleCenter; // Inside or one of the 8 points
        /// <summary>
        /// Box in image pixels at the moment of the press. Every move rebuilds the box from this
        /// snapshot plus the total drag, so moves do not build on one another.
        /// </summary>
        private Rectangle startDragCropRect = Rectangle.Empty;
        /// <summary>
        /// Height divided by width; zero means no fixed ratio.
        /// </summary>
        private float cropRatio;

        private bool ShowCrop {
            get {
                return cropRect != Rectangle.Empty;
            }
        }

        /// <summary>
        /// Rectangle, in image pixels, of the last crop DoCrop applied; empty before any crop and
        /// after UndoCrop.
        /// </summary>
        public Rectangle CropRectangle {
            get;
            set;
        }

        public bool IsCropped {
            get;
            set;
        }
        
        public bool UndoPossible {
            get {
                return IsCropped;
            }
        }

        public bool CanCrop {
            get {
                return cropRect != Rectangle.Empty && inCropMode && !inDragMode;
            }
        }
        public bool CanUndo {
            get {
                return IsCropped;
            }
        }

        private enum ERectangleArea {
            TopLeft = 1, TopCenter = 1 << 1, TopRight = 1 << 2,
            MiddleLeft = 1 << 4, MiddleCenter = 1 << 5, MiddleRight = 1 << 6,
            BottomLeft = 1 << 8, BottomCenter = 1 << 9, BottomRight = 1 << 10,
            Outside = 1 << 11
        }

        public CropController(DisplayableImageControl ctrl2Control) {
            ctrlImage = ctrl2Control;
            CropRectangle = Rectangle.Empty;
            CropRectangleImageUnits = Rectangle.Empty;
        }

        public event EventHandler CropStateChanged;

        private void FireCropStateChanged() {
            if (CropStateChanged != null) {
                CropStateChanged(null, null);
            }
        }

        /// <summary>
        /// Hit test in screen coordinates, with handle strips as thick as the current cursor and
        /// centred on the box edges. With a 32x32 cursor and a box at (100,100) sized 200x150, the
        /// top-left handle is (84,84,32,32), the top strip is (116,84,168,32) and the inside is
        /// (116,116,168,118). Corners and edges are tested before the inside. A point in none of
        /// them is Outside, as is every point when there is no box.
        /// </summary>
        private ERectangleArea GetMousePositionInCropBox(Point mouseLoc) {
            ERectangleArea res = ERectangleArea.Outside;
            if (cropRect == Rectangle.Empty) {
                return res;
            }

            int w2 = ctrlImage.Cursor.Size.Width / 2;
            int h2 = ctrlImage.Cursor.Size.Height / 2;
            Rectangle topLeft = new Rectangle(cropRect.X - w2, cropRect.Y - h2, w2 * 2, h2 * 2);
            Rectangle topCenter = new Rectangle(cropRect.X + w2, cropRect.Y - h2, cropRect.Width - w2 * 2, h2 * 2);
            Rectangle topRight = new Rectangle(cropRect.Right - w2, cropRect.Y - h2, w2 * 2, h2 * 2);
            Rectangle middleLeft = new Rectangle(cropRect.X - w2, cropRect.Y + h2, w2 * 2, cropRect.Height - h2 * 2);
            Rectangle middleRight = new Rectangle(cropRect.Right - w2, cropRect.Y + h2, w2 * 2, cropRect.Height - h2 * 2);
            Rectangle bottomLeft = new Rectangle(cropRect.X - w2, cropRect.Bottom - h2, w2 * 2, h2 * 2);
            Rectangle bottomCenter = new Rectangle(cropRect.X + w2, cropRect.Bottom - h2, cropRect.Width - w2 * 2, h2 * 2);
            Rectangle bottomRight = new Rectangle(cropRect.Right - w2, cropRect.Bottom - h2, w2 * 2, h2 * 2);
            Rectangle middleCenter = new Rectangle(cropRect.Left + w2, cropRect.Top + h2,
                                                   cropRect.Width - w2 * 2, cropRect.Height - h2 * 2);
                                                                     
            Rectangle[] checkRects = new Rectangle[] {topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft,
                                                      bottomCenter, bottomRight, middleCenter };
            ERectangleArea[] checkAreas = new ERectangleArea[] { ERectangleArea.TopLeft, ERectangleArea.TopCenter,
                ERectangleArea.TopRight, ERectangleArea.MiddleLeft, ERectangleArea.MiddleRight, ERectangleArea.BottomLeft,
                ERectangleArea.BottomCenter, ERectangleArea.BottomRight, ERectangleArea.MiddleCenter,};            

            for (int i = 0; i < checkRects.Length; i++) {
                Rectangle rc = checkRects[i];
                if (rc.Contains(mouseLoc)) {
                    res = checkAreas[i];
                    break;
                }
            }
            return res;
        }

        private Rectangle GetImageUnitsRectangle(Rectangle screenRect) {
            return ctrlImage.GetImageRectangle(screenRect.Location, new Size(screenRect.Width, screenRect.Height));
        }

        /// <summary>
        /// Crop box in image pixels; DoCrop crops to it and SetRatio adjusts it.
        /// </summary>
        private Rectangle CropRectangleImageUnits {
            get;
            set;
        }

        /// <summary>
        /// Every press in crop mode starts a drag, whether it lands on a handle, inside the box or
        /// outside it, where it begins a new box.
        /// </summary>
        private void DisplayImageImageMouseDown(object sender, MouseEventArgs e) {
            if (!inCropMode) {
                return;
            }
            startDragPosition = GetMousePositionInCropBox(e.Location);
            if (inCropMode || startDragPosition != ERectangleArea.Outside) {
                inDragMode = true;
                startDragX = e.X;
                startDragY = e.Y;
                startDragCropRect = CropRectangleImageUnits;
            }
        }

        public static bool FloatEquals(float val1, float val2) {
            return Math.Abs(val2 - val1) < 0.0000001;
        }

        /// <summary>
        /// A rectangle that reaches past any photo edge is dropped and the box stays as it was.
        /// Otherwise both stored forms are updated and the box is redrawn.
        /// </summary>
        private void RefreshCropRect(Rectangle newCropRect) {
            if (newCropRect.Left < 0 || newCropRect.Top < 0 ||
                newCropRect.Right > ctrlImage.Photo.Width || newCropRect.Bottom > ctrlImage.Photo.Height) {
                return;
            }            
            CropRectangleImageUnits = newCropRect;
            cropRect = ctrlImage.PixelRectToScreen(newCropRect);
            ctrlImage.ShowRectangleBox(newCropRect);
        }

        private void DisplayImageImageMouseMove(object sender, MouseEventArgs e) {
            if (!inCropMode) {
                return;
            }
            if (inDragMode) {
                Rectangle curDrawingRect = GetImageUnitsRectangle(new Rectangle(startDragX, startDragY, e.X - startDragX, e.Y - startDragY));
                float x = curDrawingRect.Left;
                float y = curDrawingRect.Top;
                float width = curDrawingRect.Width;
                float height = curDrawingRect.Height;
                // Dragging from outside draws a new box from the press point. A negative size is
                // flipped so the box lies left of or above the press point, then clipped at zero:
                // pressing at x = 30 and dragging 50 to the left gives x = -20, then x = 0 with
                // width 30. With a ratio, height comes from width and the top stays put.
                if (startDragPosition == ERectangleArea.Outside) {
                    if (Math.Abs(width) > MinCropRectWidth && Math.Abs(height) > MinCropRectHeight) {
                        if (width < 0) {
                            width = Math.Abs(width);
                            x -= width;
                            if (x < 0) {
                                width += x;
                                x = 0;
                            }
                        }
                        if (height < 0) {
                            height = Math.Abs(height);
                            y -= height;
                            if (y < 0) {
                                height += y;
                                y = 0;
                            }
                        }
                        if (!FloatEquals(cropRatio, 0)) {
                            height = width * cropRatio;
                        }
                        RefreshCropRect(Rectangle.Round(new RectangleF(x, y, width, height)));
                    }
                    else {
                        // A drag no larger than the minimum removes the box.
                        cropRect = CropRectangleImageUnits = Rectangle.Empty;
                        ctrlImage.HideRectangleBox();
                    }
                }
                else {
                    // Each new edge is the old edge plus the drag. dX and dY hold the negated
                    // drag, and the signs in dwX and dwY pick which edges move. MiddleCenter
                    // shifts the box without changing its size, side handles move one edge, and
                    // corners move two. For example, MiddleLeft gives x = oldX + w and width =
                    // oldWidth - w, which leaves the right edge fixed.
                    float oldX = startDragCropRect.Left;
                    float oldY = startDragCropRect.Top;
                    float oldWidth = startDragCropRect.Width;
                    float oldHeight = startDragCropRect.Height;
                    float dX = -curDrawingRect.Width;
                    float dY = -curDrawingRect.Height;
                    float dYRatio = dX;
                    float dXRatio = dY;
                    // dXRatio is the width change that matches a vertical drag (height change
                    // divided by ratio), and dYRatio is the height change that matches a
                    // horizontal drag.
                    if (!FloatEquals(cropRatio, 0)) {
                        dYRatio = dX * cropRatio;
                        dXRatio = dY / cropRatio;
                    }                    
                    float dX1 = dX, dY1 = dY, dwX = 1, dwY = 1;
                    if (startDragPosition == ERectangleArea.MiddleCenter) {
                        dX1 = dY1 = 0;
                        dwX = dwY = -1;
                    }
                    if (startDragPosition == ERectangleArea.MiddleLeft || startDragPosition == ERectangleArea.MiddleRight) {
                        dY = dY1 = 0;
                    }
                    if (startDragPosition == ERectangleArea.TopCenter|| startDragPosition == ERectangleArea.BottomCenter) {
                        dX = dX1 = 0;                        
                    }
                    if (startDragPosition == ERectangleArea.TopRight || 
                        startDragPosition == ERectangleArea.MiddleRight || startDragPosition == ERectangleArea.BottomRight) {
                        dX = 0;                        
                    }                   
                    if (startDragPosition == ERectangleArea.BottomLeft || startDragPosition == ERectangleArea.BottomCenter ||
                        startDragPosition == ERectangleArea.BottomRight) {
                        dY = 0;                        
                    }                    
                    if (startDragPosition == ERectangleArea.TopLeft || 
                        startDragPosition == ERectangleArea.MiddleLeft || startDragPosition == ERectangleArea.BottomLeft) {
                        dwX = -1;                        
                    }
                    if (startDragPosition == ERectangleArea.TopLeft || 
                        startDragPosition == ERectangleArea.TopCenter || startDragPosition == ERectangleArea.TopRight) {
                        dwY = -1;                        
                    }
                    // With a ratio, corners follow only the vertical drag and take their width
                    // change from it, and the opposite corner stays fixed. With ratio 0.5,
                    // dragging BottomRight down 20 adds 20 to height and 40 to width.
                    if (!FloatEquals(cropRatio, 0)) {
                        if (startDragPosition == ERectangleArea.BottomRight) {
                            dX1 = dXRatio;
                        }
                        else if (startDragPosition == ERectangleArea.TopRight) {
                            dX1 = dXRatio;
                            dwX = -1;
                        }
                        else if (startDragPosition == ERectangleArea.BottomLeft) {
                            dX = dX1 = dXRatio;
                            dwX = 1;
                            dwY = 1;
                        }
                        else if (startDragPosition == ERectangleArea.TopLeft) {
                            dX = dX1 = dXRatio;
                            dwY = -1;
                        }
                    }                                        

                    float newX = oldX + dwX * dX;
                    float newY = oldY + dwY * dY;
                    float newWidth = oldWidth + -dwX * dX1;
                    float newHeight = oldHeight + -dwY * dY1;

                    // With a ratio, side handles grow the other dimension evenly about the centre.
                    // With ratio 0.5, dragging MiddleRight 40 to the right adds 40 to width and 20
                    // to height and raises the top by 10.
                    if (!FloatEquals(cropRatio, 0)) {
                        if (startDragPosition == ERectangleArea.MiddleLeft || startDragPosition == ERectangleArea.MiddleRight) {
                            newY -= -dwX * dYRatio / 2;
                            newHeight += -dwX * dYRatio;
                        }
                        else if (startDragPosition == ERectangleArea.TopCenter || startDragPosition == ERectangleArea.BottomCenter) {
                            newX -= -dwY * dXRatio / 2;
                            newWidth += -dwY * dXRatio;
                        }
                    }

                    x = newX;
                    y = newY;
                    width = newWidth;
                    height = newHeight;
                    RefreshCropRect(Rectangle.Round(new RectangleF(x, y, width, height)));
                }
                // Raised on every move during a drag, even when RefreshCropRect rejected the new
                // box.
                FireCropStateChanged();
            }
            else {
                ERectangleArea[] checkAreas = new ERectangleArea[] { ERectangleArea.TopLeft, ERectangleArea.TopCenter,
                    ERectangleArea.TopRight, ERectangleArea.MiddleLeft, ERectangleArea.MiddleCenter, ERectangleArea.MiddleRight, ERectangleArea.BottomLeft,
                    ERectangleArea.BottomCenter, ERectangleArea.BottomRight, ERectangleArea.Outside };
                Cursor[] checkCursors = new Cursor[] { Cursors.SizeNWSE, Cursors.SizeNS, 
                                    Cursors.SizeNESW, Cursors.SizeWE, Cursors.Hand, Cursors.SizeWE, Cursors.SizeNESW,
                                    Cursors.SizeNS, Cursors.SizeNWSE, Cursors.Default };
                Dictionary<ERectangleArea, Cursor> allCursors = new Dictionary<ERectangleArea, Cursor>();
                for (int i = 0; i < checkAreas.Length; i++) {
                    allCursors.Add(checkAreas[i], checkCursors[i]);
                }
                ctrlImage.Cursor = allCursors[GetMousePositionInCropBox(e.Location)];
            }
        }

        private void DisplayImageImageMouseUp(object sender, MouseEventArgs e) {
            if (!inCropMode) {
                return;
            }
            inDragMode = false;
            FireCropStateChanged();
        }

        private bool initEnable2xBuffer;
        public void StartCropMode() {
            cropRect = CropRectangleImageUnits = Rectangle.Empty;
            inDragMode = false;            
            initEnable2xBuffer = ctrlImage.EnableDoubleBuffering;
            ctrlImage.EnableDoubleBuffering = true;
            ctrlImage.ImageMouseMove += new MouseEventHandler(DisplayImageImageMouseMove);
            ctrlImage.MouseDown += new MouseEventHandler(DisplayImageImageMouseDown);
            ctrlImage.MouseUp += new MouseEventHandler(DisplayImageImageMouseUp);            
            inCropMode = true;
            FireCropStateChanged();
        }

        /// <summary>
        /// Removing handlers with new delegate objects works because delegates with the same target
        /// and method compare equal. The image-unit box is not cleared here.
        /// </summary>
        public void StopCropMode() {
            inCropMode = false;
            ctrlImage.UnDrawBox();
            ctrlImage.ImageMouseMove -= new MouseEventHandler(DisplayImageImageMouseMove);
            ctrlImage.MouseDown -= new MouseEventHandler(DisplayImageImageMouseDown);
            ctrlImage.MouseUp -= new MouseEventHandler(DisplayImageImageMouseUp);            
            ctrlImage.EnableDoubleBuffering = initEnable2xBuffer;
            FireCropStateChanged();
        }

        /// <summary>
        /// Only an LDR image gets a new cropped buffer. For any other image, newImage stays null
        /// and the buffer is replaced by null; in both cases width and height take the rectangle's
        /// size. If anything throws, the new buffer is disposed and the exception is rethrown.
        /// </summary>
        public void CropImage(PhotoImage image, Rectangle rect) {
            PBuffer newImage = null;
            try {
                if (image.IsLdr) {
                    newImage = InteropWrapper.GetCroppedImage(image, rect);
                }
                image.Width = rect.Width;
                image.Height = rect.Height;
                image.ImageBuffer = newImage;
            }
            catch (Exception) {
                if (newImage != null) {
                    newImage.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Clips the box to the image: with a 1000x800 image, a box at (900,700) sized 200x200
        /// becomes 100x100. Nothing happens when the clipped box has no area or covers the whole
        /// image. Otherwise the image is cropped, the box is cleared, the control is optionally
        /// redrawn, and IsCropped is set.
        /// </summary>
        public void DoCrop(PhotoImage curImage, bool refreshImage) {
            Rectangle imageRect = CropRectangleImageUnits;
            if (imageRect.X + imageRect.Width > curImage.Width) {
                imageRect.Width = Math.Max(0,curImage.Width - imageRect.X);
            }
            if (imageRect.Y + imageRect.Height > curImage.Height) {
                imageRect.Height = Math.Max(0, curImage.Height - imageRect.Y);
            }
            if (imageRect.Width == 0 || imageRect.Height == 0 ||
                imageRect.Width == curImage.Width && imageRect.Height == curImage.Height) {
                return;
            }
            CropImage(curImage, imageRect);
            CropRectangle = imageRect;
            cropRect = CropRectangleImageUnits = Rectangle.Empty;
            if (refreshImage) {
                ctrlImage.SetPhotoImage(curImage);
                ctrlImage.HideRectangleBox();
                ctrlImage.Refresh();
            }
            IsCropped = true;
            FireCropStateChanged();
        }

        /// <summary>
        /// Keeps the width and top and recomputes the height. If the bottom passes the photo, the
        /// box moves up; if its top then falls below zero, the height is cut to the photo's and the
        /// width is derived from it. Photo 1000x600, box (0,0,1000,200), ratio 0.75: height 750,
        /// top -150, so height 600, top 0, width 800. The ratio is stored even when no box exists.
        /// </summary>
        public void SetRatio(float newRatio) {            
            if (CropRectangleImageUnits != Rectangle.Empty && !FloatEquals(newRatio, 0)) {
                int oldWidth = CropRectangleImageUnits.Width;
                int oldHeight = CropRectangleImageUnits.Height;
                int oldY = CropRectangleImageUnits.Y;
                int oldX = CropRectangleImageUnits.X;

                oldHeight = (int) (oldWidth * newRatio);
                if (oldY + oldHeight > ctrlImage.Photo.Height) {
                    oldY = ctrlImage.Photo.Height - oldHeight;
                    if (oldY < 0) {
                        oldHeight += oldY;
                        oldY = 0;
                        oldWidth = (int)(oldHeight / newRatio);
                    }
                }
                RefreshCropRect(new Rectangle(oldX, oldY, oldWidth, oldHeight));
            }
            cropRatio = newRatio;
        }

        /// <summary>
        /// Clears the crop record and raises the event; the PhotoImage that CropImage changed is
        /// not restored here.
        /// </summary>
        public void UndoCrop() {
            if (IsCropped) {
                IsCropped = false;
                CropRectangle = Rectangle.Empty;
                FireCropStateChanged();
            }
        }
    }
}
