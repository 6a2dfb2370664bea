/*
 * Tower kinds; None is 0, so an unset tower type reads as None.
 */
namespace LANNENIA.Core.Enums;

public enum TowerType
{
    None,
    Lattice_Guyed,
    Lattice_SelfSupporting,
    Monopole,
    Monopole_Guyed,
}
