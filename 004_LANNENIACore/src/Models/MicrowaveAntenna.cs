/*
 * Holds one microwave antenna record: type text, elevation, pointing azimuth, size, placement by
 * distance and azimuth, and shielding.
 */
namespace LANNENIA.Core.Models
{
    public class MicrowaveAntenna : ICommentable
    {
        public string Type { get; set; }
        public float Elevation { get; set; }
        public float Azimuth { get; set; }
        public float Size { get; set; }
        public float LocationDistance { get; set; }
        public float LocationAzimuth { get; set; }
        public float Shielding { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
