/*
 * Holds one outrigger record: guy, upper and lower elevations, a material ID each for the upper
 * and lower parts, and an int Type.
 */
namespace LANNENIA.Core.Models
{
    public class Outrigger : ICommentable
    {
        public float GuyElevation { get; set; }
        public float UpperElevation { get; set; }
        public float LowerElevation { get; set; }
        public int UpperMaterialID { get; set; }
        public int LowerMaterialID { get; set; }
        public int Type { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
