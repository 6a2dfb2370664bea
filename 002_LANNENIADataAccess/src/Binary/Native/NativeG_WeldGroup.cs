/*
 * Weld group record with default packing: two ints and four floats fill 24 bytes, then six shorts
 * bring it to offset 36. Because 36 is 4-byte aligned, any padding before comment depends only on
 * comment's own alignment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeG_WeldGroup
    {
        public int g_id;
        public int l_id;
        public float gage_dist;
        public float end_dist;
        public float rotat;
        public float length;

        public short ns;
        public short fs;
        public short around;
        public short br_matid;
        public short br_wldbot;
        public short br_wldtop;

        public Comment comment;
    }
}
