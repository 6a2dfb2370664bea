namespace LANNENIA.DataAccess.Headers
{

    /// <summary>
    /// Specifies the horizontal alignment used for text and data fields
    /// when building tabular files or reports.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Left-aligns the value within the column width.
        /// </summary>
        Left = 0,

        /// <summary>
        /// Centers the value within the column width.
        /// </summary>
        Center = 1,

        /// <summary>
        /// Right-aligns the value within the column width.
        /// </summary>
        Right = 2,
    }
}
