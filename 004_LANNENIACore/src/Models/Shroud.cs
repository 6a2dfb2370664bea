/*
 * Holds one shroud over an elevation range, with its material ID, side count, diameter, thickness,
 * orientation and drag factor as settable values.
 */
namespace LANNENIA.Core.Models
{
    public class Shroud : ICommentable
    {
        public float ElevationBottom { get; set; }
        public float ElevationTop { get; set; }
        public int MaterialID { get; set; }
        public int Sides { get; set; }
        public float Diameter { get; set; }
        public float Thickness { get; set; }
        public float Orientation { get; set; }
        public float DragFactor { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
