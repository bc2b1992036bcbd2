/*
 * Draws a horizontal value slider and handles its input. The slider has a skinned trail, optional
 * scale marks, a cursor image, an optional label and value text above, and a pop-up box for typing
 * a value. Dragging, touch pans, trail clicks, the wheel and the arrow keys change curValue.
 * SliderValueChanging is raised while the value moves and SliderValueChanged once the move is
 * committed, and both also raise PropertyChanged for CurrentValue. Layout is rebuilt on each
 * paint: OnPaint calls GetSliderImage, which sets outerRect before InitSlider, so the step scale
 * and cursor rectangle used for hit testing come from the latest paint. Holding Ctrl with the
 * pointer over the control focuses it, and releasing Ctrl gives the focus up again.
 */
using System;
using System.Drawing;
using Quarevel.Misc;
using Quarevel.Utils;
using System.Windows.Forms;
using ZaltaNix.Win32;
using System.ComponentModel;

namespace ZaltaNix
{
    public class KSlider : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Font settings for the label and value text while the control is not focused; OnEnter
        /// switches to the Selected variants and OnLeave switches back.
        /// </summary>
        private const string
            TextFontType = "Tahoma";
        private const GraphicsUnit
            TextFontUnit = GraphicsUnit.Point;
        private const FontStyle
            TextFontWeigth = FontStyle.Regular;
        private const float
            TextFontSize = 8.6f;
        private const FontStyle
            TextFontWeigthSelected = FontStyle.Regular;
        private const float
            TextFontSizeSelected = 8.6f;

        private const int SliderOffsetHeight = 2;
        /// <summary>
        /// Left x, in unscaled pixels, where GetSliderImage starts the trail's work rectangle;
        /// outerRect is inflated from it and so starts one pixel further left.
        /// </summary>
        private const int TrailDeltaWidth = 6;


		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Both RaiseValueChanged and RaiseValueChanging call this with "CurrentValue", so binding
		/// clients see every intermediate drag value as well as the committed one.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
		#endregion
		/// <summary>
		/// Gets each window message before the base WndProc and reports pan gestures through
		/// TouchPan, which the constructor wires to TouchPanned.
		/// </summary>
		private TouchSupport
			touchSupport;
		private System.ComponentModel.Container components;

        /// <summary>
        /// Kinds of hit area returned by DetermineRegion; that method returns None, LeftTrail,
        /// RightTrail, Cursor, TextVal or TextLabel, never LeftSlider or RightSlider.
        /// </summary>
        enum EClickRegion
        {
            None,
            LeftSlider,
            RightSlider,
            Cursor,
            LeftTrail,
            RightTrail,
            TextVal,
            TextLabel
        }

        public enum ESliderSize
        {
            Small,
            Normal
        }

        bool realTimeSlider = false;
        public bool RealTime
        {
            get { return realTimeSlider; }
            set { realTimeSlider = value; }
        }

        /// <summary>
        /// When true, DrawText keeps the label in ForeColor while the control is disabled; when
        /// false a disabled label is drawn dark gray.
        /// </summary>
        bool disableForSmoothing = true;
        public bool DisableForSmoothing
        {
            get { return disableForSmoothing; }
            set { disableForSmoothing = value; }
        }

        /// <summary>
        /// Setting the label repaints at once, because DrawText draws Text only during a paint.
        /// </summary>
        public override string Text
        {
            set
            {
                base.Text = value;
                Refresh();
            }
        }

        /// <summary>
        /// Added to TextHeight, then scaled by the DPI ratio, to give the band OnPaint reserves
        /// above the slider when ShowText is on.
        /// </summary>
        int spacingBetweenTextAndSlider = 4;
        public int SpacingBetweenTextAndSlider
        {
            get { return spacingBetweenTextAndSlider; }
            set { spacingBetweenTextAndSlider = value; }
        }

        public delegate void SliderValueHandler(object obj, SliderArgs args);
        /// <summary>
        /// The constructor subscribes ValueChange to both events, so every raise repaints before or
        /// alongside user handlers.
        /// </summary>
        public event SliderValueHandler SliderValueChanged, SliderValueChanging;
        /// <summary>
        /// LabelFunction has this type; it turns a value into the text drawn at the right and the
        /// starting text of the value box.
        /// </summary>
        public delegate string SliderLabelFunction(float sliderValue);
        public delegate float SliderInvertFunction(float sliderValue);

        /// <summary>
        /// touchSupport sees each message first; a message it reports as handled never reaches the
        /// base WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
		{
			if (touchSupport.HandleEvent(ref m))
				return;

			base.WndProc(ref m);

		}

        /// <summary>
        /// Maps onto isSmall, which selects the small cursor, trail and scale images and the
        /// 6-pixel trail height; changing it does not repaint by itself.
        /// </summary>
        public ESliderSize SliderSize
        {
            get
            {
                return isSmall ? ESliderSize.Small : ESliderSize.Normal;
            }
            set
            {
                isSmall = value == ESliderSize.Small;
            }
        }

        /// <summary>
        /// Applied to the value box only when InitSlider creates it, so a change after the first
        /// paint does not reach an existing box.
        /// </summary>
        public Color TextBoxValueBackColor
        {
            get
            {
                return textBoxValueBackColor;
            }
            set
            {
                textBoxValueBackColor = value;
            }
        }

        #region Bitmaps
        Bitmap imageLeft, imageRight, imageTrail, imageTrailSmall,
            imageCursor, imageCursorActive, imageCursorDisabled, imageCursorPressed,
            imageSmallCursor, imageSmallCursorActive, imageSmallCursorDisabled, imageSmallCursorPressed;
        /// <summary>
        /// Size of one cursor state, a quarter of the strip height, used for cursor layout and
        /// scaled by DpiRatioX where drawn or hit-tested; the two trail sizes keep the DPI-scaled
        /// slicing border.
        /// </summary>
        Size imageCursorSize, imageSmallCursorSize, trailImageSize, trailSmallImageSize;
        Bitmap[] trailImages, trailImagesDisabled,
            trailImagesSmall, trailImagesDisabledSmall;
        Bitmap imageGraduationBig, imageGraduationSmall, imageGraduationBigDisabled, imageGraduationSmallDisabled,
            imageSmallGraduationBig, imageSmallGraduationSmall, imageSmallGraduationBigDisabled, imageSmallGraduationSmallDisabled;

        #endregion

