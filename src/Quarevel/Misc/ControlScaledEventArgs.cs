using System;

namespace Quarevel.Misc
{
    /// <summary>
    /// The factors by which a control was scaled.
    /// </summary>
    public class ControlScaledEventArgs : EventArgs
    {
        public ControlScaledEventArgs(float scaleX, float scaleY)
        {
            this.ScaleX = scaleX;
            this.ScaleY = scaleY;
        }

        public float ScaleX { get; private set; }

        public float ScaleY { get; private set; }
    }
}
