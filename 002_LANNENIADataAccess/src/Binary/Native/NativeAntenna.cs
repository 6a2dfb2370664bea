/*
 * Packed antenna record: eight 4-byte values fill bytes 0–31, three shorts fill 32–37 and the
 * 29-byte name fills 38–66, so comment starts at 67.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeAntenna
    {
        public float elev;
        public float dist;
        public float azim;
        public float hor;
        public float vert;
        public float roll;
        public int groupid;
        public float Ka;

        public short antid;
        public short mntid;
        public short mntpipeid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 29)]
        public string name;

        /// <summary>
        /// As the last field, its size changes only the total record length, not any earlier
        /// offset.
        /// </summary>
        public Comment comment;
    }
}
