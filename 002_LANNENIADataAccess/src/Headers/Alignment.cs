/*
 * Horizontal alignment for a report column; the parser maps unrecognized codes to Left.
 */
namespace LANNENIA.DataAccess.Headers;

public enum Alignment
{
    Left,
    Center,
    Right
}
