using System;

namespace ZaltaNix.Win32
{
    public delegate void TouchZoomEventHandler(object sender, TouchZoomEventArgs args);

    /// <summary>
    /// A step of a zoom gesture: the ratio of the fingers' distance to their distance at the previous step.
    /// </summary>
    public class TouchZoomEventArgs : EventArgs
    {
        public TouchZoomEventArgs(double factor)
        {
            this.Factor = factor;
        }

        public double Factor { get; private set; }
    }
}
