/*
 * Packed section-shape record: two ints and eight floats take bytes 0–39 and the 9-byte shape
 * buffer takes 40–48. Comment starts at 49 because Pack = 1 suppresses alignment padding.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeG_MaterialType
    {
        public int id;
        public int ec;
        public float orient;
        public float height;
        public float width;
        public float web;
        public float flange;
        public float cornerrad;
        public float project_area;
        public float project_orient;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string shape;
        public Comment comment;
    }
}
