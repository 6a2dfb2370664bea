/*
 * Lets any item carry the flag that CommentFilterExtensions reads to drop commented-out lines.
 */
namespace LANNENIA.Core.Models;

public interface ICommentable
{
    string? IsCommentLine { get; set; }
}
