/*
 * Unit choice where Imperial is 0 and thus the default for unset values.
 */
namespace LANNENIA.Core.Enums;

public enum UnitSystem
{
    Imperial,
    Metric,
}
