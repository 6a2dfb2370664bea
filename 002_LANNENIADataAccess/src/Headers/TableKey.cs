/*
 * Pairs a table id with its title; ToString returns the title for display in lists.
 */
namespace LANNENIA.DataAccess.Headers;

public class TableKey
{
    public string Id { get; }
    public string Title { get; }

    public TableKey(string id, string title)
    {
        Id = id;
        Title = title;
    }

    public override string ToString() => Title;
}
