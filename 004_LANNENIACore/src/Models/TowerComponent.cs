/*
 * Holds one tower component record: material type, length values, stitch spacing, a flange text,
 * and end, crossover and splice IDs.
 */
namespace LANNENIA.Core.Models
{
    public class TowerComponent : ICommentable
    {
        public int ID { get; set; }
        public int MaterialType { get; set; }
        
        public float LengthOffset { get; set; }
        public float LengthComp { get; set; }
        public float StitchSpacing { get; set; }
        
        public string Flange { get; set; }
        
        /// <summary>
        /// These IDs are strings, unlike the int IDs used elsewhere, so they are held as text and
        /// no conversion is done here.
        /// </summary>
        public string LeftEndID { get; set; }
        public string CrossoverID { get; set; }
        public string RightEndID { get; set; }
        public string LeftSpliceID { get; set; }
        public string RightSpliceID { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
