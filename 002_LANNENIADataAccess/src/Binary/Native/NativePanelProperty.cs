/*
 * Panel record with default packing: two floats and seven ints fill bytes 0–35, seven shorts fill
 * 36–49 and ptype fills 50–51, then comment follows.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativePanelProperty
    {
        public float topelev;
        public float botelev;

        public int mat_leg;
        public int mat_diag;
        public int mat_hor;
        public int mat_brace;
        public int mat_sub_diag;
        public int mat_sub_hor;
        public int mat_gusset;

        /// <summary>
        /// The seven shorts total 14 bytes, so adding or removing one shifts ptype and comment by
        /// two.
        /// </summary>
        public short leg_ref;
        public short diag_ref;
        public short hor_ref;
        public short brace_ref;
        public short subdiag_ref;
        public short subhor_ref;
        public short gusset_ref;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string ptype;
        public Comment comment;
    }
}
