/*
 * Picks between two appurtenance formats; CenterPoint is 0, so unset values read as CenterPoint.
 */
namespace LANNENIA.Core.Enums;

public enum AppurtenanceFormat
{
    CenterPoint,
    EndPoint,
}
