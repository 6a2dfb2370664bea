/*
 * Lays out site and build descriptors as one fixed-size ANSI text record. Fields are stored in
 * declared order with no padding (Pack = 1), so each one has a fixed byte offset. Seven 81-byte
 * buffers fill bytes 0–566, the two 12-byte date buffers fill 567–590, and comment fills 591–2591,
 * for 2592 bytes in all.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MetaData
    {
        /// <summary>
        /// Each ByValTStr field is a fixed-length buffer stored inline, not a pointer. Changing any
        /// SizeConst or reordering fields moves every later offset, and text longer than its buffer
        /// is truncated when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string location;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string location_id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string owner;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string fabricator;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string installer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string client;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string country;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string date_built;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string date_mod;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2001)]
        public string comment;
    }
}