        /// <summary>
        /// rectLeft and rectRight are CursorWidth squares at the ends whose Y is set by OnPaint to
        /// the text band height; the trail and value-text hit tests use them. rectCursor is in
        /// slider-image coordinates, without that band offset.
        /// </summary>
        Rectangle rectLeft, rectRight, rectCursor;
        /// <summary>
        /// Trail rectangle in slider-image coordinates, rebuilt by GetSliderImage on each paint;
        /// InitSlider and CalcCursorRectangle read its Left and Width.
        /// </summary>
        Rectangle outerRect;
        /// <summary>
        /// clickRegion is the region under the pointer at MouseDown and is compared with the
        /// release region; clickRegion2xClick holds the region of the last click released on the
        /// cursor or label, for OnDoubleClick.
        /// </summary>
        EClickRegion clickRegion, clickRegion2xClick;
        bool showScale = false, showText = false;
        bool isSmall = false, isDoubleClicked = false;
        /// <summary>
        /// inDragMode runs from a MouseDown on the cursor, or a touch pan, until release;
        /// inWheelMode runs from the first wheel notch until the wheel timer fires or a
        /// hover-activated slider loses the pointer, and startWheelValue is compared then.
        /// </summary>
        bool inDragMode = false, inWheelMode = false;
        float startDragValue = 0, startWheelValue = 0;
        int dragOffset = 0;

        /// <summary>
        /// keyPressValue holds the value before the first arrow key of a press; OnKeyUp raises
        /// SliderValueChanged only if the value has moved from it.
        /// </summary>
        bool inKeyPress = false;
        float keyPressValue = 0;

        /// <summary>
        /// trailWidth is Width minus CursorWidth; valueRange is the number of SmallValue steps from
        /// MinValue to MaxValue; cursorPixInc is pixels per step; cursorPosition is the cursor's
        /// left x.
        /// </summary>
        int trailWidth, valueRange, cursorPosition;
        float cursorPixInc;
        Font textFont;
        StringFormat textFormat;
        /// <summary>
        /// Defaults give a 0 to 1 range in 100 steps of 0.01, a big step of 0.1 and a starting
        /// value of 0.4.
        /// </summary>
        private float maxValue = 1f, minValue = 0f, defValue = 0f,
            smallValue = 0.01f, bigValue = 0.1f, curValue = 0.4f;
        private bool useDef = true;
        /// <summary>
        /// Set by DrawText on each paint; its size becomes the first size of the value box.
        /// </summary>
        Rectangle rectLastValueText;
        KTextSliderControl txtVal;
        Color textBoxValueBackColor = Color.FromArgb(236, 236, 236); //WPF: #FFECECEC.

        int textHeight = 15;
        private bool isFloatSlider;


        /// <summary>
        /// Called by DrawText, IsTextValue and EditValue, so it must not be null; the constructor
        /// sets DefaultLabelFunction and ShowValueAsFloat replaces it.
        /// </summary>
        public SliderLabelFunction LabelFunction;
        public SliderInvertFunction UnLabelFunction;

        /// <summary>
        /// Loads every skin image once, sized for the current DPI, and sets a 200-pixel-wide
        /// default; values that depend on outerRect wait for the first paint.
        /// </summary>
        public KSlider()
        {

            InitializeComponent();

			// The base WndProc delegate lets touchSupport pass on the messages it does not
			// consume.
			touchSupport = new TouchSupport(this, new TouchSupport.WndProcDlg(base.WndProc));
			touchSupport.TouchPan += new TouchPanEventHandler(TouchPanned);

            // WinForms only accepts Color.Transparent as BackColor once
            // SupportsTransparentBackColor is set, so this must precede the BackColor line.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            BackColor = Color.Transparent;
            textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            textFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft);
            int maxHeight = 0;
            // Empty bitmaps whose CursorWidth-square sizes define the end regions rectLeft and
            // rectRight.
            imageRight = new Bitmap(CursorWidth, CursorWidth);
            imageLeft = new Bitmap(CursorWidth, CursorWidth);

            // Each cursor strip stacks four states vertically, hence the division by four; indexes
            // 0 to 3 are loaded as normal, active, pressed and disabled.
            Size cursorImageSize = ControlImages.GetImage("SliderButtons", -1).Size;
            imageCursorSize = new Size(cursorImageSize.Width, cursorImageSize.Height / 4);

            cursorImageSize = ControlImages.GetImage("SliderButtons").Size;
            Size cursorSize = new Size(cursorImageSize.Width, cursorImageSize.Height / 4);

            imageCursor = ControlImages.GetImage("SliderButtons", true, 0, cursorSize);
            imageCursorActive = ControlImages.GetImage("SliderButtons", true, 1, cursorSize);
            imageCursorPressed = ControlImages.GetImage("SliderButtons", true, 2, cursorSize);
            imageCursorDisabled = ControlImages.GetImage("SliderButtons", true, 3, cursorSize);

            cursorImageSize = ControlImages.GetImage("SliderButtonsSmall", -1).Size;
            imageSmallCursorSize = new Size(cursorImageSize.Width, cursorImageSize.Height / 4);

            cursorImageSize = ControlImages.GetImage("SliderButtonsSmall").Size;
            cursorSize = new Size(cursorImageSize.Width, cursorImageSize.Height / 4);

            imageSmallCursor = ControlImages.GetImage("SliderButtonsSmall", true, 0, cursorSize);
            imageSmallCursorActive = ControlImages.GetImage("SliderButtonsSmall", true, 1, cursorSize);
            imageSmallCursorPressed = ControlImages.GetImage("SliderButtonsSmall", true, 2, cursorSize);
            imageSmallCursorDisabled = ControlImages.GetImage("SliderButtonsSmall", true, 3, cursorSize);

            imageTrail = ControlImages.GetImage("SliderBox");
            // Border size and padding for slicing the trail strip, given for a DPI ratio of 1 and
            // multiplied below.
            Padding padding = new Padding(1, 3, 5, 3);
            Size borderSize = new Size(8, 8);
            // The DPI ratio rounded up to a whole factor, capped at 4: 1.25 gives 2, 2.5 gives 3,
            // 3.2 gives 4, and 1 or less stays 1.
            int dpiMultiplicationRatio = 1;
            if (GraphicsUtils.DpiRatioX > 1)
            {
                if (GraphicsUtils.DpiRatioX <= 2)
                    dpiMultiplicationRatio = 2;
                else
                    if (GraphicsUtils.DpiRatioX <= 3)
                        dpiMultiplicationRatio = 3;
                    else
                        dpiMultiplicationRatio = 4;
            }

            if (dpiMultiplicationRatio > 1)
            {
                borderSize.Width *= dpiMultiplicationRatio;
                borderSize.Height *= dpiMultiplicationRatio;
                padding = new Padding(padding.Left * dpiMultiplicationRatio, padding.Top * dpiMultiplicationRatio, padding.Right * dpiMultiplicationRatio, padding.Bottom * dpiMultiplicationRatio);
            }

            trailImageSize = borderSize;

            // Slices 0 and 1 of the strip are the enabled and disabled trail pieces; slices 2 to 5
            // are the big and small scale marks, each enabled then disabled.
            trailImages = ControlImages.SliceImage(imageTrail, true, 0, borderSize, padding);
            trailImagesDisabled = ControlImages.SliceImage(imageTrail, true, 1, borderSize, padding);
            imageGraduationBig = ControlImages.GetImage("SliderBox", true, 2, borderSize);
            imageGraduationBigDisabled = ControlImages.GetImage("SliderBox", true, 3, borderSize);
            imageGraduationSmall = ControlImages.GetImage("SliderBox", true, 4, borderSize);
            imageGraduationSmallDisabled = ControlImages.GetImage("SliderBox", true, 5, borderSize);


