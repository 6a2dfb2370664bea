/*
 * Holds one antenna mount record with the same fields as Antenna, except that the group field is
 * named DAGroupID; nothing is checked or computed.
 */
namespace LANNENIA.Core.Models
{
    public class AntennaMount : ICommentable
    {
        public float Elevation { get; set; }
        public float Distance { get; set; }
        public float Azimuth { get; set; }

        public float OrientationHorizontal { get; set; }
        public float OrientationVertical { get; set; }
        public float OrientationRoll { get; set; }

        public int DAGroupID { get; set; }
        public float Ka { get; set; }

        public short AntennaID { get; set; }
        public short MountID { get; set; }
        public short MountElementID { get; set; }
        public string Name { get; set; }
         public string CommentText { get; set; }
        /// <summary>
        /// The flag is a string, not a bool, so any text other than "N" is kept as given.
        /// </summary>
        public string IsCommentLine { get; set; } = "N";
    }
}
