namespace LANNENIA.DataAccess.Headers;

public class UnitsDefinition
{
    /// <summary>
    /// Filled from the part before ';' in the units line.
    /// </summary>
    public string? Imperial { get; set; }  // e.g. 'ft', 'in', 'lb', 'klf'
    /// <summary>
    /// Filled from the part after ';'; null when no ';' is present.
    /// </summary>
    public string? Metric { get; set; }    // e.g. 'm', 'mm', 'kg', 'kN'
}
