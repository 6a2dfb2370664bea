/*
 * Holds one line cluster, with fields for a circular layout and for rectangular normal and
 * tangential layouts side by side. All three sets are stored together, and nothing here selects
 * one of them by Type.
 */
namespace LANNENIA.Core.Models
{
    public class TxLineCluster : ICommentable
    {
        public int Id { get; set; }
        public string Type { get; set; }
        
        public int CircularNumberOfLines { get; set; }
        public float CircularRadius { get; set; }
        
        public int RectNormNumberOfLines { get; set; }
        public float RectNormSpacing { get; set; }
        
        public int RectTangentialNumberOfLines { get; set; }
        public float RectTangentialSpacing { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
