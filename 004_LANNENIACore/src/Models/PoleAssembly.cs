/*
 * Holds the bolted joint data for one pole section: base elevation, bolt count, size, strength and
 * threads, plus the actual elevations and the slip length.
 */
namespace LANNENIA.Core.Models
{
    public class PoleAssembly : ICommentable
    {
        public float ElevationBase { get; set; }
        public int BoltNumber { get; set; }
        public float BoltDiameter { get; set; }
        public float BoltStrength { get; set; }
        public int PoleSectionId { get; set; }
        /// <summary>
        /// ActualTopElevation, ActualBottomElevation and Ratio are plain settable values, and
        /// nothing here derives them from ElevationBase or SlipLength.
        /// </summary>
        public float ActualTopElevation { get; set; }
        public float ActualBottomElevation { get; set; }
        public float Ratio { get; set; }
        public float SlipLength { get; set; }
        public float TensileArea { get; set; }
        public short Threads { get; set; }
        public string BoltType { get; set; }
        public string SectionName { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
