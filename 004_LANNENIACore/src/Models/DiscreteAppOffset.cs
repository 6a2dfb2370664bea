/*
 * Holds one discrete appurtenance record placed by face and leg offsets, adding a member type and
 * a member count; values are stored as set, with no checks.
 */
namespace LANNENIA.Core.Models
{
    public class DiscreteAppOffset : ICommentable
    {
        public float Elevation { get; set; }
        public int MemberType { get; set; }
        /// <summary>
        /// NumberMembers is a plain int, so zero or negative counts are accepted.
        /// </summary>
        public int NumberMembers { get; set; }
        public float Length { get; set; }
        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }
        public float OrientationHorizontal { get; set; }
        public float OrientationVertical { get; set; }
        public float OrientationRoll { get; set; }
        public float Ka { get; set; }
        public int GroupID { get; set; }
        /// <summary>
        /// Unlike DiscreteApp, there is no Material object property alongside this string ID.
        /// </summary>
        public string MaterialIDString { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
