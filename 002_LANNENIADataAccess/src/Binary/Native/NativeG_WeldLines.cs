/*
 * Weld line record of one int and four floats (bytes 0–19) plus a 7-byte type buffer at 20–26.
 * Under default packing, padding may follow type before comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeG_WeldLines
    {
        public int id;
        public float size;
        public float length;
        public float pitch;
        public float strength;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string type;

        public Comment comment;
    }
}
