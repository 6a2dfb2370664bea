/*
 * Packed offset-based record with thirteen 4-byte int and float fields spanning bytes 0–51. The
 * 9-byte materialtype fills 52–60 and comment starts at 61.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeDiscreteAppOffset
    {
        public float elevation;
        public int member_type;
        public int num_members;
        public float length;
        public float faceazim;
        public float faceoffset;
        public float legazim;
        public float legoffset;
        public float hor_orientation;
        public float ver_orientation;
        public float roll_orientation;
        public float Ka;
        /// <summary>
        /// Four bytes here, unlike the two-byte group_id in NativeMount, so copying a value across
        /// needs an explicit conversion.
        /// </summary>
        public int group_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string materialtype;

        public Comment comment;
    }
}
