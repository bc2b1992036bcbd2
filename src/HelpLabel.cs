namespace ZaltaNix
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using Quarevel.Misc; 
    using System.Collections.Generic;
    using Quarevel.Utils;

    public class HelpLabel : Label
    {
        public ToolTip HelpToolTip { get; set; }
        private System.Drawing.Font curFont;
        private Control helpParent;
        private Dictionary<string, System.Drawing.Font> textFonts;

        public HelpLabel() {
        }

        private static void SetHelpHandlers(Control parCtrl, ToolTip parTip, EventHandler tipHandler) {
            foreach (Control ctrl in parCtrl.Controls) {
                if (ctrl.HasChildren) {
                    SetHelpHandlers(ctrl, parTip, tipHandler);
                }
                string sTip = parTip.GetToolTip(ctrl);
                // Only controls that have non-blank tooltip text get the hover handler, and nested
                // children are walked recursively.
                if (sTip != null && sTip.Trim().Length > 0) {
                    ctrl.MouseHover += tipHandler;
                }
            }
        }

        public void SetHelpHandlers(Control parCtrl, ToolTip parTip) {
            // The starting font is remembered, so each hover fits from the original size rather
            // than from the last shrunk font.
            curFont = this.Font;
            HelpToolTip = parTip;
            helpParent = parCtrl;
            SetHelpHandlers(helpParent,HelpToolTip, new EventHandler(HandleToolTipMouseOver));
        }
    
        private void HandleToolTipMouseOver(object sender, EventArgs e) {
            string sText = HelpToolTip.GetToolTip((Control)sender);
            if (sText != null && sText.Trim().Length > 0) {
                Font curTestFont = new Font(curFont, curFont.Style);
                Graphics gr = Graphics.FromHwnd(this.Handle);
                // The font shrinks by 0.1 of its unit, keeping its style, until the text, wrapped
                // to the label width, fits the height. If it never fits, the size eventually goes
                // invalid and Font throws.
                while (gr.MeasureString(sText, curTestFont, Width).Height > Height) {
                    Font smallerFont = new Font(curTestFont.FontFamily, curTestFont.Size - 0.1f, curTestFont.Style, curTestFont.Unit);
                    curTestFont.Dispose();
                    curTestFont = smallerFont;
                }
                gr.Dispose();
                // A font fitted on an earlier hover is released; the starting font is kept.
                Font oldFont = Font;
                Font = curTestFont;
                if (oldFont != curFont) {
                    oldFont.Dispose();
                }
                Text = sText;
            }
        }
    }
}
