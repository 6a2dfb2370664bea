/*
 * Holds one antenna record as settable values with no validation, logic or defaults apart from the
 * comment flag.
 */
namespace LANNENIA.Core.Models
{
    public class Antenna : ICommentable
    {
        public float Elevation { get; set; }
        public float Distance { get; set; }
        public float Azimuth { get; set; }

        public float OrientationHorizontal { get; set; }
        public float OrientationVertical { get; set; }
        public float OrientationRoll { get; set; }

        public int GroupID { get; set; }
        public float Ka { get; set; }

        /// <summary>
        /// AntennaID, MountID and MountElementID are shorts, so values above 32767 cannot be stored
        /// in them.
        /// </summary>
        public short AntennaID { get; set; }
        public short MountID { get; set; }
        public short MountElementID { get; set; }
        public string Name { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
