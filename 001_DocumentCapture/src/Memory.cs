using System;
using System.Runtime.InteropServices;

namespace ImageIO2
{
    /// <summary>
    /// Unmanaged memory blocks for the large rotation buffers.
    /// </summary>
    internal static class Memory
    {
        /// <summary>
        /// Allocates an unmanaged block of the given size in bytes.
        /// </summary>
        public static IntPtr Alloc(int bytes)
        {
            return Marshal.AllocHGlobal(bytes);
        }

        /// <summary>
        /// Frees a block from Alloc; IntPtr.Zero is ignored, so it may be called when Alloc threw.
        /// </summary>
        public static void Free(IntPtr ptr)
        {
            Marshal.FreeHGlobal(ptr);
        }
    }
}
