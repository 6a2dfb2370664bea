/*
 * Members number 0 to 5 in declaration order, so an unset value reads as GRID.
 */
namespace LANNENIA.Core.Enums;

public enum MicrowaveAntennaType
{
    GRID,
    HP,
    STD,
    STD_R,
    CH,
    KS,
}
