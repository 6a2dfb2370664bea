/*
 * A yes/no flag where yes is 0, so an unset value reads as yes, not no.
 */
namespace LANNENIA.Core.Enums;

public enum SpecialCellValidated
{
    yes,
    no,
}
