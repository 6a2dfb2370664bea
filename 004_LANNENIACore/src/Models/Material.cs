/*
 * Describes one cross-section material, with its type, element count, dimensions and thicknesses,
 * as settable values.
 */
using LANNENIA.Core.Enums;

namespace LANNENIA.Core.Models
{
    public class Material : ICommentable
    {
        /// <summary>
        /// The enum MaterialType and the string MaterialTypeCode are stored separately, so setting
        /// one does not update the other.
        /// </summary>
        public MaterialType MaterialType { get; set; }

        public string MaterialTypeCode { get; set; }
        public int ID { get; set; }
        public int NumberOfElements { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Orientation { get; set; }
        public float WebThickness { get; set; }
        public float FlangeThickness { get; set; }
        public float CornerRadius { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
