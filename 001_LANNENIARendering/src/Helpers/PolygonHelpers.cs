using System;

namespace LANNENIA.Rendering.Helpers;

/// <summary>
/// Pure polygon geometry utilities.
/// </summary>
public static class PolygonHelpers
{
    /// <summary>
    /// Compute the shell radius at a given azimuth, accounting for cross-sides.
    /// Returns circumRadius when crossSides is 0 or less (no shell).
    /// </summary>
    public static double GetShellRadiusAtAzimuth(double circumRadius, int crossSides,
                                                 double azimuth, double towerAzimuthRad)
    {
        // Also avoids dividing by zero sides below.
        if (crossSides <= 0)
            return circumRadius;

        // Sector angle per cross-side plane (in polygon frame)
        double sectorAngle = 2.0 * Math.PI / crossSides;

        // Offset azimuth within the current sector
        double rawOffset = ((azimuth % sectorAngle) + sectorAngle) % sectorAngle;
        double halfSector = sectorAngle / 2.0;

        // r(angle) = circumRadius * cos(halfSector) / cos(offsetFromPlane)
        return circumRadius * Math.Cos(halfSector) / Math.Cos(rawOffset - halfSector);
    }
}
