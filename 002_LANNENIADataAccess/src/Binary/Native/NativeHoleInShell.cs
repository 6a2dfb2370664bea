/*
 * Packed record for an opening in a shell: eight 4-byte int and float fields fill bytes 0–31,
 * secname fills 32–38, and comment starts at 39.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeHoleInShell
    {
        public float dist;
        public float azim;
        public float width;
        public float height;
        public int shape;
        public float radius;
        public int id;
        public int polesectionId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)] public string secname;
        public Comment comment;
    }
}
