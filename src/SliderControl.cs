/*
 * A Windows Forms slider that maps a float value between MinValue and MaxValue to the horizontal
 * position of a cursor image. The cursor sits between a left and a right end image, over a
 * gradient trail. Clicks on the end images step the value by SmallValue, clicks on the trail
 * beside the cursor step it by BigValue, dragging moves the cursor directly, and Left/Right keys
 * step by SmallValue, or by BigValue with Shift. Drags and held keys raise SliderValueChanging
 * while they run and SliderValueChanged when they end. OnPaint rebuilds rectCursor from curValue
 * on each paint, and the mouse handlers hit-test against it, so InitSlider must run after the
 * range is set before positions mean anything.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Quarevel.Misc;

#endregion

namespace ZaltaNix
{
	public class SliderControl : System.Windows.Forms.Control
	{
		#region Delegates
		public delegate void SliderValueHandler(object obj, SliderArgs args);
		#endregion

		#region Enums
		/// <summary>
		/// The part of the control a mouse point falls in, as chosen by DetermineRegion; None means
		/// outside every part.
		/// </summary>
		private enum EClickRegion
		{
			None,
			LeftSlider,
			RightSlider,
			Cursor,
			LeftTrail,
			RightTrail
		}
		#endregion

		#region Events
		public event SliderValueHandler SliderValueChanged;
		public event SliderValueHandler SliderValueChanging;
		#endregion

		#region Private variables
		/// <summary>
		/// Fixed cursor width used only to derive trailWidth; it is not read from the cursor image.
		/// </summary>
		private const int CursorWidth = 18;
		private System.ComponentModel.Container components;
		private Bitmap imageLeft;
		private Bitmap imageRight;
		private Bitmap imageCursor;
		private Rectangle rectLeft;
		private Rectangle rectRight;
		private Rectangle rectCursor;
		/// <summary>
		/// Region under the last mouse-down, compared with the region under mouse-up and reset to
		/// None afterwards.
		/// </summary>
		private EClickRegion clickRegion;
		private bool showScale;
		private bool inDragMode;
		private bool inKeyPress;
		/// <summary>
		/// Value at the first key-down of a held arrow key, so OnKeyUp can tell whether the whole
		/// hold changed anything.
		/// </summary>
		private float keyPressValue;
		private int trailWidth;
		/// <summary>
		/// valueRange and cursorPixInc are set only by InitSlider and stay zero until it runs.
		/// </summary>
		private int valueRange;
		private int cursorPosition;
		private float cursorPixInc;
		private float minValue;
		private float maxValue = 1.0f;
		private float smallValue = 0.01f;
		private float bigValue = 0.1f;
		private float curValue = 0.4f;
		// "Fake" trails position and size, for background
		private const int TrailDeltaHeight = 3;
		private const int TrailDeltaWidth = 4;
		#endregion

		#region Public accessor functions
		/// <summary>
		/// The setter stores the value without clamping, repainting or raising events; the cursor
		/// moves at the next paint.
		/// </summary>
		[Category("Behavior")]
		public float CurrentValue
		{
			get { return curValue; }
			set { curValue = value; }
		}

		[Category("Behavior")]
		public float MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}

		/// <summary>
		/// Changing MinValue, MaxValue or SmallValue does not recompute valueRange or cursorPixInc;
		/// call InitSlider afterwards.
		/// </summary>
		[Category("Behavior")]
		public float MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}

		[Category("Behavior")]
		public float SmallValue
		{
			set { smallValue = value; }
			get { return smallValue; }
		}

		[Category("Behavior")]
		public float BigValue
		{
			set { bigValue = value; }
			get { return bigValue; }
		}

		[Category("Appearance")]
		public bool ShowScale
		{
			set { showScale = value; }
			get { return showScale; }
		}
		#endregion

		#region Constructor, Dispose
		public SliderControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Initialize control style
			//
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// SupportsTransparentBackColor must be enabled before BackColor is set to Transparent,
			// or Windows Forms rejects the transparent colour.
			SetStyle(ControlStyles.DoubleBuffer, true);
			BackColor = Color.Transparent;

			// load images
			var resManager = new ResourceManager(
				"ZaltaNix.ControlImages", 
				GetType().Assembly);
			// Height ends up as the tallest of the three images, and the control is that plus 5
			// pixels tall.
			int height = 0;
			
			imageLeft = (Bitmap) resManager.GetObject("SliderLeft");
			height = imageLeft.Height > height ? imageLeft.Height : height;

			imageRight = (Bitmap) resManager.GetObject("SliderRight");
			height = imageRight.Height > height ? imageRight.Height : height;

			imageCursor = ControlImages.GetImage("SliderCursor", true);
			height = imageCursor.Height > height ? imageCursor.Height : height;
			// Slider size
			Size = new Size(200, height);
			Height = height + 5;

			rectLeft = new Rectangle(new Point(0, 0), imageLeft.Size);
			// The end rectangles and trailWidth use the 200-pixel width set at construction.
			rectRight = new Rectangle(
				new Point(Size.Width - imageRight.Width, 0), 
				imageRight.Size);

			// Trail's "real" width
			trailWidth = Size.Width - CursorWidth;
		}

		public void InitSlider()
		{
			// Calculate range of slider, increment per pixel
			valueRange = (int)((maxValue - minValue) / smallValue);
			// With min 0, max 10 and small 0.5, valueRange is 20 and cursorPixInc is 182 / 20 =
			// 9.1. Their product is always trailWidth, so truncating valueRange to int does not
			// shift the cursor.
			cursorPixInc = (float)trailWidth / (float)valueRange;
			// Re-calc cursor rect based on new value
			CalcCursorRectangle();
		}

		// Calculate cursor rectangle from slider value
		private void CalcCursorRectangle()
		{
			// Example with min 0, max 1, small 0.01: valueRange is 100 and cursorPixInc is 182 /
			// 100 = 1.82. A value of 0.4 gives (int)(0.4 * 1.82 * 100 / 1) - 1 = 71.
			cursorPosition = (int)(((curValue - minValue) * cursorPixInc * valueRange / (maxValue - minValue))) - 1;
			// The cursor is bottom-aligned: its top is the control height minus the cursor image
			// height.
			rectCursor = new Rectangle(
				new Point(cursorPosition, Size.Height - imageCursor.Height), 
				imageCursor.Size);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
				imageLeft.Dispose();
				imageRight.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Mouse/Paint Events
		private bool isLeftTrail(int x, int y)
		{
			// Trail actually takes up a 4 pixel negative dx and 3 pixel +dy
			var trailLocation = new Point(
				rectLeft.X + rectLeft.Width, 
				rectLeft.Y);
			// When the cursor's left edge is at or before the end of the left image, the width is
			// zero or negative and no point matches.
			var trailSize = new Size(rectCursor.X - trailLocation.X, 
				rectCursor.Height);
			var trailRect = new Rectangle(trailLocation, trailSize);
			return trailRect.Contains(x,y);
		}

		private bool isRightTrail(int x, int y)
		{
			// Unlike the left trail, this area's top follows the cursor's bottom-aligned Y.
			var trailLocation = new Point(
				rectCursor.X + rectCursor.Width, 
				rectCursor.Y);
			var trailSize = new Size(rectRight.X - trailLocation.X, 
				rectCursor.Height);
			var trailRect = new Rectangle(trailLocation, trailSize);
			return trailRect.Contains(x, y);
		}

		/// <summary>
		/// The cursor is tested first, so it wins wherever it overlaps an end image or a trail.
		/// </summary>
		private EClickRegion DetermineRegion(int x, int y)
		{
			if (rectCursor.Contains(x,y))
				return EClickRegion.Cursor;

			if (rectLeft.Contains(x,y))
				return EClickRegion.LeftSlider;

			if (rectRight.Contains(x,y))
				return EClickRegion.RightSlider;

			if (isLeftTrail(x,y))
				return EClickRegion.LeftTrail;

			if (isRightTrail(x,y))
				return EClickRegion.RightTrail;

			return EClickRegion.None;
		}
		#endregion

		#region Private methods
		private void InitializeComponent()
		{
			// 
			// SliderControl
			// 
		}
		#endregion
	
		#region Protected/Public methods
		private void RaiseValueChanged(float val)
		{
			if (SliderValueChanged != null)
				SliderValueChanged(this, new SliderArgs(val));
		}

		private void RaiseValueChanged()
		{
			RaiseValueChanged(curValue);
		}

		private void RaiseValueChanging(float val)
		{
			if (SliderValueChanging != null)
				SliderValueChanging(this, new SliderArgs(val));
		}

		private void RaiseValueChanging()
		{
			RaiseValueChanging(curValue);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Focus is taken here so later arrow keys reach OnKeyDown.
			if (!Focused)
				Focus();

			clickRegion = DetermineRegion(e.X, e.Y);

			// Start drag if clicked inside cursor
			if (clickRegion == EClickRegion.Cursor)
				inDragMode = true;
		}
		
		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				base.OnMouseUp(e);

				// Raise event if clicked on same control
				EClickRegion upRegion = DetermineRegion(e.X, e.Y);
				// A click acts only if the button is released in the same region where it was
				// pressed; releasing elsewhere cancels it.
				if (clickRegion == upRegion)
				{
					if (clickRegion == EClickRegion.LeftSlider)
					{
						float newSlideValue = curValue - smallValue;
						// Set new value if within the range
						if (newSlideValue > minValue)
							curValue = newSlideValue;
						else
							curValue = minValue;

						Invalidate();
						RaiseValueChanged();
					}

					if (clickRegion == EClickRegion.RightSlider)
					{
						float newSlideValue = curValue + smallValue;
						if (newSlideValue < maxValue)
							curValue = newSlideValue;
						else
							curValue = maxValue;

						Invalidate();
						RaiseValueChanged();
					}
					
					if (clickRegion == EClickRegion.LeftTrail)
					{
						float newSlideValue = curValue - bigValue;
						// Set new value if within the range
						if (newSlideValue > minValue)
							curValue = newSlideValue;
						else
							curValue = minValue;

						Invalidate();
						RaiseValueChanged();
					}

					if (clickRegion == EClickRegion.RightTrail)
					{
						float newSlideValue = curValue + bigValue;
						if (newSlideValue < maxValue)
							curValue = newSlideValue;
						else
							curValue = maxValue;

						Invalidate();
						RaiseValueChanged();
					}
				}
				// Ending a drag raises SliderValueChanged even if the mouse never moved.
				if (inDragMode)
					RaiseValueChanged();
			}
			finally
			{
				// Resetting in finally ends the drag even if a handler throws.
				clickRegion = EClickRegion.None;
				inDragMode = false;
			}
		}
		
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (inDragMode)
			{
				// This is the pixel offset of the cursor centre along the trail. For example, with
				// a 10-pixel left image and an 18-pixel cursor, X = 110 gives 110 - 10 - 9 + 1 =
				// 92.
				int newValue = 
					e.X - 
					imageLeft.Size.Width - 
					imageCursor.Size.Width / 2 +
					1;

				if (newValue < 0)
					newValue = 0;

				if (newValue > trailWidth)
					newValue = trailWidth;

				// This is a fraction of trailWidth from 0 to 1, laid over MinValue to MaxValue. For
				// example, 91 / 182 = 0.5 gives the middle of the range.
				curValue = minValue + (maxValue - minValue) * (float)newValue / (float) trailWidth;

				Invalidate();
				// Dragging raises only SliderValueChanging; releasing the cursor raises
				// SliderValueChanged.
				RaiseValueChanging();
			}
		}
		#endregion

		#region Key functions

		protected override bool IsInputKey(Keys keyData)
		{
 			bool ret = base.IsInputKey(keyData);
			
			// The base result is inverted for these keys so that Left and Right, alone or with
			// Shift, arrive at OnKeyDown instead of moving focus.
			if (keyData == Keys.Right || 
				keyData == Keys.Left ||
				keyData == (Keys.Right | Keys.Shift) ||
				keyData == (Keys.Left | Keys.Shift) ||
				keyData == Keys.Shift)
				return !ret;
			else
				return ret;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return base.ProcessCmdKey (ref msg, keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Shift picks BigValue as the step, and no Shift picks SmallValue.
			float step = (e.Shift) ? bigValue : smallValue;

			// Shift pressed alone changes nothing but still marks a key press as in progress.
			if (e.KeyCode != Keys.ShiftKey)
			{
				if (e.KeyCode == Keys.Right)
				{
					// Auto-repeat key-downs keep the value taken at the first press.
					if (!inKeyPress)
						keyPressValue = curValue;

					float newSlideValue = curValue + step;
					// A key step that would pass the limit stops at it, as a click does.
					curValue = Math.Min(newSlideValue, maxValue);
					// Refresh repaints at once, so the cursor follows each repeat.
					Refresh();
					RaiseValueChanging();
				}

				if (e.KeyCode == Keys.Left)
				{
					if (!inKeyPress)
						keyPressValue = curValue;

					float newSlideValue = curValue - step;
					curValue = Math.Max(newSlideValue, minValue);
					Refresh();
					RaiseValueChanging();
				}
			}
			inKeyPress = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
			{
				// A hold that ends on its starting value raises nothing.
				if (keyPressValue != curValue)
					RaiseValueChanged();
			}
			inKeyPress = false;
		}
		#endregion

		#region Paint
		protected override void OnPaint(PaintEventArgs pe)
		{

			// Drawing goes to an off-screen bitmap that is copied to the screen at the end.
			var buf = new Bitmap(Width, Height);
			Graphics gr = Graphics.FromImage(buf);

			// Re-draw cursor
			CalcCursorRectangle();
			
			// Calc slider's colors
			float colorFactor = (curValue - minValue) / (maxValue - minValue);
			
			// Half the left image height, rounded down. For a 15-pixel image this is 7, so the
			// trail spans y = 4 with height 7, centred on row 7.
			int verticalSpacer = (imageLeft.Height - imageLeft.Height % 2) / 2;
			// The trail starts 4 pixels inside the left image and ends 4 pixels inside the right
			// one, so the end images cover its ends.
			var colorRect = new Rectangle(
				imageLeft.Width - TrailDeltaWidth,
				verticalSpacer-TrailDeltaHeight,
				Size.Width - imageLeft.Width-imageRight.Width + TrailDeltaWidth * 2,
				TrailDeltaHeight * 2 + imageLeft.Height % 2);
			var colorRectBack = new Rectangle(colorRect.Location, colorRect.Size);
			// Filling this one-pixel-larger rectangle white first leaves a white border around the
			// gradient.
			colorRectBack.Inflate(1,1);

			// Draw trails
			int valR = (int) (0x99 + 0x66 * colorFactor);
			// As colorFactor goes from 0 to 1, the left shade goes from 0x33 to 0x99 and the right
			// from 0x99 to 0xFF. At 0.5 they are 0x66 and 0xCC.
			int valL = (int) (0x33 + 0x66 * colorFactor);
			var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
				colorRect, 
				Color.FromArgb(valL, valL, valL),
				Color.FromArgb(valR, valR, valR), 
				System.Drawing.Drawing2D.LinearGradientMode.Horizontal);

			gr.FillRectangle(Brushes.White, colorRectBack);
			gr.FillRectangle(brush, colorRect);

			// Draw images
			gr.DrawImage(imageLeft,   rectLeft);
			gr.DrawImage(imageRight,  rectRight);

			// Change cursor color using color factor
			var imageCursorClone = new Bitmap(imageCursor);
			// Up to 100 is added to each channel, capped at 255, so the cursor lightens as the
			// value rises.
			byte b = (byte)(colorFactor * 100);
			for (int x=0; x < imageCursorClone.Width; x++)
			{
				for (int y=0; y < imageCursorClone.Height; y++)
				{
					Color oldColor = imageCursorClone.GetPixel(x, y);
					Color newColor;
					if (oldColor != Color.White)
						newColor = Color.FromArgb(oldColor.A,
							Math.Min(255,oldColor.R + b),
							Math.Min(255,oldColor.G + b),
							Math.Min(255,oldColor.B + b));
					else
						newColor = oldColor;
					imageCursorClone.SetPixel(x,y,newColor);
				}
			}

			gr.DrawImage(imageCursorClone, rectCursor);
			pe.Graphics.DrawImage(buf, 0, 0);
			gr.Dispose();
			buf.Dispose();
			brush.Dispose();
			imageCursorClone.Dispose();

			// Call to base control's OnPaint
			base.OnPaint(pe);
		}
		#endregion
	}
}
