/*
 * Holds the shape of one pole section: side count, length, bottom and top diameters, bend radius,
 * and flange and weld type codes.
 */
namespace LANNENIA.Core.Models
{
    public class PoleSection : ICommentable
    {
        public int CrossSides { get; set; }
        public float Length { get; set; }
        public float DiameterBottom { get; set; }
        public float DiameterTop { get; set; }
        public float BendRadius { get; set; }
        /// <summary>
        /// ID, PoleSectionId and SectionName are three separate settable values, and the class does
        /// not keep them consistent.
        /// </summary>
        public int ID { get; set; }
        public int FlangeTypeBottom { get; set; }
        public int FlangeTypeTop { get; set; }
        public int FlangeWeldTypeBottom { get; set; }
        public int FlangeWeldTypeTop { get; set; }
        public int PoleSectionId { get; set; }
        public string SectionName { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
