using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Zalvevex.WIF
{
    public static partial class SysUtils
    {
        /// <summary>
        /// Writes the first sizeInBytes bytes of array at the start of the view.
        /// </summary>
        static void WriteArray<T>(MemoryMappedViewAccessor accessor, T[] array, int sizeInBytes) where T : struct
        {
            accessor.WriteArray<T>(0, array, 0, sizeInBytes / Marshal.SizeOf(typeof(T)));
        }
    }
}
