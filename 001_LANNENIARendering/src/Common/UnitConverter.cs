using LANNENIA.Core.Enums;

namespace LANNENIA.Rendering.Common;

/// <summary>
/// Converts between display units and model units for 3D rendering.
/// </summary>
public static class UnitConverter
{
    public static double ToModelUnits(double value, UnitSystem units)
    {
        // Metric divides by 1000 and imperial by 12, so 6000 becomes 6.0 and 120 becomes 10.0.
        return units == UnitSystem.Metric ? value / 1000.0 : value / 12.0;
    }

    public static double FromModelUnits(double value, UnitSystem units)
    {
        // This is the inverse of ToModelUnits, so a round trip returns the input: 6.0 becomes 6000
        // in metric and 72 in imperial.
        return units == UnitSystem.Metric ? value * 1000.0 : value * 12.0;
    }

    public static string GetUnitAbbreviation(UnitSystem units, string imperial, string metric)
    {
        return units == UnitSystem.Metric ? metric : imperial;
    }

    /// <summary>
    /// Converts a guy attachment position for 3D rendering.
    /// Metric values are scaled by 1/1000; imperial values are returned unchanged.
    /// </summary>
    public static double GuyAttachToModelUnits(double value, UnitSystem units)
    {
        // Unlike ToModelUnits, imperial values are not divided by 12 here.
        return units == UnitSystem.Metric ? value / 1000.0 : value;
    }
}
