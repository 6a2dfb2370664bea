/*
 * Names two storage formats, with SQLite implicitly 0 and Binary 1.
 */
namespace LANNENIA.DataAccess.Repository
{
    public enum FileFormat
    {
        SQLite,
        Binary
    }
}
