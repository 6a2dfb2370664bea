/*
 * Packed mast segment record: five floats and two ints take bytes 0–27, ptype takes 28–29 and
 * pltype takes 30–36, so comment starts at 37.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeMastGeometry
    {
        public float topelev;
        public float botelev;
        public float fwbot;
        public float fwtop;
        public float ph;
        public int nleg;
        public int sub;

        /// <summary>
        /// Only two bytes are stored inline, so longer text is truncated when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string ptype;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string pltype;

        public Comment comment;
    }
}
