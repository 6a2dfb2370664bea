/*
 * Packed material record: two ints and five floats fill bytes 0–27, the 13-byte type buffer fills
 * 28–40, and comment starts at 41.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeMaterialType
    {
        public int mat_pointer;
        public int num_of_elem;
        public float orientation;
        public float v;
        public float h;
        public float t;
        public float density;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string type;

        public Comment comment;
    }
}
