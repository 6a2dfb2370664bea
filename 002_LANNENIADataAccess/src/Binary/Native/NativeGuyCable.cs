/*
 * Packed guy cable record: eight floats fill bytes 0–31, the int repeat fills 32–35 and two more
 * floats fill 36–43. The 7-byte type fills 44–50 and comment begins at 51.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeGuyCable
    {
        public float elevation;
        public float azimuth;
        public float diameter;
        public float hight;
        public float radius;
        public float attach_radius;
        public float attazh_azimuth;
        public float tension;
        public int repeat;
        public float ang_guy;
        public float ang_attach;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string type;
        public Comment comment;
    }
}
