/*
 * Reinforcing record of nine 4-byte int and float fields, 36 bytes without gaps under default
 * packing, followed by comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeReinforcing
    {
        public int id;
        public int vmaterial;
        public int vweld;
        public float vnorm;
        public float vtang;
        public int hmaterial;
        public int hweld;
        public float hnorm;
        public float htang;
        public Comment comment;
    }
}
