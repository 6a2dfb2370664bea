/*
 * Immutable pair of table id and title; both default to empty strings.
 */
namespace LANNENIA.DataAccess.Headers.Parser;

public sealed class TableInfo
{
    public string TableId { get; init; } = "";
    public string Title { get; init; } = "";
}
