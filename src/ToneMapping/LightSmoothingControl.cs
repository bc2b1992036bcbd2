/*
 * Offers light smoothing either as five preset push buttons or, when the preset checkbox is
 * cleared, as a free slider from -10 to 10 that takes the buttons' place. The constructor gathers
 * the designer-built buttons into an ordered array, hooks each to one shared handler and builds
 * the slider in code. Checkbox toggles and button pushes both end in RaiseLightSmoothingChanged,
 * which raises LightSmoothingChanged unless the one-shot notifyChanges flag was cleared by a
 * setter.
 */
namespace ZaltaNix.ToneMapping
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Quarevel;
	using Quarevel.Misc;
	using Quarevel.Utils;

	public class LightSmoothingControl : UserControl {
		private RoundedPanel pnlMain;
		private KButton btnMin;
		private KButton btnLow;
		private KButton btnMid;
		private KButton btnHigh;
		private KButton btnMax;
		private KCheckBox chkPresetsMode;
		private Label lblSmoothing;
		private Container components;
		private Panel pnlButtons;
		private KSlider sldSmoothing;

		/// <summary>
		/// Buttons in the order LightSmoothing indexes them: position i stands for level 4 - i, so
		/// btnMin is level 4 and btnMax is level 0.
		/// </summary>
		private KButton[] lightSmoothingButtons;

		/// <summary>
		/// One-shot suppression flag: cleared by the setters, then read and reset to true by every
		/// RaiseLightSmoothingChanged call.
		/// </summary>
		bool notifyChanges = true;
		private string checkboxCheckedText;
		private string checkboxUncheckedText = LocalText.TextUnCheckedLightingLabel;
		private bool expanded;
		private int expandWidth = 10;
		/// <summary>
		/// Button font captured on the first width change, so later sizes are derived from it
		/// instead of compounding.
		/// </summary>
		Font initLightBtnFont;

		public event KSlider.SliderValueHandler SliderValueChanged {
			add { sldSmoothing.SliderValueChanged += value; }
			remove { sldSmoothing.SliderValueChanged -= value; }
		}

		public event EventHandler LightSmoothingChanged;

		public bool IsPreset {
			get { return chkPresetsMode.Checked; }
			set {
				// Suppresses the one notification the checkbox change would raise; an unchanged
				// value raises none, so nothing is suppressed.
				notifyChanges = chkPresetsMode.Checked == value;
				chkPresetsMode.Checked = value;
			}
		}

		public override Color BackColor {
			get { return base.BackColor; }
			set {
				base.BackColor = value;
				pnlMain.BackColor = value;
				pnlButtons.BackColor = value;
				sldSmoothing.BackColor = Color.Transparent;
			}
		}

		public void SetDarkBackgroundScheme() {
			pnlMain.BackColor = Color.Transparent;
			pnlMain.ControlType = ECustomControlType.DarkRoundedPanel;
		}

		public int LightSmoothing {
			get {
				for (int i = 0; i < lightSmoothingButtons.Length; i++) {
					if (lightSmoothingButtons[i].IsSelectePushButton)
						return 4 - i;
				}
				return 3;
			}
			set {
				// Values outside 0..4 are ignored, not clamped.
				if (value < 0 || value > 4)
					return;
				// Suppresses the next LightSmoothingChanged raise; the flag stays cleared until
				// some raise consumes it.
				notifyChanges = false;
				lightSmoothingButtons[4 - value].IsSelectePushButton = true;
			}
		}

		public KSlider SmoothingSlider {
			get { return sldSmoothing; }
		}

		public KButton SelectedPushButton {
			get {
				foreach (KButton button in lightSmoothingButtons) {
					if (button.IsSelectePushButton)
						return button;
				}
				return null;
			}
		}

		public LightSmoothingControl() {
			InitializeComponent();
			TabStop = false;
			chkPresetsMode.TabStop = false;
			// Captures the designer text as the checked-state label before SetCheckboxText can
			// replace it.
			checkboxCheckedText = chkPresetsMode.Text;

			lightSmoothingButtons = new KButton[] { btnMin, btnLow, btnMid, btnHigh, btnMax };
			foreach (KButton button in lightSmoothingButtons) {
				button.ButtonPushed += new KButton.ButtonPushedHandler(PushedButtonChanged);
				button.Location = new Point(button.Left + 2, button.Top);
			}

			// The slider is built in code, laid over the buttons panel at the label's vertical
			// offset and narrowed by 5 scaled pixels; PresetsModeCheckedChanged shows only one of
			// the two.
			sldSmoothing = new KSlider();
			sldSmoothing.TabIndex = 0;
			sldSmoothing.ShowText = true;
			sldSmoothing.Text = lblSmoothing.Text;
			sldSmoothing.Location = new Point(pnlButtons.Left, pnlButtons.Top + lblSmoothing.Top);
			sldSmoothing.Size = pnlButtons.Size;
			sldSmoothing.Width -= (int)(5f * GraphicsUtils.DpiRatioX);
			sldSmoothing.BigValue = 1f;
			sldSmoothing.MaxValue = 10f;
			sldSmoothing.MinValue = -10f;
			sldSmoothing.SmallValue = 0.1f;
			sldSmoothing.Visible = !IsPreset;
			sldSmoothing.TextBoxValueBackColor = Color.FromArgb(216, 216, 216);
			pnlMain.Controls.Add(sldSmoothing);

			SetCheckboxText();
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			pnlMain.Width = pnlButtons.Width = ClientSize.Width;
		}

		public void ChangeWidth(bool expanded) {
			// Resizing and font changes run only when the state actually flips, so repeated calls
			// with the same value do not keep growing the control.
			bool changed = this.expanded != expanded;
			int direction = expanded ? 1 : -1;
			if (changed) {
				this.expanded = expanded;
				// E.g. at a DPI ratio of 1.5, delta is (int)15 = 15 pixels, and each button then
				// moves by delta / 2 = 7.
				int delta = (int)(expandWidth * GraphicsUtils.DpiRatioX) * direction;

				Control[] resized = new Control[] { this, pnlMain, sldSmoothing, pnlButtons };
				foreach (Control control in resized)
					control.Size = new Size(control.Width + delta, control.Height);

				foreach (KButton button in lightSmoothingButtons) {
					if (initLightBtnFont == null)
						initLightBtnFont = button.Font;
					// Sizes always come from the first captured font: 0.25 points larger when
					// expanded, the original size when not.
					Font baseFont = initLightBtnFont;
					float size = baseFont.Size;
					if (expanded)
						size += 0.25f;
					button.Font = new Font(baseFont.FontFamily.Name, size, baseFont.Style, baseFont.Unit, baseFont.GdiCharSet);
					button.Location = new Point(button.Left + delta / 2, button.Top);
				}
			}
			// Slider and label positions are reset on every call, whether or not the state
			// changed.
			sldSmoothing.Location = new Point(pnlButtons.Left + (int)(4f * GraphicsUtils.DpiRatioX), pnlButtons.Top + lblSmoothing.Top);
			lblSmoothing.Location = new Point(pnlButtons.Left + (int)(7f * GraphicsUtils.DpiRatioX), lblSmoothing.Top);
		}

		public void SetToolTips(ToolTip tp) {
			tp.SetToolTip(sldSmoothing, LocalText.TextHlpTmSmooth);
			tp.SetToolTip(chkPresetsMode, LocalText.TextToolTipLightEffectsMode);
			tp.SetToolTip(lblSmoothing, LocalText.TextToolTipLightEffectsLabel);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LightSmoothingControl));
			pnlMain = new RoundedPanel();
			pnlButtons = new Panel();
			lblSmoothing = new Label();
			chkPresetsMode = new KCheckBox();
			btnHigh = new KButton();
			btnMax = new KButton();
			btnMid = new KButton();
			btnLow = new KButton();
			btnMin = new KButton();
			pnlMain.SuspendLayout();
			pnlButtons.SuspendLayout();
			SuspendLayout();
			// 
			// pnlMain
			// 
			pnlMain.BackColor = Color.FromArgb(216, 216, 216);
			pnlMain.ControlType = ECustomControlType.LightRoundedPanel;
			pnlMain.Controls.Add(chkPresetsMode);
			pnlMain.Controls.Add(pnlButtons);
			resources.ApplyResources(pnlMain, "pnlMain");
			pnlMain.Dock = DockStyle.Fill;
			pnlMain.Name = "pnlMain";
			// 
			// pnlButtons
			// 
			pnlButtons.BackColor = Color.Transparent;
			pnlButtons.Controls.Add(btnHigh);
			pnlButtons.Controls.Add(btnMax);
			pnlButtons.Controls.Add(btnMid);
			pnlButtons.Controls.Add(btnLow);
			pnlButtons.Controls.Add(btnMin);
			pnlButtons.Controls.Add(lblSmoothing);
			resources.ApplyResources(pnlButtons, "pnlButtons");
			pnlButtons.Name = "pnlButtons";
			// 
			// lblSmoothing
			// 
			lblSmoothing.BackColor = Color.Transparent;
			resources.ApplyResources(lblSmoothing, "lblSmoothing");
			lblSmoothing.Name = "lblSmoothing";
			// 
			// chkPresetsMode
			// 
			resources.ApplyResources(chkPresetsMode, "chkPresetsMode");
			chkPresetsMode.BackColor = Color.Transparent;
			chkPresetsMode.Checked = true;
			chkPresetsMode.CheckState = CheckState.Checked;
			chkPresetsMode.CustomControlSize = ECustomControlSize.Small;
			chkPresetsMode.Name = "chkPresetsMode";
			chkPresetsMode.UseVisualStyleBackColor = false;
			chkPresetsMode.CheckedChanged += new EventHandler(PresetsModeCheckedChanged);
			// 
			// btnHigh
			// 
			btnHigh.ControlType = ECustomControlType.PushButton;
			resources.ApplyResources(btnHigh, "btnHigh");
			btnHigh.Icon = null;
			btnHigh.IsExpanded = false;
			btnHigh.IsFlatButton = false;
			btnHigh.IsPushButton = true;
			btnHigh.IsSelectePushButton = true;
			btnHigh.IsToggleButton = false;
			btnHigh.IsToggled = false;
			btnHigh.Name = "btnHigh";
			btnHigh.PushButtonFace = null;
			// 
			// btnMax
			// 
			btnMax.ControlType = ECustomControlType.PushButton;
			resources.ApplyResources(btnMax, "btnMax");
			btnMax.Icon = null;
			btnMax.IsExpanded = false;
			btnMax.IsFlatButton = false;
			btnMax.IsPushButton = true;
			btnMax.IsSelectePushButton = true;
			btnMax.IsToggleButton = false;
			btnMax.IsToggled = false;
			btnMax.Name = "btnMax";
			btnMax.PushButtonFace = null;
			// 
			// btnMid
			// 
			btnMid.ControlType = ECustomControlType.PushButton;
			resources.ApplyResources(btnMid, "btnMid");
			btnMid.Icon = null;
			btnMid.IsExpanded = false;
			btnMid.IsFlatButton = false;
			btnMid.IsPushButton = true;
			btnMid.IsSelectePushButton = true;
			btnMid.IsToggleButton = false;
			btnMid.IsToggled = false;
			btnMid.Name = "btnMid";
			btnMid.PushButtonFace = null;
			// 
			// btnLow
			// 
			btnLow.ControlType = ECustomControlType.PushButton;
			resources.ApplyResources(btnLow, "btnLow");
			btnLow.Icon = null;
			btnLow.IsExpanded = false;
			btnLow.IsFlatButton = false;
			btnLow.IsPushButton = true;
			btnLow.IsSelectePushButton = true;
			btnLow.IsToggleButton = false;
			btnLow.IsToggled = false;
			btnLow.Name = "btnLow";
			btnLow.PushButtonFace = null;
			// 
			// btnMin
			// 
			btnMin.ControlType = ECustomControlType.PushButton;
			resources.ApplyResources(btnMin, "btnMin");
			btnMin.Icon = null;
			btnMin.IsExpanded = false;
			btnMin.IsFlatButton = false;
			btnMin.IsPushButton = true;
			btnMin.IsSelectePushButton = true;
			btnMin.IsToggleButton = false;
			btnMin.IsToggled = false;
			btnMin.Name = "btnMin";
			btnMin.PushButtonFace = null;
			// 
			// LightSmoothingControl
			// 
			Controls.Add(pnlMain);
			Name = "LightSmoothingControl";
			resources.ApplyResources(this, "$this");
			pnlMain.ResumeLayout(false);
			pnlMain.PerformLayout();
			pnlButtons.ResumeLayout(false);
			ResumeLayout(false);
		}

		private void RaiseLightSmoothingChanged() {
			EventHandler handler = LightSmoothingChanged;
			// The flag is reset even when no handler is attached, so a suppression is consumed by
			// the first raise either way.
			if (handler != null && notifyChanges)
				handler(this, null);
			notifyChanges = true;
		}

		private void SetCheckboxText() {
			chkPresetsMode.Text = chkPresetsMode.Checked ? checkboxCheckedText : checkboxUncheckedText;
		}

		private void PresetsModeCheckedChanged(object sender, EventArgs e) {
			SuspendLayout();
			SetCheckboxText();
			sldSmoothing.Visible = !IsPreset;
			pnlButtons.Visible = IsPreset;
			TabStop = !IsPreset;
			ResumeLayout();
			RaiseLightSmoothingChanged();
		}

		private void PushedButtonChanged(object sender) {
			RaiseLightSmoothingChanged();
		}
	}
}
