using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    /// Label/TextBox facade with IsEnabled bool property which switches between the 2 embedded controls.
    /// The TextBox control is vertically centered because TextBox cannot be resized vertically. TextBox cannot be resized either it seems (docking menu corrupts size ?)
    /// The IsEnabled property switches between:
    /// - a label : constructed with given Font, sized and placed at (0,0) for ths UserControl, update its text
    /// - a TextBox : vertically centered in the UserControl
    /// </summary>
    public class DisablableTextBox : UserControl
    {
        // inner controls
        // Label representing the disabled (and edited) control - must be coloured in disabled-like way
        private Label lblInner;

        // the TextBox that switches with the label when IsEnabled changes.
        private TouchAwareTextBox tbxInner;

        private bool isEnabled = true;

        /// <summary>
        /// Switches the inner visible control (Label or textbox).
        /// </summary>
        public bool IsEnabled {
            get => this.isEnabled;
            set {
                // The assignment also sets visibility and colour, so setting the same value again
                // still refreshes them.
                this.isEnabled = value;

                if (value) {
                    this.lblInner.Visible = false;
                    this.tbxInner.Visible = true;
                }
                else {
                    this.tbxInner.Visible = false;
                    this.lblInner.Visible = true;
                }
                // Colours follow the UI skin setting at the moment of the switch. A later skin
                // change is not applied until IsEnabled is set again.
                Color colorEnabled = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;
                Color colorDisabled = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDarkDisabled : QuarevelConstants.ColorForeLight2;
                this.ForeColor = value ? colorEnabled : colorDisabled;
            }
        }

        /// <summary>
        /// Text is read from whichever inner control is showing.
        /// </summary>
        private Control CurrentBox {
            get {
                if (!this.IsEnabled) {
                    return this.lblInner;
                }
                return this.tbxInner;
            }
        }

        public override Color ForeColor {
            get => base.ForeColor;
            // Propagated to both inner controls so whichever one shows matches.
            set { this.lblInner.ForeColor = this.tbxInner.ForeColor = base.ForeColor = value;
            }
        }

        public override Color BackColor {
            get => base.BackColor;
            set {
                this.lblInner.BackColor = this.tbxInner.BackColor = base.BackColor = value;
            }
        }

        public override string Text {
            get => this.CurrentBox.Text;
            set {
                // Writes both controls. Text typed into the TextBox is not copied to the label, so
                // switching to disabled shows the last value assigned here.
                this.lblInner.Text = this.tbxInner.Text = base.Text = value;
            }
        }

        public override Font Font {
            get => base.Font;
            set {
                this.lblInner.Font = this.tbxInner.Font = base.Font = value;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The label fills the control; the TextBox keeps its auto-sized height and is only
            // moved.
            this.lblInner.Size = this.Size;
            using (Graphics g = this.tbxInner.CreateGraphics()) {
                // measure text ourself to center TextBox vertically
                int textHeight = g.MeasureString("SampleText", this.tbxInner.Font).ToSize().Height;
                // Integer centring, e.g. a height of 15 and a text height of 13 gives an offset of
                // 1. A taller font makes the offset negative.
                int textBoxVerticalOffset = (this.Height - textHeight) / 2;
                // apply
                this.tbxInner.Location = new Point(2, textBoxVerticalOffset);
            }
        }

        // expose this from the TextBox
        public BorderStyle TextBoxBorderStyle {
            get => this.BorderStyle;
            set
            {
                // The border is drawn by this control, and both inner controls stay borderless, so
                // one frame surrounds either mode.
                this.BorderStyle = value;
                this.tbxInner.BorderStyle = this.lblInner.BorderStyle = BorderStyle.None;
            }
        }

        public event KeyPressEventHandler KeyPressInTextBox {
            // Subscribes directly to the inner TextBox, so no key presses arrive while the label
            // is shown.
            add => this.tbxInner.KeyPress += value;
            remove => this.tbxInner.KeyPress -= value;
        }

        #region Constructor
        public DisablableTextBox()
        {
            // label initial setup
            this.lblInner = new Label();

            // label initial size = 0 to prevent anticipay computation of other children locations
            this.lblInner.Location = Point.Empty;
            this.lblInner.AutoSize = false;
            this.lblInner.TextAlign = ContentAlignment.MiddleLeft;

            // TextBox
            this.tbxInner = new TouchAwareTextBox();
            this.tbxInner.Location = Point.Empty;

            this.Controls.Add(this.lblInner);
            this.Controls.Add(this.tbxInner);

            this.tbxInner.AutoSize = true; // this one must be auto-sized to always fit text height, not the UserControl one which would have the effect of resizing the textBox and prevent proper centering
            // The TextBox shows first, as isEnabled starts true; the label appears only once
            // IsEnabled is set to false.
            this.lblInner.Visible = false;

            // Same scaling base as the hosting control, so both scale alike.
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
        }
        #endregion
    }
}
