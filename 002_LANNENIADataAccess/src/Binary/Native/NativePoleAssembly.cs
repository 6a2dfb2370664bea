/*
 * Pole assembly record with default packing: ten 4-byte fields span 0–39, threads spans 40–41,
 * bolttype 42–48 and secname 49–55. Comment begins at 56, or later if its alignment requires.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativePoleAssembly
    {
        public float elvbase;
        public int boltnum;
        public float boltdiam;
        public float boltstrength;

        public int polesectionId;

        public float actualtopelev;
        public float actualbotelev;
        public float ratio;
        public float sliplength;
        public float tensilearea;

        public short threads;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string bolttype;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string secname;
        public Comment comment;
    }
}
