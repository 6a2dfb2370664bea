/*
 * Holds one ladder run between bottom and top elevations, with a position at each end and rung,
 * rail and safety-rail materials.
 */
namespace LANNENIA.Core.Models
{
    public class Ladder : ICommentable
    {
        public float ElevationBottom { get; set; }
        public float ElevationTop { get; set; }
        public float Width { get; set; }
        public float Step { get; set; }
        
        public float DistanceBottom { get; set; }
        public float AzimuthBottom { get; set; }
        public float DistanceTop { get; set; }
        public float AzimuthTop { get; set; }
        public float Orientation { get; set; }

        /// <summary>
        /// Each material appears twice, as an int ID and as a Material object; setting one leaves
        /// the other unchanged, so both must be set together to stay consistent.
        /// </summary>
        public int MaterialRungID { get; set; }
        public int MaterialRailID { get; set; }
        public int MaterialSafetyRailID { get; set; }

        public Material MaterialRung { get; set; }
        public Material MaterialRail { get; set; }
        public Material MaterialSafetyRail { get; set; }
        
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
