/*
 * Holds one ladder record placed by face and leg offsets at a single Elevation, with a Group
 * number and material IDs only.
 */
namespace LANNENIA.Core.Models
{
    public class LadderOffset : ICommentable
    {
        public int Group { get; set; }
        public float Elevation { get; set; }
        public float Width { get; set; }
        public float Step { get; set; }

        // Offset specific
        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }
        public float Orientation { get; set; }

        /// <summary>
        /// Unlike Ladder, this class has no Material object properties, only the three int IDs.
        /// </summary>
        public int MaterialRailID { get; set; }
        public int MaterialRungID { get; set; }
        public int MaterialSafetyRailID { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
