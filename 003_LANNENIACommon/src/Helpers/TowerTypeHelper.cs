using LANNENIA.Core.Enums;

namespace LANNENIA.Common.Helpers
{
    public static class TowerTypeHelper
    {
        /// <summary>
        /// Monopole and Monopole_Guyed share the label "Tubular Pole", so the label alone cannot tell
        /// them apart; unlisted kinds fall back to the enum name.
        /// </summary>
        public static string GetDisplayName(TowerType towerType)
        {
            switch (towerType)
            {
                case TowerType.Lattice_Guyed:
                    return "Guyed Lattice";
                case TowerType.Lattice_SelfSupporting:
                    return "Self Supporting Lattice";
                case TowerType.Monopole:
                    return "Tubular Pole";
                case TowerType.Monopole_Guyed:
                    return "Tubular Pole";
                default:
                    return towerType.ToString();
            }
        }
    }
}
