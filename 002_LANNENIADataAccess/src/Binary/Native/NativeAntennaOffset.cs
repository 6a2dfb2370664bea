/*
 * Packed offset-based antenna record: nine floats at 0–35, three shorts at 36–41 and name at
 * 42–70, then comment at 71. This is byte-for-byte the layout of NativeAntennaMountOffset.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeAntennaOffset
    {
        public float elevation;
        public float faceazim;
        public float faceoffset;
        public float legazim;
        public float legoffset;
        public float hor;
        public float vert;
        public float roll;
        public float Ka;

        public short antid;
        public short mntid;
        public short mntpipeid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 29)]
        public string name;

        public Comment comment;
    }
}
