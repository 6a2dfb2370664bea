/*
 * Packed microwave antenna record positioned by face and leg offsets: eight floats fill bytes
 * 0–31, type fills 32–38, and comment begins at 39.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeMicrowaveAntennaOffset
    {
        public float elevation;
        public float orientation;
        public float size;
        public float faceazim;
        public float faceoffset;
        public float legazim;
        public float legoffset;
        public float shielding;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string type;

        public Comment comment;
    }
}
