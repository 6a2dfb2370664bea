/*
 * Holds one weld line type by ID, with its size, length, pitch, strength and a free-text type.
 */
namespace LANNENIA.Core.Models
{
    public class WeldLine : ICommentable
    {
        public int ID { get; set; }
        public float Size { get; set; }
        public float Length { get; set; }
        public float Pitch { get; set; }
        public float Strength { get; set; }
        public string Type { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
