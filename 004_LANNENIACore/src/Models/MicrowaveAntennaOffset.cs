/*
 * Holds the same microwave antenna data as MicrowaveAntenna, but places the antenna by face and
 * leg azimuth and offset instead of a location distance and azimuth.
 */
namespace LANNENIA.Core.Models
{
    public class MicrowaveAntennaOffset : ICommentable
    {
        public float Elevation { get; set; }
        public float Azimuth { get; set; }
        public float Size { get; set; }
        
        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }
        
        public float Shielding { get; set; }
        public string Type { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
