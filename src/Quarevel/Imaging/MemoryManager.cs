namespace Quarevel.Imaging
{
    /// <summary>
    /// Hands out the unmanaged buffers that hold pixels.
    /// </summary>
    public static class MemoryManager
    {
        /// <summary>
        /// Allocates size bytes, set to zero when clear is true.
        /// </summary>
        public static unsafe PBuffer AllocMem(long size, bool clear)
        {
            PBuffer buffer = new PBuffer(size);
            if (clear)
            {
                byte* p = (byte*) buffer.Address;
                for (long i = 0; i < size; i++)
                {
                    p[i] = 0;
                }
            }
            return buffer;
        }
    }
}
