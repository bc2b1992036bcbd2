using System;
using System.Drawing;

namespace ZaltaNix.Win32
{
    public delegate void TouchPanEventHandler(object sender, TouchPanEventArgs args);

    /// <summary>
    /// A step of a pan gesture: the finger position in the owner's client coordinates, where the
    /// gesture started and how far it moved since the previous step.
    /// </summary>
    public class TouchPanEventArgs : EventArgs
    {
        public TouchPanEventArgs(Point newPosition, Point offset, bool twoFinger, bool gestureFinished)
        {
            this.NewPosition = newPosition;
            this.Offset = offset;
            this.TwoFinger = twoFinger;
            this.GestureFinished = gestureFinished;
        }

        internal TouchPanEventArgs(Point newPosition, Point startPosition, Point offset, bool twoFinger, bool gestureFinished)
            : this(newPosition, offset, twoFinger, gestureFinished)
        {
            this.StartPosition = startPosition;
        }

        public Point NewPosition { get; private set; }
        public Point StartPosition { get; private set; }
        public Point Offset { get; private set; }
        public bool TwoFinger { get; private set; }
        public bool GestureFinished { get; private set; }
    }
}
