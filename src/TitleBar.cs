/*
 * Skinned title strip for a KForm, holding close, minimize and maximize buttons, a caption label
 * and a transparent glass panel. Its child controls are built once, when its handle is first
 * created. The glass panel and label forward presses, moves and releases to the bar's own mouse
 * events, which the form handles for dragging and resizing. The buttons close the form or change
 * its window state. The form's activation turns Enabled on and off, which switches the skin
 * between its normal and disabled images.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Quarevel;
using Quarevel.Misc;

namespace ZaltaNix
{
    public class TitleBar : RoundedPanel
    {
        #region Variables

        /// <summary>
        /// The form this bar belongs to; the buttons close it or change its window state.
        /// </summary>
        private KForm parent;
        private KButton btnClose;
        private KButton btnMin;
        private KButton btnMax;
        private System.Windows.Forms.Label lblText;
        private System.Windows.Forms.Panel glassPanel;
        /// <summary>
        /// Button size used here only for spacing and vertical centring.
        /// </summary>
        readonly private Size SysButtonSize = new Size(9, 9);
        /// <summary>
        /// X of the leftmost button, which sets the caption width.
        /// </summary>
        private int sysStart;

        #endregion

        public TitleBar(KForm parent)
        {
            // FormTitleBar makes RoundedPanel load the two-state title image, including its
            // disabled frame.
            ControlType = ECustomControlType.FormTitleBar;
            this.parent = parent;

            // Activation toggles Enabled, which selects the normal or disabled skin.
            this.parent.Activated += new EventHandler(WindowGotFocus);
            this.parent.Deactivate += new EventHandler(WindowLostFocus);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
	        base.OnHandleCreated(e);
            // A recreated handle keeps the controls built with the first one.
            if (this.glassPanel != null)
                return;
            // Buttons must exist before BuildLabel, which sizes the label from sysStart. SetHooks
            // needs the glass panel that BuildLabel creates.
            BuildButtons();
            BuildLabel();
            SetHooks();
        }

        private void BuildButtons()
        {
            int edge, buttonStart;
            // Buttons are placed right to left, 13 pixels apart (9 + 4). On a 300 by 20 bar, close
            // sits at X 287, minimize at 274 and maximize at 261, each at Y (20 - 9) / 2 = 5.
            // Right anchoring keeps their distance from the right edge as the bar resizes.
            edge = SysButtonSize.Width + 4;
            buttonStart = this.Width - edge;

            this.btnClose = new KButton(ECustomControlType.FormCommandClose);
            this.btnClose.Location = new Point(buttonStart, (this.Height - SysButtonSize.Height) / 2);
            this.btnClose.BackColor = Color.Transparent;
            this.btnClose.Anchor = AnchorStyles.Right;
            this.Controls.Add(this.btnClose);
            // Escape closes the form as this button does, unless the form has a cancel button of its own.
            if (this.parent.CancelButton == null)
                this.parent.CancelButton = this.btnClose;

            this.btnMin = new KButton(ECustomControlType.FormCommandMinimize);
            buttonStart -= edge;
            this.btnMin.Location = new Point(buttonStart, (this.Height - SysButtonSize.Height) / 2);
            this.btnMin.BackColor = Color.Transparent;
            this.Controls.Add(this.btnMin);
            // Minimize and maximize visibility copies the form's MinimizeBox and MaximizeBox when
            // the buttons are built; later changes to those properties are not applied here.
            this.btnMin.Visible = this.parent.MinimizeBox;
            this.btnMin.Anchor = AnchorStyles.Right;

            this.btnMax = new KButton(ECustomControlType.FormCommandMaximize);
            buttonStart -= edge;
            this.btnMax.Location = new Point(buttonStart, (this.Height - SysButtonSize.Height) / 2);
            this.btnMax.BackColor = Color.Transparent;
            this.btnMax.Anchor = AnchorStyles.Right;
            this.Controls.Add(this.btnMax);
            this.btnMax.Visible = this.parent.MaximizeBox;

            this.sysStart = buttonStart;
        }

        private void SetHooks()
        {
            this.btnClose.Click += new EventHandler(ButtonCloseClick);
            this.btnMin.Click += new EventHandler(ButtonMinClick);
            this.btnMax.Click += new EventHandler(ButtonMaxClick);

            // Glass panel events are forwarded, so a press on the bar's empty area reaches the
            // form's handlers.
            glassPanel.MouseDown += new MouseEventHandler(ControlMouseDown);
            glassPanel.MouseMove += new MouseEventHandler(ControlMouseMove);
            glassPanel.MouseUp += new MouseEventHandler(ControlMouseUp);
        }

        private void UnSetHooks()
        {
            // Removing with new delegates works because delegates with the same target and method
            // compare equal.
            this.btnClose.Click -= new EventHandler(ButtonCloseClick);
            this.btnMin.Click -= new EventHandler(ButtonMinClick);
            this.btnMax.Click -= new EventHandler(ButtonMaxClick);

            glassPanel.MouseDown -= new MouseEventHandler(ControlMouseDown);
            glassPanel.MouseMove -= new MouseEventHandler(ControlMouseMove);
            glassPanel.MouseUp -= new MouseEventHandler(ControlMouseUp);
        }

        private void BuildLabel()
        {
            this.lblText = new System.Windows.Forms.Label();
            this.lblText.Text = this.parent.Text;
            this.lblText.BackColor = Color.Transparent;
            this.lblText.Font = new Font("Tahoma", 11, FontStyle.Bold, GraphicsUnit.Pixel);
            this.lblText.Size = new Size(this.sysStart, this.lblText.PreferredHeight);
            // The font is 11 pixels, so on a 20-high bar the label's Y is (20 - 11 - 1) / 2 = 4.
            this.lblText.Location = new Point(10, (this.Height - (int)this.lblText.Font.Size - 1) / 2);
            // The caption colour is chosen once, from whether the form had focus at build time.
            this.lblText.ForeColor = this.parent.Focused ? Color.FromArgb(240, 240, 240) : Color.FromArgb(170, 170, 170);
            this.Controls.Add(this.lblText);

            lblText.MouseDown += new MouseEventHandler(ControlMouseDown);
            lblText.MouseMove += new MouseEventHandler(ControlMouseMove);
            lblText.MouseUp += new MouseEventHandler(ControlMouseUp);

            // Added last, the glass panel sits behind the buttons and label in z-order, so it only
            // takes mouse input over the bar's empty area. Its size is copied from the bar once.
            glassPanel = new System.Windows.Forms.Panel();
            glassPanel.BackColor = Color.Transparent;
            glassPanel.Size = this.Size;
            glassPanel.Location = new Point(0, 0);
            this.Controls.Add(glassPanel);
        }

        /*** Old build, No longer in use ***/

        private void OldNewBuildButtons()
        {
            // The close and minimize holders dock right, and the label fills the remaining space.
            System.Windows.Forms.Panel buttonBox = new System.Windows.Forms.Panel();
            this.btnClose = new KButton(ECustomControlType.FormCommandClose);
            buttonBox.Controls.Add(this.btnClose);
            buttonBox.Dock = DockStyle.Right;
            this.Controls.Add(buttonBox);

            buttonBox = new System.Windows.Forms.Panel();
            this.btnMin = new KButton(ECustomControlType.FormCommandMinimize);
            this.btnMin.Visible = parent.MinimizeBox;
            buttonBox.Controls.Add(this.btnMin);
            buttonBox.Dock = DockStyle.Right;
            this.Controls.Add(buttonBox);

            buttonBox = new System.Windows.Forms.Panel();
            this.btnMax = new KButton(ECustomControlType.FormCommandMaximize);
            this.btnMax.Visible = parent.MaximizeBox;
            buttonBox.Controls.Add(this.btnMax);
            this.Controls.Add(buttonBox);

            lblText = new System.Windows.Forms.Label();
            lblText.Text = parent.Text;
            lblText.Dock = DockStyle.Fill;
            lblText.ForeColor = parent.Focused ? Color.FromArgb(240, 240, 240) : Color.FromArgb(170, 170, 170);
            this.Controls.Add(this.lblText);
        }

        #region Event Handlers

        private void WindowGotFocus(object sender, EventArgs e)
        {
            // RoundedPanel picks the skin frame from Enabled; KForm sets the same value from the
            // same activation.
            this.Enabled = true;
        }

        private void WindowLostFocus(object sender, EventArgs e)
        {
            this.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
	        base.Dispose(disposing);
            // glassPanel is created after the buttons, so a non-null one means every hooked
            // control exists.
            if (glassPanel != null)
                UnSetHooks();
        }
        private void ControlMouseDown(object sender, EventArgs e)
        {
            // Raises the bar's own MouseDown with the child's coordinates, so handlers see the
            // title bar as sender. The glass panel sits at (0,0), so its coordinates match the
            // bar's; the label's are offset by its location.
            this.OnMouseDown(e as MouseEventArgs);
        }

        private void ControlMouseMove(object sender, EventArgs e)
        {
            this.OnMouseMove(e as MouseEventArgs);
        }

        private void ControlMouseUp(object sender, EventArgs e)
        {
            this.OnMouseUp(e as MouseEventArgs);
        }

        private void ButtonCloseClick(object sender, EventArgs e)
        {
            parent.Close();
        }

        private void ButtonMaxClick(object sender, EventArgs e)
        {
            // Toggles between maximized and normal.
            this.parent.WindowState = 
                this.parent.WindowState == FormWindowState.Maximized 
                ? FormWindowState.Normal : FormWindowState.Maximized;
        }

        private void ButtonMinClick(object sender, EventArgs e)
        {
            // When the form is already minimized, a click restores it to normal.
            this.parent.WindowState = 
                this.parent.WindowState == FormWindowState.Minimized
                ? FormWindowState.Normal : FormWindowState.Minimized;
        }

        #endregion
    }
}
