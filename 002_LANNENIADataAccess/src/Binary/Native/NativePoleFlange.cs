/*
 * Pole flange record of thirteen 4-byte int and float fields, 52 bytes with no padding under
 * default packing, followed by comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativePoleFlange
    {
        public int id;
        public float outdiam;
        public float indiam;
        public float thickness;
        public float recess;
        public int mattype;
        public int boltnum;
        public float holediam;
        public float radius;
        public float startazim;
        public int gussetid;
        public int gussetnum;
        public float gussetstartazim;
        public Comment comment;
    }
}
