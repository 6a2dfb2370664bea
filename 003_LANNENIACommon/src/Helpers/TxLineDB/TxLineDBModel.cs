/*
 * Holds one transmission line entry, read from the binary file by TxLineRepository or built by
 * interpolation in TxLineValidation.
 */
namespace LANNENIA.Common.Helpers.TxLineDB
{ 
    public class TxLineDBModel
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public float TypeSize { get; set; }
        public float DV { get; set; }
        public float DH { get; set; }
        public float Weight { get; set; }
        public int Shape { get; set; }
    }
}
