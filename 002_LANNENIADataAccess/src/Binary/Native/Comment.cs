using System.Runtime.InteropServices;

namespace LANNENIA.DataAccess.Binary.Native
{
    /// <summary>
    /// Структура комментария
    /// </summary>
    public struct Comment
    {
        /// <summary>
        /// Текст комментария
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
        public string Text;

        /// <summary>
        /// Признак комментария
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string IsCommentLine;
    }
}
