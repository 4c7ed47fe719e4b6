/*
 * Managed copy of the record that the Win32 FindFirstFileW and FindNextFileW functions fill. Field
 * order and Unicode marshalling must match the native layout.
 */
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Delimon.Win32.IO
{
    /// <summary>
    /// The Win32 WIN32_FIND_DATAW structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public System.IO.FileAttributes dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        /// <summary>
        /// The size is split into two 32-bit halves: size = nFileSizeHigh * 2^32 + nFileSizeLow.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        /// <summary>
        /// Holds up to MAX_PATH (260) characters, including the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        /// <summary>
        /// The short 8.3 name, 14 characters including the null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
