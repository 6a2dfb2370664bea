namespace LANNENIA.DataAccess.Headers;

/// <summary>
/// Parsed representation of one logical report table
/// (one definition inside the combined .txt table file).
/// </summary>
public class TableDefinition
{
    /// <summary>
    /// Taken from the optional fourth field of the meta line; tables without it are ignored by
    /// TableLayoutRepository.
    /// </summary>
    public string? TableId { get; set; }

    // Wildcards allowed:
    // - empty list = applies to any
    public List<string> Standards { get; set; } = new();
    /// <summary>
    /// An empty list means the table applies to any tower type.
    /// </summary>
    public List<string> TowerTypes { get; set; } = new();

    public string? Title { get; set; }
    public int HeaderRows { get; set; }
    public int HeaderColumns { get; set; }
    public int Dummy { get; set; }

    /// <summary>
    /// Sized HeaderRows by HeaderColumns when the meta line is parsed.
    /// </summary>
    public HeaderCell[,]? HeaderGrid { get; set; }

    public List<ColumnDefinition> Columns { get; set; } = new();

    public List<string> Footers { get; set; } = new();
}