            // The small trail uses the same layout with a 6-pixel border and narrower padding,
            // scaled by the same factor.
            borderSize = new Size(6, 6);
            padding = new Padding(1, 2, 4, 2);
            if (dpiMultiplicationRatio > 1)
            {
                borderSize.Width *= dpiMultiplicationRatio;
                borderSize.Height *= dpiMultiplicationRatio;
                padding = new Padding(padding.Left * dpiMultiplicationRatio, padding.Top * dpiMultiplicationRatio, padding.Right * dpiMultiplicationRatio, padding.Bottom * dpiMultiplicationRatio);
            }
            trailSmallImageSize = borderSize;
            imageTrailSmall = ControlImages.GetImage("SliderBoxSmall");
            trailImagesSmall = ControlImages.SliceImage(imageTrailSmall, true, 0, borderSize, padding);
            trailImagesDisabledSmall = ControlImages.SliceImage(imageTrailSmall, true, 1, borderSize, padding);
            imageSmallGraduationBig = ControlImages.GetImage("SliderBoxSmall", true, 2, borderSize);
            imageSmallGraduationBigDisabled = ControlImages.GetImage("SliderBoxSmall", true, 3, borderSize);
            imageSmallGraduationSmall = ControlImages.GetImage("SliderBoxSmall", true, 4, borderSize);
            imageSmallGraduationSmallDisabled = ControlImages.GetImage("SliderBoxSmall", true, 5, borderSize);

