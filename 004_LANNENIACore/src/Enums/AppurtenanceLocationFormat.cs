/*
 * Picks between two location formats; Polar is 0, so unset values read as Polar.
 */
namespace LANNENIA.Core.Enums;

public enum AppurtenanceLocationFormat
{
    Polar,
    Offset,
}
