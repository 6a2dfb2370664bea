/*
 * Pairs a table name with its integer ID.
 */
namespace LANNENIA.Core.Models;

public class TableItem
{
    public string TableName { get; set; }
    public int TableID { get; set; }
}
