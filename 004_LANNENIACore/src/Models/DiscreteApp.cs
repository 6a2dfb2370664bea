/*
 * Holds one discrete appurtenance record, with its placement, orientation and material, as plain
 * settable values.
 */
namespace LANNENIA.Core.Models
{
    public class DiscreteApp : ICommentable
    {
        public float Elevation { get; set; }
        public float Length { get; set; }
        public float LocationAzimuth { get; set; }
        public float LocationDistance { get; set; }
        public float OrientationHorizontal { get; set; }
        public float OrientationVertical { get; set; }
        public float OrientationRoll { get; set; }
        public float Ka { get; set; }
        public int GroupID { get; set; }
        /// <summary>
        /// The material is kept twice, as a string ID and as a Material object, while Material.ID
        /// is an int; this class does no conversion or syncing between them.
        /// </summary>
        public string MaterialIDString { get; set; }
        
        public Material Material { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
