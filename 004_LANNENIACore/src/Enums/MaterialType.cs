/*
 * Values are explicit, so stored integers cast straight to members; an unset field reads as Error
 * (0).
 */
namespace LANNENIA.Core.Enums;

public enum MaterialType
{
    Error = 0,
    SolidRound = 1,
    Pipe = 2,
    Bar = 3,
    Plate = 4,
    Angle = 5,
    Channel = 6,
    WideFlange = 7,
    Tee = 8,
    NA9 = 9,
    NA10 = 10,
    NA11 = 11,
    Hollow = 12,
}
