/*
 * Packed cluster record: ints and floats alternate over bytes 0–27, the 13-byte type fills 28–40,
 * and comment begins at 41.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeTxLineCluster
    {
        public int id;
        public int cir_numoflines;
        public float cir_radius;
        public int rec_nor_numoflines;
        public float rec_nor_spacing;
        public int rec_tan_numoflines;
        public float rec_tan_spacing;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string type;
        public Comment comment;
    }
}
