/*
 * Holds the member materials for one mast elevation band, giving each member kind an int material
 * ID and a short reference.
 */
namespace LANNENIA.Core.Models
{
    public class MastMaterial : ICommentable
    {
        public float ElevationBottom { get; set; }
        public float ElevationTop { get; set; }
        
        public int MaterialLegsID { get; set; }
        public int MaterialDiagonalID { get; set; }
        public int MaterialHorizontalID { get; set; }
        public int MaterialInternalBracingID { get; set; }
        public int MaterialSubDiagonalID { get; set; }
        public int MaterialSubHorizontalID { get; set; }
        public int MaterialGussetID { get; set; }

        /// <summary>
        /// The Ref fields are shorts kept separately from the int IDs above, and this class does
        /// not derive one from the other.
        /// </summary>
        public short LegsRef { get; set; }
        public short DiagonalRef { get; set; }
        public short HorizontalRef { get; set; }
        public short InternalBracingRef { get; set; }
        public short SubDiagonalRef { get; set; }
        public short SubHorizontalRef { get; set; }
        public short GussetRef { get; set; }

        /// <summary>
        /// Only legs, diagonals and horizontals have Material object properties, and the other four
        /// member kinds are held only by ID and Ref; these objects are not filled from the IDs
        /// here.
        /// </summary>
        public Material MaterialLeg { get; set; }
        public Material MaterialDiagonal { get; set; }
        public Material MaterialHorizontal { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
