/*
 * Packed shroud record: eight 4-byte fields, ints and floats mixed, occupy bytes 0–31, and comment
 * starts at 32.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeShroud
    {
        public float elevbot;
        public float elevtop;
        public int matid;
        public int nosides;
        public float diam;
        public float thickness;
        public float orient;
        public float dragfact;
        public Comment comment;
    }
}
