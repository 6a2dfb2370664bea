/*
 * Packed mount record: fourteen 4-byte fields, two of them ints, fill bytes 0–55. The shorts
 * group_id and hide_it fill 56–59, materialtype fills 60–68, and comment starts at 69.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeMount
    {
        public float elevation;
        public int member_type;
        public int num_members;
        public float length;
        public float distance;
        public float azimuth;
        public float hor_orientation;
        public float ver_orientation;
        public float roll_orientation;
        public float bare_weight;
        public float bare_wind;
        public float iced_weight;
        public float iced_wind;
        public float Ka;

        /// <summary>
        /// A two-byte signed value, so group ids above 32767 cannot be stored here.
        /// </summary>
        public short group_id;
        public short hide_it;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string materialtype;

        public Comment comment;
    }
}
