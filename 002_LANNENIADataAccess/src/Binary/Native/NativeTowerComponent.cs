/*
 * Packed tower component record: two ints and three floats fill bytes 0–19 and the 2-byte flange
 * fills 20–21. Five 7-byte id buffers then fill 22–56, so comment starts at 57.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeTowerComponent
    {
        public int id;
        public int mattype;
        public float lengthoff;
        public float lengthcomp;
        public float stitchspacing;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string flange;

        /// <summary>
        /// The five id fields are strings, not numbers, and each keeps only what fits in its 7-byte
        /// buffer when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string leftendid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string crossoverid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string rightendid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string leftspliceid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string rightspliceid;

        public Comment comment;
    }
}
