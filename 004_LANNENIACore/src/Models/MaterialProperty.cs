/*
 * Holds the physical properties for one material ID, namely modulus, unit weight, Fu, Fy and
 * thermal coefficient.
 */
namespace LANNENIA.Core.Models
{
    public class MaterialProperty : ICommentable
    {
        public int MaterialID { get; set; }
        public float ElasticModulus { get; set; }
        public float UnitWeight { get; set; }
        public float Fu { get; set; }
        public float Fy { get; set; }
        public float ThermalCoeff { get; set; }
         public string CommentText { get; set; }
        public string IsCommentLine { get; set; } = "N";
    }
}
