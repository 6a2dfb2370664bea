/*
 * Holds one antenna mount record placed by face and leg azimuth and offset instead of a distance
 * and azimuth; all values are stored as set, with no checks.
 */
namespace LANNENIA.Core.Models
{
    public class AntennaMountOffset : ICommentable
    {
        public float Elevation { get; set; }

        /// <summary>
        /// The face pair and the leg pair exist side by side, and the class does not choose between
        /// them.
        /// </summary>
        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }

        public float OrientationHorizontal { get; set; }
        public float OrientationVertical { get; set; }
        public float OrientationRoll { get; set; }
        public float Ka { get; set; }

        public short AntennaID { get; set; }
        public short MountID { get; set; }
        public short MountElementID { get; set; }
        public string Name { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
