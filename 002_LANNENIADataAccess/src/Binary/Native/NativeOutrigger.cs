/*
 * Outrigger record of three floats and three ints: 24 bytes with no gaps under default packing,
 * followed by comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeOutrigger
    {
        public float guyelev;
        public float mast_top_elev;
        public float mast_bot_elev;

        public int id_mat_upper;
        public int id_mat_lower;
        public int type;

        public Comment comment;
    }
}
