namespace LANNENIA.DataAccess.Headers;

/// <summary>
/// Describes one logical column of a report table:
/// alignment, width (collapsed if hidden), imperial/metric ranges,
/// units labels, formats and optional conversion factor.
/// </summary>
public class ColumnDefinition
{
    /// <summary>
    /// The title used when no conditional title applies.
    /// </summary>
    public string? BaseTitle { get; set; }      // base label (closed corners)
    public Dictionary<string, string> ConditionalTitles { get; set; } = new();

    /// <summary>
    /// Stored in twips; hidden columns keep a collapsed width.
    /// </summary>
    public int WidthTwips { get; set; }       // collapsed width for hidden columns
    public Alignment Alignment { get; set; }

    /// <summary>
    /// When filled from a bracketed range, metric ranges are skipped for that column.
    /// </summary>
    public List<string> AllowedValues { get; set; } = new();
    public decimal? MinImperial { get; set; }
    public decimal? MaxImperial { get; set; }
    public decimal? MinMetric { get; set; }
    public decimal? MaxMetric { get; set; }

    public UnitsDefinition Units { get; set; } = new();

    public DataFormat FormatImperial { get; set; } = new();
    public DataFormat FormatMetric { get; set; } = new();

    /// <summary>
    /// Applied when converting imperial values to metric; null when the conversion line held no
    /// number.
    /// </summary>
    public decimal? ConversionFactor { get; set; }  // imperialToMetric
}

public class DataFormat
{
    public string? Pattern { get; set; }  // e.g. '0+.00', '0.0', '0+'
}
