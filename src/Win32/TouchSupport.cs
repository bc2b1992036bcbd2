using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix.Win32
{
    /// <summary>
    /// Decodes a control's gesture messages into TouchPan and TouchZoom events, and tells which
    /// device the last mouse message came from. The owner offers every message to HandleEvent from
    /// its WndProc and passes on those it returns false for.
    /// </summary>
    public class TouchSupport
    {
        public delegate void WndProcDlg(ref Message m);

        public enum MouseEventSource
        {
            Mouse,
            Touchscreen,
            Pen
        }

        // Touch and pen drivers mark the mouse messages they produce with this signature in the
        // message's extra information; the 0x80 bit tells touch from pen.
        private const uint SignatureMask = 0xFFFFFF00;
        private const uint PenOrTouchSignature = 0xFF515700;
        private const uint TouchFlag = 0x80;

        private readonly Control owner;
        private readonly WndProcDlg baseWndProc;
        private bool panning;
        private bool twoFinger;
        private Point startPosition;
        private Point lastPosition;
        private ulong lastDistance;

        public event TouchPanEventHandler TouchPan;
        public event TouchZoomEventHandler TouchZoom;

        /// <summary>
        /// baseWndProc receives the gesture begin and end messages after they are decoded, because
        /// the system's default handling must see them.
        /// </summary>
        public TouchSupport(Control owner, WndProcDlg baseWndProc)
        {
            this.owner = owner;
            this.baseWndProc = baseWndProc;
        }

        /// <summary>
        /// Returns true for a gesture message it handled; any other message is left to the caller.
        /// </summary>
        public bool HandleEvent(ref Message m)
        {
            if (m.Msg != NativeMethods.WM_GESTURE)
                return false;

            NativeMethods.GESTUREINFO info = new NativeMethods.GESTUREINFO();
            if (!NativeMethods.GetGestureInfo(m.LParam, ref info))
                return false;

            Point position = owner.PointToClient(new Point(info.x, info.y));
            switch ((int)info.dwID)
            {
                case NativeMethods.GID_BEGIN:
                    lastDistance = 0;
                    baseWndProc(ref m);
                    return true;

                case NativeMethods.GID_END:
                    if (panning)
                    {
                        panning = false;
                        OnTouchPan(new TouchPanEventArgs(lastPosition, startPosition, Point.Empty, twoFinger, true));
                    }
                    baseWndProc(ref m);
                    return true;

                case NativeMethods.GID_PAN:
                    if (!panning || (info.dwFlags & NativeMethods.GF_BEGIN) != 0)
                    {
                        panning = true;
                        startPosition = lastPosition = position;
                    }
                    // For a two-finger pan the arguments hold the distance between the fingers.
                    twoFinger = (uint)info.ullArguments != 0;
                    Point offset = new Point(position.X - lastPosition.X, position.Y - lastPosition.Y);
                    lastPosition = position;
                    OnTouchPan(new TouchPanEventArgs(position, startPosition, offset, twoFinger, false));
                    break;

                case NativeMethods.GID_ZOOM:
                    // The arguments hold the distance between the fingers; the factor compares it
                    // with the previous step of the same gesture.
                    ulong distance = (uint)info.ullArguments;
                    if ((info.dwFlags & NativeMethods.GF_BEGIN) == 0 && lastDistance != 0 && TouchZoom != null)
                        TouchZoom(owner, new TouchZoomEventArgs((double)distance / lastDistance));
                    lastDistance = distance;
                    break;

                default:
                    return false;
            }

            NativeMethods.CloseGestureInfoHandle(m.LParam);
            return true;
        }

        private void OnTouchPan(TouchPanEventArgs args)
        {
            if (TouchPan != null)
                TouchPan(owner, args);
        }

        /// <summary>
        /// Which device produced the last mouse message, read from the message's extra information.
        /// </summary>
        public static MouseEventSource GetLastMouseEventSource()
        {
            uint extraInfo = (uint)NativeMethods.GetMessageExtraInfo().ToInt64();
            if ((extraInfo & SignatureMask) != PenOrTouchSignature)
                return MouseEventSource.Mouse;
            return (extraInfo & TouchFlag) != 0 ? MouseEventSource.Touchscreen : MouseEventSource.Pen;
        }

        public static void ShowOnScreenKeyboard()
        {
            NativeMethods.ShowOnScreenKeyboard();
        }

        public static void HideOnScreenKeyboard()
        {
            NativeMethods.HideOnScreenKeyboard();
        }
    }
}
