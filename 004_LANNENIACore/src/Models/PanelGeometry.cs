/*
 * Describes one panel band by its type, leg count, subdivision, elevations and face widths at
 * bottom and top.
 */
using LANNENIA.Core.Enums;

namespace LANNENIA.Core.Models
{
    public class PanelGeometry : ICommentable
    {
        public PanelType Type { get; set; }

        public int NumberLegs { get; set; }
        public int SubDivide { get; set; }
        public float ElevationBottom { get; set; }
        public float ElevationTop { get; set; }
        public float FaceWidthBottom { get; set; }
        public float FaceWidthTop { get; set; }
        /// <summary>
        /// PanelHeight is stored rather than computed from the two elevations, so it can disagree
        /// with them.
        /// </summary>
        public float PanelHeight { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
