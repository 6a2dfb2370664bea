/*
 * Holds one flange gusset record, with cope sizes, weld codes and a material type, all as settable
 * values.
 */
namespace LANNENIA.Core.Models
{
    public class FlangeGusset : ICommentable
    {
        public int GussetID { get; set; }
        public float CopesTopHorizontal { get; set; }
        public float CopesTopVertical { get; set; }
        public float CopesBottomHorizontal { get; set; }
        public float CopesBottomVertical { get; set; }
        public int WeldsPole { get; set; }
        public int WeldsFlange { get; set; }
        /// <summary>
        /// MaterialType is a plain int here, not the MaterialType enum that Material uses.
        /// </summary>
        public int MaterialType { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
