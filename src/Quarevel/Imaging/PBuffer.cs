/*
 * Owns one block of unmanaged memory from AllocHGlobal and frees it once, through Dispose or, when
 * Dispose is never called, through the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarevel.Imaging
{
    /// <summary>
    /// A block of unmanaged memory holding pixels, freed on Dispose.
    /// </summary>
    public class PBuffer : IDisposable
    {
        private IntPtr address;
        private long length;

        internal PBuffer(long length)
        {
            this.address = Marshal.AllocHGlobal(new IntPtr(length));
            this.length = length;
        }

        ~PBuffer()
        {
            Free();
        }

        public IntPtr Address
        {
            get { return address; }
        }

        public long Length
        {
            get { return length; }
        }

        /// <summary>
        /// Zeroing address and length after freeing makes a second call do nothing, and shows a
        /// freed buffer as zero through Address and Length.
        /// </summary>
        private void Free()
        {
            if (address != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(address);
                address = IntPtr.Zero;
                length = 0;
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }
    }
}
