namespace LANNENIA.Core.Models
{
    /// <summary>
    /// Holds one reinforcing record keyed by ID, with a material, a weld and two offsets for the
    /// vertical part and the same four fields for the horizontal part.
    /// </summary>
    public class Reinforcing : ICommentable
    {
        public int ID { get; set; }
        public int VerticalMaterial { get; set; }
        public int VerticalWeld { get; set; }
        public float VerticalNormal { get; set; }
        public float VerticalTangential { get; set; }
        public int HorizontalMaterial { get; set; }
        public int HorizontalWeld { get; set; }
        public float HorizontalNormal { get; set; }
        public float HorizontalTangential { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
