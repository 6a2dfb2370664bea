/*
 * None is 0, so an unset standard reads as None; the other members follow from 1 in declaration
 * order.
 */
namespace LANNENIA.Core.Enums;

public enum StandardType
{
    None,
    TIA_22_F,
    TIA_222_G,
    CSA_S37_01,
    AS_3995,
    IS_875,
    CSA_S37_13,
    TIA_222_H,
    AS_NZS_1170_1,
    CSA_S37_18,
    AS_NZS_1170_2,
    TIA_222_I,
    CSA_S37_24,
}
