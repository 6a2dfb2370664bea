namespace LANNENIA.DataAccess.Headers;

/// <summary>
/// A single cell in the flattened header sheet.
/// </summary>
public class HeaderCell
{
    /// <summary>
    /// Null when the source cell was empty after stripping merge markers.
    /// </summary>
    public string? Text { get; set; }

    // Span in rows/columns (1 = normal)
    public int RowSpan { get; set; } = 1;
    public int ColSpan { get; set; } = 1;

    /// <summary>
    /// True when either span exceeds one.
    /// </summary>
    public bool IsMerged => RowSpan > 1 || ColSpan > 1;

    public bool IsPlaceholder { get; set; } // continuation cell of a span
}
