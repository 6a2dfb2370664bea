using System;

namespace LANNENIA.Rendering.Common
{
    /// <summary>
    /// Static class for calculating cross-sectional geometry of structure members
    /// </summary>
    public static class CrossSectionCalcs
    {
        /// <summary>
        /// This returns the distance from the centre to the polygon edge along an azimuth, measured
        /// in degrees. Example: a square with side 2 gives an apothem of 1, and at 45° from a face
        /// normal the distance is 1/cos45 ≈ 1.414.
        /// </summary>
        public static double DistanceToRegularPolygon(double sideLength, int vertices, double azimuthDeg, double offsetDeg)
        {
            // Fewer than three vertices is treated as a circle with diameter equal to sideLength.
            if (vertices < 3)
                return sideLength / 2; // fallback for round or weird poly

            double r = sideLength / (2 * Math.Tan(Math.PI / vertices));
            double anglePerFace = 360.0 / vertices;
            double faceOffset = offsetDeg + anglePerFace / 2.0;

            // Normalize azimuth into the first face window
            double adjustedAz = ((azimuthDeg - faceOffset + (anglePerFace / 2.0)) % anglePerFace + anglePerFace) % anglePerFace - (anglePerFace / 2.0);

            // Convert to radians
            double azRad = adjustedAz * Math.PI / 180.0;

            return r / Math.Cos(azRad);
        }
    }
}
