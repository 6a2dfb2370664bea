/*
 * Ladder record with default packing: all twelve fields before comment are 4 bytes, at offsets 0,
 * 4, … 44 with no gaps. Comment starts at 48, or later if its alignment requires.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeLadderGeometry
    {
        public float botelev;
        public float topelev;
        public float width;
        public float step;
        public float distance;
        public float azimuth;
        public float orientation;
        public int rail;
        public int rung;
        public int safety_rail;
        public float disttop;
        public float azimtop;
        public Comment comment;
    }
}
