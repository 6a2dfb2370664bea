/*
 * Holds one flange plate type keyed by ID, with its diameters, thickness, recess, bolt pattern and
 * gusset pattern.
 */
namespace LANNENIA.Core.Models
{
    public class PoleFlange : ICommentable
    {
        public int ID { get; set; }
        public float OuterDiameter { get; set; }
        public float InnerDiameter { get; set; }
        public float Thickness { get; set; }
        public float Recess { get; set; }
        public int MaterialType { get; set; }
        /// <summary>
        /// Counts such as BoltNumber and GussetNumber are plain ints, so zero or negative values
        /// are accepted, and the start azimuths are not range-checked.
        /// </summary>
        public int BoltNumber { get; set; }
        public float HoleDiameter { get; set; }
        public float Radius { get; set; }
        public float StartAzimuth { get; set; }
        public int GussetID { get; set; }
        public int GussetNumber { get; set; }
        public float GussetStartAzimuth { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
