/*
 * Packed record placed by face and leg offsets: nine 4-byte floats fill bytes 0–35, three shorts
 * fill 36–41 and the 29-byte name fills 42–70. Comment begins at 71, the same layout as
 * NativeAntennaOffset.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeAntennaMountOffset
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
