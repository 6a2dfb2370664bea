/*
 * Transmission line record with default packing. Its shorts come in pairs, so every float stays
 * 4-byte aligned and no padding appears: floats at 0–7, shorts at 8–11, floats at 12–27, shorts at
 * 28–31, floats at 32–59, then type at 60–72 before comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeTxLine
    {
        public float topelev;
        public float botelev;
        /// <summary>
        /// Adding or removing a single short here would push the later floats off 4-byte alignment
        /// and introduce padding.
        /// </summary>
        public short no_of_lines;
        public short wt;
        public float distance;
        public float azimuth;
        public float orientation;
        public float spacing;

        public short shape;
        public short mat_ref;

        public float dv;
        public float dh;
        public float bare_wt;
        public float bare_wind_area;
        public float disttop;
        public float azimtop;
        public float dist_off_face;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string type;

        public Comment comment;
    }
}
