/*
 * Pole section record: eleven 4-byte fields fill bytes 0–43 and sectionname fills 44–50. Without
 * Pack = 1, default packing may insert padding after sectionname before comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativePoleSection
    {
        public int csides;
        public float length;
        public float diambot;
        public float diamtop;
        public float thickness;
        public int id;
        public int ftypebot;
        public int ftypetop;
        public int fwtypebot;
        public int fwtypetop;
        public int polesectionId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string sectionname;
        public Comment comment;
    }
}
