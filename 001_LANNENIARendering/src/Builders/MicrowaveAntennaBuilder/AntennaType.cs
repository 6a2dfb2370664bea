/*
 * Three antenna kinds, declared in the microwave antenna builder namespace: HP, SD and GRID.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder
{
    public enum AntennaType
    {
        HP,
        SD,
        GRID
    }
}
