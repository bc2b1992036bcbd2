using System;
using System.Threading;
using System.Windows.Forms;

namespace ZaltaNix.Utils
{
    public class ThreadSafeAccess
    {
        /// <summary>
        /// Delegate to change a boolean property of a control (visibility, enability,...)
        /// </summary>
        private delegate void SetControlBooleanPropertyDelegate(Control control, Boolean value);

        /// <summary>
        /// Thread safe method to set visibility of a control
        /// </summary>
        public static void SafeSetControlVisibility(Control control, Boolean visibility)
        {
            // This writes to the console on every call, including the marshalled call on the UI
            // thread.
            Console.WriteLine("InvokeRequired=" + control.InvokeRequired);
            // When called from a worker thread, this re-enters itself on the UI thread and blocks
            // until that call finishes.
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlBooleanPropertyDelegate(SafeSetControlVisibility), new object[] { control, visibility });
                return;
            }

            control.Visible = visibility;
        }
        /// <summary>
        /// Thread safe method to set enability of a control
        /// </summary>
        public static void SafeSetControlEnability(Control control, Boolean enability)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlBooleanPropertyDelegate(SafeSetControlEnability), new object[] { control, enability });
                return;
            }

            control.Enabled = enability;
        }
        /// <summary>
        /// Thread safe method to invoke refresh of a control
        /// </summary>
        public static void InvokeRefresh(Control control)
        {
            if (control.InvokeRequired)
            {
                // Invoke is synchronous, so the caller waits until the repaint has run.
                control.Invoke(new MethodInvoker(control.Refresh));
                return;
            }

            control.Refresh();
        }
    }
}
