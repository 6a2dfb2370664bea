/*
 * Holds one hole record for a shell, with its position, size, shape code and section link.
 */
namespace LANNENIA.Core.Models
{
    public class HoleInShell : ICommentable
    {
        public float Distance { get; set; }
        public float Azimuth { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Shape { get; set; }
        public float Radius { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// PoleSectionId and SectionName are independent settable values, and nothing here keeps
        /// them consistent.
        /// </summary>
        public int PoleSectionId { get; set; }
        public string SectionName { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
