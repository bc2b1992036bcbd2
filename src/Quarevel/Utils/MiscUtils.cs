using System;
using System.Diagnostics;
using System.Globalization;

namespace Quarevel.Utils
{
    /// <summary>
    /// Tracing, memory and text helpers.
    /// </summary>
    public static class MiscUtils
    {
        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        /// <summary>
        /// Writes a formatted message to the trace listeners.
        /// </summary>
        public static void TraceMsg(string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args));
        }

        /// <summary>
        /// Writes a formatted message to the trace listeners, under the debug category.
        /// </summary>
        public static void TraceInDebugForm(string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args), "Debug");
        }

        /// <summary>
        /// Copies count bytes of unmanaged memory from src to dest.
        /// </summary>
        public static unsafe void memcpy(IntPtr dest, IntPtr src, UIntPtr count)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), count.ToUInt64(), count.ToUInt64());
        }

        /// <summary>
        /// Reads an exposure spacing text such as "1/3 EV", "2 EV" or "1 1/3 EV" as a number of stops.
        /// </summary>
        public static float DetermineValueEV(string text)
        {
            float value = 0;
            string[] parts = text.Replace("EV", "").Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string[] fraction = part.Split('/');
                float number = float.Parse(fraction[0], CultureInfo.InvariantCulture);
                if (fraction.Length > 1)
                {
                    number /= float.Parse(fraction[1], CultureInfo.InvariantCulture);
                }
                value += number;
            }
            return value;
        }
    }
}
