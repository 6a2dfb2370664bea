/*
 * Filters out items flagged as comment lines, keeping any whose IsCommentLine is not "Y" in any
 * letter case, null included; a null source gives an empty result.
 */
using LANNENIA.Core.Models;

namespace LANNENIA.Core.Extensions;

public static class CommentFilterExtensions
{
    /// <summary>
    /// The filter is lazy, so it reads the source only when enumerated.
    /// </summary>
    public static IEnumerable<T> Active<T>(this IEnumerable<T> source)
        where T : ICommentable
    {
        return source?.Where(item => !string.Equals(item.IsCommentLine, "Y", StringComparison.OrdinalIgnoreCase))
            ?? Enumerable.Empty<T>();
    }

    /// <summary>
    /// Always returns a new list, even when nothing is removed.
    /// </summary>
    public static List<T> ActiveList<T>(this List<T> source)
        where T : ICommentable
    {
        return source?.Where(item => !string.Equals(item.IsCommentLine, "Y", StringComparison.OrdinalIgnoreCase)).ToList()
            ?? new List<T>();
    }
}