            // maxHeight starts at 0, so this takes the cursor state height; the control is then
            // made 5 pixels taller than the cursor.
            maxHeight = imageCursorSize.Height > maxHeight ? imageCursorSize.Height : maxHeight;
            Size = new Size(200, maxHeight);
            Height = maxHeight + 5;
            rectLeft = new Rectangle(new Point(0, 0), imageLeft.Size);
            // Placed at the right edge for now; GetSliderImage moves rectRight to x =
            // outerRect.Width on every paint.
            rectRight = new Rectangle(new Point(Size.Width - imageRight.Width, 0), imageRight.Size);
            trailWidth = Size.Width - CursorWidth;
            // Wiring both events to ValueChange means any raise, from any input path, repaints the
            // control.
            SliderValueChanging += new SliderValueHandler(ValueChange);
            SliderValueChanged += new SliderValueHandler(ValueChange);
            EnabledChanged += new EventHandler(ControlEnabledChanged);
            LabelFunction = DefaultLabelFunction;
            // A 20 ms poll that OnMouseEnter starts and OnMouseLeave stops, so pressing Ctrl after
            // the pointer is already over the control still activates it.
            activationTimer = new Timer();
            activationTimer.Interval = 20;
            activationTimer.Tick += ActivationTimerTick;
        }


        /// <summary>
        /// Does nothing once hover activation is on. Otherwise, if only Ctrl is held (the equality
        /// excludes Shift or Alt with it) and the pointer is inside the unfocused control, it
        /// focuses it and sets the flags that the wheel, mouse-leave and key-up handlers check.
        /// </summary>
        private void ActivationTimerTick(object sender, EventArgs e)
        {
            if (sliderActivatedByHovering)
                return;
            Point point = this.PointToClient(Cursor.Position);
            if (Control.ModifierKeys == Keys.Control)
            {
                if (ClientRectangle.Contains(point) && !Focused)
                {
                    Focus();
                    sliderActivatedByHovering = true;
                    ctrlKeyDown = true;
                }

            }
        }


        /// <summary>
        /// Only trailWidth follows the new size here; the step scale and cursor rectangle are
        /// rebuilt on the next paint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            trailWidth = Size.Width - CursorWidth;
        }

        /// <summary>
        /// Runs from GetSliderImage on every paint, after outerRect is set. With the defaults at
        /// DPI ratio 1: valueRange = round(1 / 0.01) = 100, trailWidth 187, outerRect width 189, so
        /// cursorPixInc = (187 - (200 - 189) + 4) / 100 = 1.8 pixels per step.
        /// </summary>
        public void InitSlider()
        {

            valueRange = (int)Math.Round((maxValue - minValue) / smallValue);
            cursorPixInc = (float)(trailWidth - (Width - outerRect.Width) + (int)(4 * GraphicsUtils.DpiRatioX)) / (float)valueRange;
            CalcCursorRectangle();
            // The value box is made once; EditValue places and sizes it each time it opens.
            if (txtVal != null)
                return;

            // The box is a hidden child until EditValue shows it; when it loses focus this slider
            // is recorded in lastEditedSlider for ControlGotFocus.
            txtVal = new KTextSliderControl(this);
            txtVal.Font = textFont;
            txtVal.Location = new Point(Width - (int)(50 * GraphicsUtils.DpiRatioX), (int)(TextHeight * GraphicsUtils.DpiRatioX));
            txtVal.Size = rectLastValueText.Size;
            txtVal.Visible = false;
            txtVal.Parent = this;
            txtVal.LostFocus += new System.EventHandler(ValueTextLostFocus);
            txtVal.BorderStyle = BorderStyle.FixedSingle;
            txtVal.BackColor = TextBoxValueBackColor;
            txtVal.AcceptsReturn = false;
            Controls.Add(txtVal);

            txtVal.CausesValidation = true;
        }

        /// <summary>
        /// The cast truncates toward zero: 0.4 gives "0" and -1.7 gives "-1", so the default 0 to 1
        /// range shows only "0" or "1".
        /// </summary>
        public static string DefaultLabelFunction(float sliderValue)
        {
            return ("" + (int)sliderValue);
        }
        /// <summary>
        /// One decimal place, for example 2.36 gives "2.4".
        /// </summary>
        private static string GetFloatValue(float sliderValue)
        {
            return string.Format("{0:f1}", sliderValue);
        }
        /// <summary>
        /// cursorPosition is the number of steps above MinValue times pixels per step, plus the
        /// trail's left edge, minus 2 scaled pixels. With 0.5 and 1.8 pixels per step that is about
        /// 90, plus 5, minus 2; the cursor's bottom sits on SliderHeight and its size is the cursor
        /// image size times DpiRatioX.
        /// </summary>
        private void CalcCursorRectangle()
        {

            cursorPosition = (int)(((curValue - minValue) * cursorPixInc) / smallValue)
                + outerRect.Left
                - (int)(2 * GraphicsUtils.DpiRatioX);
            if (isSmall)
                rectCursor = new Rectangle(new Point(cursorPosition, SliderHeight - (int)(imageSmallCursorSize.Height * GraphicsUtils.DpiRatioX)), new Size((int)(imageSmallCursorSize.Width * GraphicsUtils.DpiRatioX), (int)(imageSmallCursorSize.Height * GraphicsUtils.DpiRatioX)));
            else
                rectCursor = new Rectangle(new Point(cursorPosition, SliderHeight - (int)(imageCursorSize.Height * GraphicsUtils.DpiRatioX)), new Size((int)(imageCursorSize.Width * GraphicsUtils.DpiRatioX), (int)(imageCursorSize.Height * GraphicsUtils.DpiRatioX)));
                 }

        /// <summary>
        /// The hover timer is stopped first so its Tick handler no longer runs for this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            activationTimer.Stop();
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Area from the left end, at the text band's Y, up to the cursor's left x, one cursor
        /// height tall.
        /// </summary>
        private bool IsLeftTrail(int x, int y)
        {
            Point top = new Point(rectLeft.X, rectLeft.Y);
            Size size = new Size(rectCursor.X, rectCursor.Height); ;
            Rectangle r = new Rectangle(top, size);
            return r.Contains(x, y);
        }

        /// <summary>
        /// Area from the cursor's right edge to half a cursor width short of rectRight's x, one
        /// cursor height tall.
        /// </summary>
        private bool IsRightTrail(int x, int y)
        {
            Point top = new Point(rectCursor.X + rectCursor.Width, rectRight.Y);
            Size size = new Size(rectRight.X - rectCursor.X - rectCursor.Width / 2, rectCursor.Height);
            Rectangle r = new Rectangle(top, size);
            return r.Contains(x, y);
        }

        /// <summary>
        /// A 100-pixel-wide area ending half an end width from the right, as tall as rectRight.Y;
        /// OnPaint sets that Y to 0 when ShowText is off, leaving an empty area that never matches.
        /// </summary>
        private bool IsTextValue(int x, int y)
        {
            string val = LabelFunction(curValue);
            int width = 100;
            Point top = new Point(Width - width - rectRight.Width / 2, 0);
            Size size = new Size(width, rectRight.Y);
            Rectangle r = new Rectangle(top, size);
            return r.Contains(x, y);
        }

        /// <summary>
        /// The first match wins, so where CursorExpandedRect overlaps a trail area the click counts
        /// as a trail click; anything above the scaled TextHeight that matched nothing else is the
        /// label.
        /// </summary>
        private EClickRegion DetermineRegion(int x, int y)
        {
            if (IsLeftTrail(x, y))
                return EClickRegion.LeftTrail;
            if (IsRightTrail(x, y))
                return EClickRegion.RightTrail;
            if (CursorExpandedRect.Contains(x, y))
                return EClickRegion.Cursor;
            if (IsTextValue(x, y))
                return EClickRegion.TextVal;
            if (y < (int)(TextHeight * GraphicsUtils.DpiRatioX))
                return EClickRegion.TextLabel;
            return EClickRegion.None;
        }

        #region Code generated for Windows Forms Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion

        /// <summary>
        /// Handlers get the value passed in; the parameterless overload passes curValue.
        /// </summary>
        private void RaiseValueChanged(float val)
        {
            if (SliderValueChanged != null)
                SliderValueChanged(this, new SliderArgs(val));

            OnPropertyChanged(new PropertyChangedEventArgs("CurrentValue"));
        }

        private void RaiseValueChanged()
        {
            RaiseValueChanged(curValue);
        }

        /// <summary>
        /// The in-motion counterpart of RaiseValueChanged, used by drags, touch pans, arrow keys
        /// and the wheel.
        /// </summary>
        private void RaiseValueChanging(float val)
        {
            if (SliderValueChanging != null)
                SliderValueChanging(this, new SliderArgs(val));

            OnPropertyChanged(new PropertyChangedEventArgs("CurrentValue"));
        }

        private void RaiseValueChanging()
        {
            RaiseValueChanging(curValue);
        }

        /// <summary>
        /// Goes through CurrentValue's range check and repaint, then raises SliderValueChanged when
        /// the requested value differs from the current one; setting CurrentValue directly raises
        /// no event.
        /// </summary>
        public void SetValue(float newValue)
        {
            float oldValue = CurrentValue;
            if (oldValue != newValue)
            {
                CurrentValue = newValue;
                RaiseValueChanged();
            }
        }

        /// <summary>
        /// Values outside MinValue..MaxValue are ignored, but the control still repaints; the check
        /// uses the limits in force at that moment, so set them first.
        /// </summary>
        [Category("Behavior")]
        public float CurrentValue
        {
            get
            {
                return curValue;
            }
            set
            {
                if (value >= minValue && value <= maxValue)
                    curValue = value;

                Refresh();
            }
        }

        /// <summary>
        /// Read by OnDoubleClick as the reset target; a value outside the current range is dropped
        /// without notice, so set MinValue and MaxValue before it.
        /// </summary>
        [Category("Behavior"),
        ]
        public float DefaultValue
        {
            get
            {
                return defValue;
            }
            set
            {
                if (value >= minValue && value <= maxValue)
                    defValue = value;
            }
        }

        [Category("Behavior")]
        public bool DoubleClickResetsValue
        {
            get
            {
                return useDef;
            }
            set
            {
                useDef = value;
            }
        }

        /// <summary>
        /// Not checked against MaxValue, curValue or defValue; the step count and pixel scale
        /// follow on the next paint.
        /// </summary>
        [Category("Behavior")]
        public float MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }

        [Category("Behavior")]
        public float MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// One step: the unit of valueRange, trail clicks, drags and arrow keys, and of each wheel
        /// notch.
        /// </summary>
        [Category("Behavior")]
        public float SmallValue
        {
            get
            {
                return smallValue;
            }
            set
            {
                smallValue = value;
            }
        }

        /// <summary>
        /// The arrow-key step while Shift is held; the wheel multiplies its notch count by it while
        /// shiftKeyDown is set.
        /// </summary>
        [Category("Behavior")]
        public float BigValue
        {
            get
            {
                return bigValue;
            }
            set
            {
                bigValue = value;
            }
        }

        /// <summary>
        /// Read by GetSliderImage on the next paint; setting it does not repaint.
        /// </summary>
        [Category("Appearance")]
        public bool ShowScale
        {
            get
            {
                return showScale;
            }
            set
            {
                showScale = value;
            }
        }

        /// <summary>
        /// When true, OnPaint reserves a text band above the slider and CursorVisibleRect moves the
        /// cursor hit area down by the scaled TextHeight.
        /// </summary>
        [Category("Appearance")]
        public bool ShowText
        {
            get
            {
                return showText;
            }
            set
            {
                showText = value;
            }
        }

        /// <summary>
        /// Replaces LabelFunction with the one-decimal or whole-number formatter, dropping any
        /// custom function assigned before.
        /// </summary>
        [Category("Appearance")]
        public bool ShowValueAsFloat
        {
            get
            {
                return isFloatSlider;
            }
            set
            {
                if (value)
                    LabelFunction = GetFloatValue;
                else
                    LabelFunction = DefaultLabelFunction;
                isFloatSlider = value;
            }
        }

        /// <summary>
        /// Returns without effect until the first paint has created txtVal.
        /// </summary>
        private void EditValue()
        {
            if (txtVal == null)
                return;
            int width = (int)(50 * GraphicsUtils.DpiRatioX);
            txtVal.Location = new Point(Width - width, 0);
            txtVal.Multiline = true;
            // Height is the scaled TextHeight plus 2 scaled pixels, using DpiRatioY when
            // TextHeight is below 15; TextHeight 15 at ratio 1 gives 17.
            txtVal.Size = new Size(width, ((int)(GraphicsUtils.DpiRatioX * TextHeight) < (int)(15 * GraphicsUtils.DpiRatioX) ? (int)(TextHeight * GraphicsUtils.DpiRatioY) : (int)(TextHeight * GraphicsUtils.DpiRatioX)) + (int)(2 * GraphicsUtils.DpiRatioX));
            // A trailing percent sign from the label is dropped so the box holds only the number.
            txtVal.Text = LabelFunction(curValue).EndsWith("%") ? LabelFunction(curValue).Substring(0, LabelFunction(curValue).Length - 1) : LabelFunction(curValue);
            txtVal.Visible = true;
            txtVal.Focus();
            // Selecting all the text lets typing replace the old value at once.
            txtVal.Select(0, txtVal.Text.Length);
        }

        /// <summary>
        /// WinForms raises DoubleClick between the second MouseDown and MouseUp, so
        /// clickRegion2xClick still holds what the first click's MouseUp recorded; isDoubleClicked
        /// makes the next MouseUp skip its click handling.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            bool clickOnSlider = clickRegion2xClick == EClickRegion.Cursor ||
                clickRegion2xClick == EClickRegion.TextLabel;
            if (DoubleClickResetsValue)
            {
                if (clickOnSlider)
                    if (CurrentValue != DefaultValue)
                    {
                        CurrentValue = DefaultValue;
                        RaiseValueChanged();
                        isDoubleClicked = true;
                    }
            }
            // Cleared so a later double click needs a new first click on the cursor or label.
            clickRegion2xClick = EClickRegion.None;
        }

        /// <summary>
        /// True while focus came from Ctrl being held with the pointer over the control, rather
        /// than from a click.
        /// </summary>
        bool sliderActivatedByHovering = false;
        private Timer activationTimer;

       
        /// <summary>
        /// Starts the hover poll and covers the case where Ctrl is already held as the pointer
        /// enters.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            activationTimer.Start();
            base.OnMouseEnter(e);
            if (!Focused)
                if (Control.ModifierKeys == Keys.Control)
                {
                    Focus();
                    sliderActivatedByHovering = true;
                    ctrlKeyDown = true;
                }
        }

        /// <summary>
        /// While Ctrl is held over the control, focus is taken back at once; without Ctrl, hover
        /// activation ends. After arrow-key moves focus is also taken back, so further keys still
        /// reach the slider.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            if (Control.ModifierKeys == Keys.Control)
            {
                Point point = Cursor.Position;
                point = this.PointToClient(point);
                if (ClientRectangle.Contains(point))
                {
                    Focus();
                    sliderActivatedByHovering = true;
                    ctrlKeyDown = true;
                }
            }
            else
                sliderActivatedByHovering = false;

            if (sliderMovedWithKeyboard)
            {
                sliderMovedWithKeyboard = false;
                Focus();
            }
        }

        /// <summary>
        /// Only a hover-activated slider commits a pending wheel change and clears drag and key
        /// state when the pointer leaves; a slider focused by clicking keeps them.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            activationTimer.Stop();
            if (sliderActivatedByHovering)
            {
                if (inWheelMode && startWheelValue != curValue)
                {
                    RaiseValueChanged();
                    inWheelMode = false;
                }
                clickRegion = EClickRegion.None;
                inDragMode = false;
                inKeyPress = false;
                Refresh();
                sliderActivatedByHovering = false;
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Focus is taken so later keys and wheel reach the slider; dragging starts only on the
        /// cursor region, and trail and text clicks wait for MouseUp.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            sliderMovedWithKeyboard = false;

            base.OnMouseDown(e);
            if (!Focused)
                Focus();
            clickRegion = DetermineRegion(e.X, e.Y);
            Console.WriteLine("Click region is {0} ({1},{2}) from {3}", clickRegion, e.X, e.Y, CursorVisibleRect);
            if (clickRegion == EClickRegion.Cursor)
            {
                inDragMode = true;
                startDragValue = curValue;
                dragOffset = e.X - CursorVisibleRect.Left;
            }
        }

        /// <summary>
        /// A click acts only if pressed and released in the same region. The finally block also
        /// runs on the early return after a double click, so drag state is always cleared and the
        /// control repainted.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                if (isDoubleClicked)
                {
                    isDoubleClicked = false;
                    return;
                }

                sliderMovedWithKeyboard = false;
                base.OnMouseUp(e);
                EClickRegion release = DetermineRegion(e.X, e.Y);
                clickRegion2xClick = EClickRegion.None;

                // width is the trail less a 4-pixel scaled margin at each end and limitL is the
                // first usable x; with the defaults at ratio 1 they are 179 and 9.
                int width = trailWidth - 2 * (int)(4 * GraphicsUtils.DpiRatioX);
                int limitL = outerRect.Left + (int)(4 * GraphicsUtils.DpiRatioX);

                if (clickRegion == release)
                {
                    if (clickRegion == EClickRegion.Cursor || clickRegion == EClickRegion.TextLabel)
                        clickRegion2xClick = clickRegion;
                    if (clickRegion == EClickRegion.LeftTrail)
                    {
                        int x = e.X;
                        // Clicks left of half the cursor width minus one do nothing; when
                        // SmallValue exceeds 1.01, x stays the raw mouse x without subtracting
                        // limitL.
                        if (e.X >= CursorVisibleRect.Width / 2 - 1)
                        {
                            if (smallValue <= 1.01f)
                                x = Math.Max(e.X - limitL, 0);
                            // Rounded to a whole number of steps. Example: x 94, 100 steps, width
                            // 179, step 0.01, min 0 gives 52.5… steps, which rounds to 0.53.
                            curValue = (float)(Math.Round(x * valueRange / (float)width) * smallValue + minValue);
                            Invalidate();
                            RaiseValueChanged();
                        }
                    }
                    if (clickRegion == EClickRegion.RightTrail)
                    {
                        int x = e.X;
                        if (smallValue <= 1.01f)
                            x = e.X - limitL;
                        // Rounded to a whole number of steps, then clamped to MaxValue, so clicks
                        // past the right end give the maximum.
                        curValue = (float)Math.Min(Math.Round(x * valueRange / (float)width) * smallValue + minValue, maxValue);
                        Invalidate();
                        RaiseValueChanged();
                    }
                    if (clickRegion == EClickRegion.TextVal)
                        EditValue();
                }
                // A drag raised only SliderValueChanging while moving, so its release commits with
                // SliderValueChanged, wherever the button goes up.
                if (inDragMode)
                    RaiseValueChanged();
            }
            finally
            {
                clickRegion = EClickRegion.None;
                inDragMode = false;

                Refresh();
            }
        }

        /// <summary>
        /// Maps the pan position, less the gesture offset plus half the cursor image, onto the
        /// trail with integer division: xPos 93, 100 steps and trailWidth 187 give 9300 / 187 = 49
        /// steps, 0.49. At the gesture's end SliderValueChanged carries the last value already
        /// applied.
        /// </summary>
        void TouchPanned(object sender, TouchPanEventArgs args)
        {
            inDragMode = true;

            int xPos = args.NewPosition.X - args.Offset.X + imageCursor.Size.Width / 2 + 1;
            if (xPos < 0)
                xPos = 0;
            if (xPos > trailWidth)
                xPos = trailWidth;
            float newVal = xPos * valueRange / trailWidth * smallValue + minValue;
            if (args.GestureFinished)
            {
                RaiseValueChanged();
                inDragMode = false;
                return;
            }
            if (curValue != newVal)
            {
                curValue = newVal;
                Invalidate();
                RaiseValueChanging();
            }
        }

        /// <summary>
        /// xPos * valueRange / width is integer math, so the value snaps down to whole steps: xPos
        /// 90, 100 steps and width 179 give 9000 / 179 = 50 steps, 0.5; xPos is clamped to 0..width
        /// first.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (inDragMode)
            {
                int xPos = e.X + 1 - (int)(((isSmall ? imageSmallCursorSize.Width : imageCursorSize.Width) / 2) * GraphicsUtils.DpiRatioX);
                int width = trailWidth - 8;
                if (xPos < 0) xPos = 0;
                if (xPos > width) xPos = width;
                float newVal = xPos * valueRange / width * smallValue + minValue;
                if (curValue != newVal)
                {
                    curValue = newVal;
                    Invalidate();
                    RaiseValueChanging();
                }
            }
        }

        #region Keyboard processing

        /// <summary>
        /// Written by the key and hover handlers and read by the wheel handler and OnKeyUp.
        /// </summary>
        volatile bool shiftKeyDown;
        volatile bool ctrlKeyDown;
        /// <summary>
        /// Inverts the base answer for Right, Left, Shift and Control, so arrow keys reach
        /// OnKeyDown instead of moving focus; two specific combined key values are also accepted as
        /// input.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            bool result = base.IsInputKey(keyData);
            if (keyData == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift )) return true;
            if (keyData == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift )) return true;
            if (keyData == Keys.Right || keyData == Keys.Left || keyData == Keys.Shift || keyData == Keys.Control)
                return !result;
            return result;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return base.ProcessCmdKey(ref msg, keyData);

        }

        bool sliderMovedWithKeyboard = false;
        /// <summary>
        /// Right and Left step by SmallValue, or BigValue with Shift, cut to the room left so the
        /// value lands on the limit: at 0.95 of 1 with BigValue 0.1, Shift+Right adds 0.05. Space
        /// opens the value box.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            MiscUtils.TraceMsg("Key downed: val={0}, shift={1}, mod={2}, 3={3}", e.KeyValue, e.Shift, e.Modifiers, e.KeyCode);
            shiftKeyDown = e.Shift;
            {
                float incr = e.Shift ? bigValue : smallValue;
                if (e.KeyCode != Keys.ShiftKey)
                {
                    if (e.KeyCode == Keys.Right)
                    {
                        sliderMovedWithKeyboard = true;
                        incr = Math.Min(incr, (maxValue - CurrentValue));
                        if (!inKeyPress) keyPressValue = curValue;
                        float val = curValue + incr;
                        if (val <= maxValue)
                            curValue = val;
                        Refresh();
                        RaiseValueChanging();
                    }
                    if (e.KeyCode == Keys.Left)
                    {
                        sliderMovedWithKeyboard = true;
                        incr = Math.Min(incr, Math.Abs((minValue - CurrentValue)));
                        if (!inKeyPress) keyPressValue = curValue;
                        float val = curValue - incr;
                        if (val >= minValue)
                            curValue = val;
                        Refresh();
                        RaiseValueChanging();
                    }
                    if (e.KeyCode == Keys.Space)
                    {
                        EditValue();
                    }
                }
                // inKeyPress stays false while Ctrl is held; when set it draws the pressed cursor
                // and keeps key repeats from overwriting keyPressValue.
                if (!e.Control)
                    inKeyPress = true;
            }
        }

        /// <summary>
        /// Releasing Ctrl after a Ctrl activation clears the form's ActiveControl so the slider
        /// gives up focus, and resets drag and key state. Releasing an arrow key commits with
        /// SliderValueChanged if the value moved since the press began.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (ctrlKeyDown && !e.Control)
            {
                Control parentControl = this.Parent;
                // Walks up to the nearest Form; the slider must have a parent when this runs.
                while (parentControl.Parent != null && ! (parentControl is Form))
                    parentControl = parentControl.Parent;
                if (parentControl is Form)
                    ((Form)parentControl).ActiveControl = null;

                clickRegion = EClickRegion.None;
                inDragMode = false;
                inKeyPress = false;
                Refresh();
                ctrlKeyDown = false;
                sliderActivatedByHovering = false;
            }

            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
                if (keyPressValue != curValue)
                {
                    RaiseValueChanged();
                }
            }
            shiftKeyDown = e.Shift;
            inKeyPress = false;
            Refresh();
        }


        #endregion


        /// <summary>
        /// One timer shared by every slider, so a wheel notch on any slider restarts the one-second
        /// wait.
        /// </summary>
        private static Timer sTimer = new Timer();

        /// <summary>
        /// Stops and restarts the shared timer for a full second and attaches this slider's
        /// TimerTick, which detaches itself when it fires.
        /// </summary>
        void startWheelTimer()
        {
            lock (sTimer)
            {
                if (sTimer.Enabled)
                    sTimer.Stop();
                sTimer.Interval = 1000;
                sTimer.Tick += TimerTick;
                sTimer.Start();
            }
        }

        /// <summary>
        /// Ends the wheel gesture a second after the last notch: SliderValueChanged only if the
        /// value differs from startWheelValue, and inWheelMode is cleared even if a handler throws,
        /// so the next notch starts a new gesture.
        /// </summary>
        void TimerTick(object sender, EventArgs e)
        {
            lock (sTimer)
            {
                try
                {
                    sTimer.Stop();
                    sTimer.Tick -= TimerTick;
                    if (inWheelMode && startWheelValue != curValue)
                    {
                        RaiseValueChanged();
                    }
                }
                finally
                {
                    inWheelMode = false;
                }
            }
        }

        /// <summary>
        /// Ignores wheel events outside the client area, and for a hover-activated slider unless
        /// Ctrl is still held. One notch (Delta 120 over 120) moves one SmallValue; Shift
        /// multiplies the notch count by BigValue first, then the result is clamped to the range.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!ClientRectangle.Contains(e.Location))
                return;
            if (sliderActivatedByHovering)
                if (Control.ModifierKeys != Keys.Control)
                    return;
            sliderMovedWithKeyboard = false;
            base.OnMouseWheel(e);
            if (!inWheelMode)
            {
                startWheelValue = curValue;
                inWheelMode = true;
            }

            float delta = (float)e.Delta / (float)SystemInformation.MouseWheelScrollDelta;
            if (shiftKeyDown)
                delta *= bigValue;
            float val = curValue + delta * smallValue;

            if (val > maxValue) val = maxValue;
            if (val < minValue) val = minValue;

            curValue = val;
            Refresh();
            RaiseValueChanging();
            startWheelTimer();
        }

        /// <summary>
        /// Draws the source stretched into a new w by h bitmap, which the caller owns.
        /// </summary>
        private static Bitmap ResizeImage(Bitmap bmIn, int w, int h)
        {
            Bitmap bmOut = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(bmOut);
            Rectangle r1 = new Rectangle(0, 0, w, h);
            g.DrawImage(bmIn, r1);
            g.Dispose();
            return bmOut;
        }

        /// <summary>
        /// The value text sits right-aligned half an end width from the right edge and the label
        /// near the left. rectLastValueText is placed left of the value text at twice its width;
        /// the value text is always ForeColor.
        /// </summary>
        private void DrawText(Graphics g)
        {
            Brush myBrush = new SolidBrush(ForeColor);
            string val = LabelFunction(curValue);
            SizeF size = g.MeasureString(val, textFont);
            Point offset = new Point(Width - (int)size.Width - rectRight.Width / 2, 0);
            rectLastValueText = new Rectangle(offset, size.ToSize());
            rectLastValueText.X = offset.X - (int)size.Width * 2;
            rectLastValueText.Width = (int)size.Width * 2;
            g.DrawString(Text, textFont, (Enabled || disableForSmoothing) ? myBrush : Brushes.DarkGray, rectLeft.Width / 2 - 3, offset.Y);
            g.DrawString(val, textFont, myBrush, (float)offset.X, (float)offset.Y);
            myBrush.Dispose();
        }

        /// <summary>
        /// Adds the amounts to each color channel, clamped to 0..255, and keeps alpha; pure white
        /// pixels are left as they are. R 200 plus 100 gives 255 and 30 minus 50 gives 0. The
        /// bitmap is changed in place and the same object is returned.
        /// </summary>
        private static Bitmap GetColorTonedImage(Bitmap bm, short redToAdd, short greenToAdd, short blueToAdd)
        {
            for (int i = 0; i < bm.Width; i++)
                for (int j = 0; j < bm.Height; j++)
                {
                    Color color = bm.GetPixel(i, j);
                    Color newColor; ;
                    if (color != Color.White)
                        newColor = (Color.FromArgb(color.A, Math.Min(255, Math.Max(0, color.R + redToAdd)), Math.Min(255, Math.Max(0, color.G + greenToAdd)), Math.Min(255, Math.Max(0, color.B + blueToAdd))));
                    else
                        newColor = color;
                    bm.SetPixel(i, j, newColor);
                }
            return bm;
        }

        private static Bitmap GetGrayTonedImage(Bitmap bm, short toneToAdd)
        {
            return GetColorTonedImage(bm, toneToAdd, toneToAdd, toneToAdd);
        }

        /// <summary>
        /// Copies the normal cursor and lightens it by valRatio times 100, so 0.5 adds 50 to each
        /// channel.
        /// </summary>
        private Bitmap GetMovingArrowImage(float valRatio)
        {
            Bitmap bm = new Bitmap(imageCursor);
            byte toneToAdd = (byte)(valRatio * 100);
            return GetGrayTonedImage(bm, toneToAdd);
        }

        /// <summary>
        /// Unscaled text band height, multiplied by DpiRatioX wherever layout or hit testing uses
        /// it.
        /// </summary>
        public int TextHeight
        {
            get { return textHeight; }
            set { textHeight = value; }
        }

        /// <summary>
        /// Height of the per-paint slider bitmap; the cursor's bottom edge is aligned to it.
        /// </summary>
        public int SliderHeight
        {
            get { return (int)(17 * GraphicsUtils.DpiRatioX); }
        }

        bool IsSliderMoving
        {
            get { return inDragMode || inKeyPress; }
        }

        /// <summary>
        /// Disabled wins over focus; a focused slider shows the pressed image during a drag or key
        /// press and the active image otherwise.
        /// </summary>
        private Bitmap ImageCursor
        {
            get
            {
                if (!Enabled)
                    return imageCursorDisabled;
                if (Focused)
                    if (IsSliderMoving)
                        return imageCursorPressed;
                    else
                        return imageCursorActive;
                return imageCursor;
            }
        }

        private Bitmap ImageCursorSmall
        {
            get
            {
                if (!Enabled)
                    return imageSmallCursorDisabled;
                if (Focused)
                    if (IsSliderMoving)
                        return imageSmallCursorPressed;
                    else
                        return imageSmallCursorActive;
                return imageSmallCursor;
            }
        }

        /// <summary>
        /// rectCursor moved into control coordinates, down by the scaled TextHeight when text is
        /// shown; drags and click tests use it.
        /// </summary>
        Rectangle CursorVisibleRect
        {
            get
            {
                Rectangle result = new Rectangle(rectCursor.Location, rectCursor.Size);
                if (ShowText)
                    result.Offset(0, (int)(TextHeight * GraphicsUtils.DpiRatioX));
                return result;
            }
        }

        /// <summary>
        /// The cursor hit area grows 15 pixels left, 5 right, 6 up and 2 down: a cursor from x 75
        /// to 88 is hit from 60 to 93.
        /// </summary>
        Rectangle CursorExpandedRect
        {
            get
            {
                Rectangle rect = new Rectangle(CursorVisibleRect.Location, CursorVisibleRect.Size);
                rect.Offset(-5, -2);
                rect.Inflate(10, 4);
                return rect;
            }
        }

        /// <summary>
        /// Size of the end regions and the amount subtracted from Width to get trailWidth.
        /// </summary>
        int CursorWidth
        {
            get
            {
                return (int)(13 * GraphicsUtils.DpiRatioX);
            }
        }

        /// <summary>
        /// Half the height of the trail's work rectangle.
        /// </summary>
        int TrailDeltaHeight
        {
            get
            {
                return (int)(4 * GraphicsUtils.DpiRatioX);
            }
        }

        /// <summary>
        /// Builds a new bitmap each paint that the caller must dispose. outerRect has to be set
        /// before InitSlider, since the pixel scale and cursor rectangle read it.
        /// </summary>
        Bitmap GetSliderImage()
        {
            Bitmap res = new Bitmap(Width, SliderHeight);
            Graphics g = Graphics.FromImage(res);
            int sliderPixOffset = SliderHeight / 2;
            // Centered on half of SliderHeight, two TrailDeltaHeights tall plus one pixel when
            // imageLeft's height is odd.
            Rectangle workRect = new Rectangle(TrailDeltaWidth, sliderPixOffset - TrailDeltaHeight, trailWidth, TrailDeltaHeight * 2 + imageLeft.Height % 2);
            outerRect = new Rectangle(workRect.Location, workRect.Size);
            outerRect.Inflate(1, 1);


            InitSlider();
            rectRight = new Rectangle(new Point(outerRect.Width, rectRight.Y), imageRight.Size);

            // Trail height reset to 8, or 6 when small, after InitSlider; it is multiplied by the
            // whole DPI factor to build the image and by DpiRatioX when drawn.
            outerRect.Height = 8;
            Bitmap[] images = Enabled ? trailImages : trailImagesDisabled;
            if (isSmall)
            {
                outerRect.Height = 6;
                images = Enabled ? trailImagesSmall : trailImagesDisabledSmall;
            }
            int dpiMultiplicationRatio = 1;
            if (GraphicsUtils.DpiRatioX > 1)
            {
                if (GraphicsUtils.DpiRatioX <= 2)
                    dpiMultiplicationRatio = 2;
                else
                    if (GraphicsUtils.DpiRatioX <= 3)
                        dpiMultiplicationRatio = 3;
                    else
                        dpiMultiplicationRatio = 4;
            }

            // imageTrail is replaced by the joined trail on every paint.
            imageTrail = ControlImages.BuildJoinedControl(images, new Size(outerRect.Width, outerRect.Height * dpiMultiplicationRatio), true);

            g.DrawImage(imageTrail, new Rectangle(outerRect.Left, outerRect.Top, outerRect.Width, (int)(outerRect.Height * GraphicsUtils.DpiRatioX)), new Rectangle(0, 0, imageTrail.Width, imageTrail.Height), GraphicsUnit.Pixel);
            if (showScale)
            {
                // With range 1 and 10 divisions the loop draws 11 marks: every tenth mark,
                // including the first and the last, uses the image in gradientBigToDraw and the
                // others use gradientSmallToDraw.
                int range = 1;
                int divisions = 10;
                int n = 0;
                Bitmap gradientBig = isSmall ? imageSmallGraduationBig : imageGraduationBig;
                Bitmap gradientSmall = isSmall ? imageSmallGraduationSmall : imageGraduationSmall;
                Bitmap gradientBigD = isSmall ? imageSmallGraduationBigDisabled : imageGraduationBigDisabled;
                Bitmap gradientSmallD = isSmall ? imageSmallGraduationSmallDisabled : imageGraduationSmallDisabled;
                Bitmap gradientBigToDraw = Enabled ? gradientBig : gradientBigD;
                Bitmap gradientSmallToDraw = Enabled ? gradientSmall : gradientSmallD;
                int diff = (int)(4 * GraphicsUtils.DpiRatioX);
                int total = outerRect.Width - 1 - 2 * diff;
                float increment2 = (float)total / (float)range;
                float increment = increment2 / (float)divisions;
                // With outerRect 189 wide at ratio 1: diff 4, total 180, increment 18, so marks
                // fall at x 9, 27 and on to 189.
                for (float i = outerRect.X + diff; i <= outerRect.Width + outerRect.X - diff; i += increment)
                {
                    Bitmap toDraw = (n % divisions == 0) ? gradientBigToDraw : gradientSmallToDraw;
                    float xx = i - toDraw.Width / 2;
                    // Marks are drawn 4 scaled pixels above the cursor's top.
                    PointF point = new PointF(xx, rectCursor.Top - (int)(4 * GraphicsUtils.DpiRatioX));
                    g.DrawImage(toDraw, Point.Round(point));
                    n++;
                }
            }
            Rectangle destPos = rectCursor;
            // The cursor is drawn 2 pixels above rectCursor, while hit testing uses the unshifted
            // rectangle.
            destPos.Y -= 2;
            Bitmap img = isSmall ? ImageCursorSmall : ImageCursor;
            Size size = isSmall ? imageSmallCursorSize : imageCursorSize;
            destPos.Width = (int)(size.Width * GraphicsUtils.DpiRatioX); destPos.Height = (int)(size.Height * GraphicsUtils.DpiRatioX);
            g.DrawImage(img, destPos);
            g.Dispose();
            return res;
        }

        /// <summary>
        /// Text is drawn first, then the slider bitmap under the band; rectLeft and rectRight take
        /// the band height as Y here, so hit tests match the last paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            int textTrueHeight = 0;
            if (showText)
            {
                textTrueHeight = (int)((TextHeight + SpacingBetweenTextAndSlider) * GraphicsUtils.DpiRatioX);
                DrawText(g);
            }
            rectLeft.Y = rectRight.Y = textTrueHeight;
            using (Bitmap sliderImage = GetSliderImage())
                g.DrawImage(sliderImage, 0, textTrueHeight);
            base.OnPaint(pe);
        }

        /// <summary>
        /// Repaints for both value events, as subscribed in the constructor.
        /// </summary>
        private void ValueChange(object obj, SliderArgs args)
        {
            Refresh();
        }

        /// <summary>
        /// Forwards to the overload that swaps in the focused font.
        /// </summary>
        protected override void OnEnter(System.EventArgs e)
        {
            base.OnEnter(e);
            this.OnEnter(this, e);
        }

        protected override void OnLeave(System.EventArgs e)
        {
            base.OnLeave(e);
            this.OnLeave(this, e);
        }

        /// <summary>
        /// A new font is created on each enter and leave, and the repaint draws both texts with it.
        /// </summary>
        protected void OnEnter(object sender, System.EventArgs e)
        {
            // The value box keeps the font it was made with, so that one is not disposed.
            if (txtVal == null || txtVal.Font != textFont)
                textFont.Dispose();
            textFont = new Font(TextFontType, TextFontSizeSelected, TextFontWeigthSelected, TextFontUnit);
            Refresh();
        }

        protected void OnLeave(object sender, System.EventArgs e)
        {
            if (txtVal == null || txtVal.Font != textFont)
                textFont.Dispose();
            textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            Refresh();
        }

        /// <summary>
        /// Enabled changes swap the cursor, trail and scale images, so the control repaints.
        /// </summary>
        private void ControlEnabledChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Subscribes ControlGotFocus on every descendant of ctrl, at any depth, so focus moving
        /// out of a value box can be followed.
        /// </summary>
        public static void RegisterFocusChanges(Control ctrl)
        {
            foreach (Control c in ctrl.Controls)
            {
                if (c.HasChildren)
                    RegisterFocusChanges(c);
                c.GotFocus += new EventHandler(ControlGotFocus);
            }
        }

        /// <summary>
        /// When a slider's value box has just lost focus and a different slider gets focus, that
        /// slider opens its own value box, so Tab from slider A's box to slider B starts editing B.
        /// Focus on any other control clears the record, and it is cleared after every call.
        /// </summary>
        private static void ControlGotFocus(object sender, EventArgs e)
        {
            KSlider s = sender as KSlider;
            if (s == null)
                lastEditedSlider = null;
            if (lastEditedSlider != null && lastEditedSlider != s)
                s.EditValue();
            lastEditedSlider = null;
        }

        /// <summary>
        /// Records this slider as the one whose value box just lost focus.
        /// </summary>
        private void ValueTextLostFocus(object sender, EventArgs e)
        {
            lastEditedSlider = this;
        }

        /// <summary>
        /// Static, so one record is shared by all sliders.
        /// </summary>
        private static KSlider lastEditedSlider;
    }
}
