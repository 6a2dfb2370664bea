using LANNENIA.Core.Enums;

namespace LANNENIA.Common.Helpers
{
    public static class TowerTypeHelper
    {
        /// <summary>
        /// Monopole and PowerPole share the label "Tubular Pole", so the label alone cannot tell
        /// them apart; unlisted kinds fall back to the enum name.
        /// </summary>
        public static string GetDisplayName(TowerType towerType)
        {
            switch (towerType)
            {
                case TowerType.Guyed:
                    return "Guyed Lattice";
                case TowerType.SelfSupporting:
                    return "Self Supporting Lattice";
                case TowerType.Monopole:
                    return "Tubular Pole";
                case TowerType.PowerPole:
                    return "Tubular Pole";
                default:
                    return towerType.ToString();
            }
        }
    }
}
