/*
 * Holds one guy cable record, with its geometry, type and initial tension, as settable values.
 */
namespace LANNENIA.Core.Models
{
    public class GuyCable : ICommentable
    {
        public float Elevation { get; set; }
        public float GuyAzimuth { get; set; }
        /// <summary>
        /// GuyType is free text, so its value is not checked against any list, and a null type is
        /// allowed.
        /// </summary>
        public string GuyType { get; set; }
        public float GuyDiameter { get; set; }
        public float GuyHeight { get; set; }
        public float AnchorRadius { get; set; }
        public float AttachRadius { get; set; }
        public float AttachAzimuth { get; set; }
        public float InitialTension { get; set; }
        public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
