/*
 * Raises ControlScaled with the width and height ratios whenever its bounds change noticeably in
 * both dimensions. The event fires before the new bounds are applied.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;

namespace ZaltaNix
{
    public class ScaleAwarePanel : UserControl
    {
        private System.ComponentModel.Container components = null;

        public event QuarevelEvents.ControlScaledHandler ControlScaled;

        public ScaleAwarePanel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Code généré par le Concepteur de composants
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            float scaleX = 1.0f;
            float scaleY = 1.0f;
            // A zero current size would divide by zero, so no ratios are computed then; the
            // designer also skips the event.
            if (Width != 0 && Height != 0 && !DesignMode){
                scaleX = (float)width / Width;
                scaleY = (float)height / Height;
                // Both axes must change by more than 0.0001. Example: 200×100 to 300×100 gives 1.5
                // and 1.0, so no event is raised.
                if (Math.Abs(1 - scaleX) > .0001 && Math.Abs(1 - scaleY) > .0001) {
                    OnControlScaled(new ControlScaledEventArgs(scaleX, scaleY));
                }
            }

            // The event was raised before this call, so handlers still see the old Width and
            // Height.
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected void OnControlScaled(ControlScaledEventArgs args)
        {
            if (ControlScaled != null) {
                ControlScaled(this, args);
            }
        }

    }
}
