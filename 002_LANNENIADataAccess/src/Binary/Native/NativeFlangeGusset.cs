/*
 * Flange gusset record of eight 4-byte fields (32 bytes) followed by comment. It uses default
 * packing, which leaves no gaps between these fields but may pad before comment.
 */
using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeFlangeGusset
    {
        public int gasset_id;
        public float copestophor;
        public float copestopver;
        public float copesbothor;
        public float copesbotver;
        public int weldspole;
        public int weldsflange;
        public int matertype;
        public Comment comment;
    }
}
