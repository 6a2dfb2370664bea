/*
 * Packed microwave antenna record: six floats fill bytes 0–23, the 7-byte type fills 24–30, and
 * comment starts at 31.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeMicrowaveAntenna
    {
        public float elevation;
        public float azimuth;
        public float size;
        public float locdistance;
        public float locazimuth;
        public float shield;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string type;

        public Comment comment;
    }
}
