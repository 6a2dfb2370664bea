/*
 * Holds one run of transmission lines between bottom and top elevations, with a count, a position
 * at each end, orientation, centre spacing and type.
 */
namespace LANNENIA.Core.Models
{
    public class TxLine : ICommentable
    {
        public float ElevationBottom { get; set; }
        public float ElevationTop { get; set; }
        /// <summary>
        /// Count is a plain int, so zero or negative counts are accepted.
        /// </summary>
        public int Count { get; set; }
        public float DistanceBottom { get; set; }
        public float AzimuthBottom { get; set; }
        public float DistanceTop { get; set; }
        public float AzimuthTop { get; set; }
        public float Orientation { get; set; }
        public float SpacingCC { get; set; }
        public string Type { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
