/*
 * Packed material-property record: an int id and five floats fill bytes 0–23, and comment follows
 * directly at 24.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NativeG_MaterialProperty
    {
        public int id;
        public float elastic;
        public float unit_weight;
        public float fu;
        public float fy;
        public float temp_coef;
        public Comment comment;
    }
}
