/*
 * Holds one weld group entry: its group and line IDs, placement distances, rotation and length,
 * side and around codes, and bracket material and weld codes.
 */
namespace LANNENIA.Core.Models
{
    public class WeldGroup : ICommentable
    {
        public int GroupID { get; set; }
        public int LineID { get; set; }
        public float GageDistance { get; set; }
        public float EndDistance { get; set; }
        public float Rotation { get; set; }
        public float Length { get; set; }
        /// <summary>
        /// These codes are shorts, which caps them at 32767.
        /// </summary>
        public short NearSide { get; set; }
        public short FarSide { get; set; }
        public short Around { get; set; }
        public short BracketMaterialID { get; set; }
        public short BracketWeldBottom { get; set; }
        public short BracketWeldTop { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
