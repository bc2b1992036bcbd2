// Stand-in for a touch screen and the on-screen keyboard, which these machines lack.
// It plays the touch screen's part and the system's gesture recognition: a caller posts a pan or a
// zoom to a window, which then receives the WM_GESTURE messages (begin, the gesture's steps, end)
// whose gesture-information handles this class hands out and answers for. It gives the last input
// message the extra information of the source a caller set (the mouse unless set), and records
// whether the on-screen keyboard is shown. ZaltaNix.Win32.NativeMethods uses it where the platform
// is not Windows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix.Win32
{
    public static class TouchScreenStandIn
    {
        private static readonly Dictionary<IntPtr, NativeMethods.GESTUREINFO> gestures = new Dictionary<IntPtr, NativeMethods.GESTUREINFO>();
        private static int lastHandle;
        private static uint lastInstance;

        /// <summary>
        /// The device the last input message came from.
        /// </summary>
        public static TouchSupport.MouseEventSource Source { get; set; }

        public static bool KeyboardShown { get; private set; }

        /// <summary>
        /// A pan from one screen point to another, in the given number of steps; a two-finger pan
        /// keeps the fingers 50 pixels apart.
        /// </summary>
        public static void PostPan(Control window, Point from, Point to, int steps = 1, bool twoFinger = false)
        {
            uint instance = ++lastInstance;
            ulong distance = twoFinger ? 50u : 0u;
            Send(window, instance, NativeMethods.GID_BEGIN, NativeMethods.GF_BEGIN, from, 0);
            for (int i = 0; i <= steps; i++)
            {
                Point p = new Point(from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps);
                uint flags = i == 0 ? NativeMethods.GF_BEGIN : (i == steps ? NativeMethods.GF_END : 0);
                Send(window, instance, NativeMethods.GID_PAN, flags, p, distance);
            }
            Send(window, instance, NativeMethods.GID_END, NativeMethods.GF_END, to, 0);
        }

        /// <summary>
        /// A pinch around a screen point that ends with the fingers factor times as far apart.
        /// </summary>
        public static void PostZoom(Control window, Point center, double factor)
        {
            uint instance = ++lastInstance;
            Send(window, instance, NativeMethods.GID_BEGIN, NativeMethods.GF_BEGIN, center, 0);
            Send(window, instance, NativeMethods.GID_ZOOM, NativeMethods.GF_BEGIN, center, 200);
            Send(window, instance, NativeMethods.GID_ZOOM, NativeMethods.GF_END, center, (ulong)Math.Round(200 * factor));
            Send(window, instance, NativeMethods.GID_END, NativeMethods.GF_END, center, 0);
        }

        private static void Send(Control window, uint instance, int id, uint flags, Point screenPoint, ulong arguments)
        {
            NativeMethods.GESTUREINFO info = new NativeMethods.GESTUREINFO();
            info.dwFlags = flags;
            info.dwID = (uint)id;
            info.hwndTarget = window.Handle;
            info.x = (short)screenPoint.X;
            info.y = (short)screenPoint.Y;
            info.dwInstanceID = instance;
            info.ullArguments = arguments;
            IntPtr handle = new IntPtr(++lastHandle);
            gestures[handle] = info;

            Message m = Message.Create(window.Handle, NativeMethods.WM_GESTURE, new IntPtr(id), handle);
            window.WindowTarget.OnMessage(ref m);
            // The system frees the handle once the message is processed, whether or not the window closed it.
            gestures.Remove(handle);
        }

        internal static bool GetGestureInfo(IntPtr handle, ref NativeMethods.GESTUREINFO info)
        {
            NativeMethods.GESTUREINFO stored;
            if (!gestures.TryGetValue(handle, out stored))
                return false;
            stored.cbSize = info.cbSize;
            info = stored;
            return true;
        }

        internal static void CloseGestureInfoHandle(IntPtr handle)
        {
            gestures.Remove(handle);
        }

        /// <summary>
        /// Touch and pen mark their mouse messages as Windows' drivers do; the mouse leaves it zero.
        /// </summary>
        internal static IntPtr GetMessageExtraInfo()
        {
            switch (Source)
            {
                case TouchSupport.MouseEventSource.Touchscreen:
                    return new IntPtr(unchecked((int)0xFF515780));
                case TouchSupport.MouseEventSource.Pen:
                    return new IntPtr(unchecked((int)0xFF515700));
                default:
                    return IntPtr.Zero;
            }
        }

        internal static void ShowKeyboard()
        {
            KeyboardShown = true;
        }

        internal static void HideKeyboard()
        {
            KeyboardShown = false;
        }
    }
}
