using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZaltaNix.Win32
{
    /// <summary>
    /// Window-system calls that WinForms does not offer. On Windows they go to user32 and the
    /// system's keyboard program; elsewhere to TouchScreenStandIn (stubs/), which stands for the
    /// touch screen and the on-screen keyboard these machines lack.
    /// </summary>
    public static class NativeMethods
    {
        internal const int WM_GESTURE = 0x0119;
        internal const int GID_BEGIN = 1;
        internal const int GID_END = 2;
        internal const int GID_ZOOM = 3;
        internal const int GID_PAN = 4;
        internal const uint GF_BEGIN = 1;
        internal const uint GF_END = 4;

        /// <summary>
        /// The system's description of a gesture message; the location is in screen coordinates and
        /// ullArguments holds the distance between the two fingers for zoom and two-finger pan.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GESTUREINFO
        {
            public uint cbSize;
            public uint dwFlags;
            public uint dwID;
            public IntPtr hwndTarget;
            public short x;
            public short y;
            public uint dwInstanceID;
            public uint dwSequenceID;
            public ulong ullArguments;
            public uint cbExtraArgs;
        }

        private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static class User32
        {
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetGestureInfo(IntPtr hGestureInfo, ref GESTUREINFO pGestureInfo);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CloseGestureInfoHandle(IntPtr hGestureInfo);

            [DllImport("user32.dll")]
            public static extern IntPtr GetMessageExtraInfo();

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        }

        internal static bool GetGestureInfo(IntPtr hGestureInfo, ref GESTUREINFO info)
        {
            info.cbSize = (uint)Marshal.SizeOf(typeof(GESTUREINFO));
            return isWindows ? User32.GetGestureInfo(hGestureInfo, ref info) : TouchScreenStandIn.GetGestureInfo(hGestureInfo, ref info);
        }

        internal static void CloseGestureInfoHandle(IntPtr hGestureInfo)
        {
            if (isWindows)
                User32.CloseGestureInfoHandle(hGestureInfo);
            else
                TouchScreenStandIn.CloseGestureInfoHandle(hGestureInfo);
        }

        /// <summary>
        /// The extra information of the last input message, which tells touch and pen from the mouse.
        /// </summary>
        internal static IntPtr GetMessageExtraInfo()
        {
            return isWindows ? User32.GetMessageExtraInfo() : TouchScreenStandIn.GetMessageExtraInfo();
        }

        internal static void ShowOnScreenKeyboard()
        {
            if (!isWindows)
            {
                TouchScreenStandIn.ShowKeyboard();
                return;
            }
            string tabTip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe");
            if (File.Exists(tabTip))
                Process.Start(tabTip);
        }

        internal static void HideOnScreenKeyboard()
        {
            if (!isWindows)
            {
                TouchScreenStandIn.HideKeyboard();
                return;
            }
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_CLOSE = 0xF060;
            IntPtr keyboard = User32.FindWindow("IPTip_Main_Window", null);
            if (keyboard != IntPtr.Zero)
                User32.PostMessage(keyboard, WM_SYSCOMMAND, new IntPtr(SC_CLOSE), IntPtr.Zero);
        }

        /// <summary>
        /// The handle of the deepest visible control under the mouse pointer, across the open forms
        /// (the latest opened first), or IntPtr.Zero when the pointer is over none of them.
        /// </summary>
        public static IntPtr GetWindowUnderCursor()
        {
            Point position = Control.MousePosition;
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Form form = Application.OpenForms[i];
                if (!form.Visible || !form.Bounds.Contains(position))
                    continue;

                Control control = form;
                Control child;
                while ((child = control.GetChildAtPoint(control.PointToClient(position), GetChildAtPointSkip.Invisible)) != null)
                    control = child;
                return control.Handle;
            }
            return IntPtr.Zero;
        }
    }
}
