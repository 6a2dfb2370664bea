/*
 * Offset-based ladder record with default packing: twelve 4-byte fields, starting with the int
 * group, fill 48 bytes without gaps. Comment follows, possibly after alignment padding.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeLadderGeometryOffset
    {
        public int group;
        public float elev;
        public float width;
        public float step;
        public float faceazim;
        public float faceoffset;
        public float legazim;
        public float legoffset;
        public float orientation;
        public int rail;
        public int rung;
        public int safety_rail;
        public Comment comment;
    }
}
