/*
 * Packed offset-based line record: two floats at 0–7, two shorts at 8–11, five floats at 12–31,
 * the int group at 32–35, type at 36–48, and comment from 49.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeTxLineOffset
    {
        public float elev;
        public float spacing;
        public short no_of_lines;
        public short wt;
        public float faceazim;
        public float faceoffset;
        public float legazim;
        public float legoffset;
        public float orientation;
        public int group;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string type;
        public Comment comment;
    }
}
