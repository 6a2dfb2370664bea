/*
 * Packed antenna-mount record whose field types and order match NativeAntenna exactly: name sits
 * at 38 and comment at 67. Editing one struct without the other makes the two layouts diverge.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeAntennaMount
    {
        public float elev;
        public float dist;
        public float azim;
        public float hor;
        public float vert;
        public float roll;
        public int dagroupid;
        public float Ka;

        public short antid;
        public short mntid;
        public short mntpipeid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 29)]
        public string name;

        public Comment comment;
    }
}
