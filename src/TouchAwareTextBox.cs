/*
 * Text box that opens the on-screen keyboard when clicked by touch or pen and closes it when focus
 * leaves. showedKeyboard limits this to one request per focus: it is set when the keyboard is
 * shown and cleared when it is hidden. Read-only boxes never show the keyboard.
 */
using ZaltaNix.Win32;
using System;
using System.Windows.Forms;

namespace ZaltaNix
{
    public class TouchAwareTextBox : TextBox
    {
        public TouchAwareTextBox() : base()
        {
        }

        bool showedKeyboard = false;

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (!this.ReadOnly && !showedKeyboard)
            {
                if (TouchSupport.GetLastMouseEventSource() == TouchSupport.MouseEventSource.Touchscreen ||
                    TouchSupport.GetLastMouseEventSource() == TouchSupport.MouseEventSource.Pen)
                {
                    TouchSupport.ShowOnScreenKeyboard();
                    showedKeyboard = true;
                }
            }
            base.OnMouseClick(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (showedKeyboard)
            {
                TouchSupport.HideOnScreenKeyboard();
                showedKeyboard = false;
            }
            base.OnLostFocus(e);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // TouchAwareTextBox
            this.ResumeLayout(false);

        }
    }
}
