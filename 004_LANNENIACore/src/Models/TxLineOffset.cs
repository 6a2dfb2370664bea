/*
 * Holds one transmission line group placed by face and leg offsets at a single elevation.
 */
namespace LANNENIA.Core.Models
{
    public class TxLineOffset : ICommentable
    {
        public float Elevation { get; set; }
        public float SpacingCC { get; set; }
        /// <summary>
        /// Count and WeightMultiplier are shorts here, while TxLine.Count is an int, so copying a
        /// count from TxLine needs an explicit narrowing cast.
        /// </summary>
        public short Count { get; set; }
        public short WeightMultiplier { get; set; }

        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }

        public float Orientation { get; set; }
        public int Group { get; set; }
        public string Type { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
