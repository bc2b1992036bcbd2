/*
 * Text box that edits a KSlider's value as text. Arrow keys are kept in the box and sent to
 * OnKeyDown, and the typed number is committed to the slider on validation and on losing focus.
 * Enter moves focus back to the slider and hides the box, and a flag lets OnValidated hide it as
 * well once validation runs. While editing, the parent's TabStop is switched off, and it is
 * restored when focus leaves.
 */
using System;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// TextBox with customized KeyDown/LostFocus to be used with KSlider
    /// </summary>
    public class KTextSliderControl: TouchAwareTextBox 
    {
        KSlider parentSlider;

        public KTextSliderControl():base()
        {
        }

        public KTextSliderControl(KSlider parent) : this()
        {
            this.parentSlider = parent;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }


        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                e.IsInputKey = true;
            // Cleared on each key press while the box has focus; OnLostFocus sets it back to true.
            this.Parent.TabStop = false;
            base.OnPreviewKeyDown(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if ((keyData == Keys.Left || keyData == Keys.Right
                || keyData == Keys.Up || keyData == Keys.Down))
            {
                // Arrow keys bypass command handling and go straight to OnKeyDown, and returning
                // true marks the key as handled so it is not processed further.
                this.OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override bool IsInputChar(char charCode)
        {
            if (charCode == (char)Keys.LineFeed || charCode == (char)Keys.Return)
                return true;

            return base.IsInputChar(charCode);
        }

        private void SetNewCurrentValueFromTextBox()
        {
            try
            {
                // float.Parse follows the current culture. Empty or non-numeric text throws, and
                // the catch below discards the error, leaving the slider value as it was; a set
                // UnLabelFunction maps the displayed number back before SetValue.
                float val = float.Parse(this.Text);
                if (parentSlider.UnLabelFunction != null)
                    val = parentSlider.UnLabelFunction(val);
                parentSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // The base call also closes an on-screen keyboard opened by TouchAwareTextBox.
            base.OnLostFocus(e);

            SetNewCurrentValueFromTextBox();

            this.Visible = false;
            this.Parent.TabStop = true;
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
            // Committing here as well as in OnLostFocus means a focus change can pass the same
            // text to SetValue twice.
            SetNewCurrentValueFromTextBox();
        }


        bool shouldHideTextBoxOnValidated = false;
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            if (shouldHideTextBoxOnValidated)
            {
                this.Visible = false;
                shouldHideTextBoxOnValidated = false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                // since lost focus happens on the next key down, validation will
                // occur, but the textbox will not be hidden, that is why we need this switch
                shouldHideTextBoxOnValidated = true;
                // Moving focus to the slider is what triggers validation and the commit of the
                // typed text.
                parentSlider.Focus();
                this.Visible = false;
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
    }
}
