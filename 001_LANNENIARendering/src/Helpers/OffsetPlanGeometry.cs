using System;
using System.Windows;
using LANNENIA.Common;

namespace LANNENIA.Rendering.Helpers;

/// <summary>
/// Geometry helper for the user-defined offset plan view.
/// Computes perpendicular distances from the nearest face to the selected point,
/// projects the point onto that face, and locates it relative to the face's legs.
/// </summary>
public class OffsetPlanGeometry
{
    /// <summary>Leg XY positions in world space (from tower centre).</summary>
    public Point[] LegPositions { get; set; } = Array.Empty<Point>();

    /// <summary>Face outward normal azimuths in degrees (CW from north).</summary>
    public double[] FaceAzimuths { get; set; } = Array.Empty<double>();

    /// <summary>Leg azimuths in degrees (CW from north).</summary>
    public double[] LegAzimuths { get; set; } = Array.Empty<double>();

    /// <summary>Number of legs.</summary>
    public int NumLegs { get; set; }

    /// <summary>Tower face width.</summary>
    public double FaceWidth { get; set; }

    /// <summary>Tower azimuth in degrees (CW from north).</summary>
    public float TowerAzimuth { get; set; }

    /// <summary>Tower type: 0=Triangular, 1=Square.</summary>
    public int TowerType { get; set; }

    /// <summary>
    /// Build the geometry helper for a tower.
    /// </summary>
    public static OffsetPlanGeometry Create(int numLegs, double faceWidth, float towerAzimuth, int towerType)
    {
        // Arrays are sized by numLegs, but the branches below fill exactly 3 or 4 entries; any
        // count other than 3 takes the square branch.
        var helper = new OffsetPlanGeometry
        {
            NumLegs = numLegs,
            FaceWidth = faceWidth,
            TowerAzimuth = towerAzimuth,
            TowerType = towerType,
            LegPositions = new Point[numLegs],
            LegAzimuths = new double[numLegs],
            FaceAzimuths = new double[numLegs]
        };

        // Azimuths are clockwise from north, so X uses Sin and Y uses Cos throughout this class.
        if (numLegs == 3)
        {
            // Triangle layout: vertex at 0°, rotated by tower azimuth
            double circumRadius = faceWidth / Math.Sqrt(3.0);
            // Circumradius of an equilateral triangle is side / sqrt(3); e.g. face width 3 gives
            // about 1.732.
            for (int i = 0; i < 3; i++)
            {
                double legAzDeg = i * 120.0 + towerAzimuth;
                // A single subtraction keeps the value in [0, 360) only while towerAzimuth is in
                // [0, 360); it does not reduce larger or negative values.
                if (legAzDeg >= 360) legAzDeg -= 360;
                helper.LegAzimuths[i] = legAzDeg;

                double legAzRad = legAzDeg * Math.PI / 180.0;
                helper.LegPositions[i] = new Point(
                    circumRadius * Math.Sin(legAzRad),
                    circumRadius * Math.Cos(legAzRad));

                // 3 faces at edge midpoints
                double faceAzDeg = (i * 2 + 1) * 60.0 + towerAzimuth;
                if (faceAzDeg >= 360) faceAzDeg -= 360;
                helper.FaceAzimuths[i] = faceAzDeg;
            }
        }
        else
        {
            // Square layout
            double halfW = faceWidth / 2.0;
            for (int i = 0; i < 4; i++)
            {
                // Square legs sit on the diagonals at 45, 135, 225 and 315 degrees plus tower
                // azimuth.
                double legAzDeg = 45.0 + i * 90.0 + towerAzimuth;
                if (legAzDeg >= 360) legAzDeg -= 360;
                helper.LegAzimuths[i] = legAzDeg;

                double legAzRad = legAzDeg * Math.PI / 180.0;
                // Half the diagonal, halfW * sqrt(2); e.g. face width 4 gives about 2.828.
                double radDist = Math.Sqrt(halfW * halfW + halfW * halfW);
                helper.LegPositions[i] = new Point(
                    radDist * Math.Sin(legAzRad),
                    radDist * Math.Cos(legAzRad));

                // Face i lies between leg i and leg i + 1
                double faceAzDeg = 90.0 + i * 90.0 + towerAzimuth;
                if (faceAzDeg >= 360) faceAzDeg -= 360;
                helper.FaceAzimuths[i] = faceAzDeg;
            }
        }

        return helper;
    }

    /// <summary>
    /// Given a world XY position, compute the nearest face,
    /// the perpendicular distance from it, the leg of that face the point
    /// is closer to, and the position projected onto the face.
    /// </summary>
    /// <returns>
    /// Tuple: (nearestFaceIndex, distToFace, snapLegIndex, axialDistToLeg,
    ///         faceAzimuthDeg, legAzimuthDeg, projectedWorldXY, snapLegPos)
    /// </returns>
    public (int nearestFaceIdx, double distToFace,
            int nearestLegIdx, double distToLeg,
            double faceAzDeg, double legAzDeg,
            Point projectedWorldPos,
            Point legWorldPos) FindNearestFaceAndLeg(Point worldPos)
    {
        // Azimuth of the selected point from tower centre (CW from north)
        double dx = worldPos.X;
        double dy = worldPos.Y;
        // Atan2(x, y) rather than Atan2(y, x) gives the angle clockwise from north; the result
        // lies in (-180, 180] degrees and is shifted into [0, 360).
        double pointAzRad = Math.Atan2(dx, dy);
        double pointAzDeg = pointAzRad * 180.0 / Math.PI;
        if (pointAzDeg < 0) pointAzDeg += 360;

        // --- Find nearest face by azimuth ---
        int nearestFace = 0;
        double minDAngle = double.MaxValue;
        for (int i = 0; i < NumLegs; i++)
        {
            // Angular difference is wrapped so 350 and 10 degrees count as 20 apart. On a tie the
            // lower face index wins.
            double da = Math.Abs(pointAzDeg - FaceAzimuths[i]);
            if (da > 180.0) da = 360.0 - da;
            if (da < minDAngle)
            {
                minDAngle = da;
                nearestFace = i;
            }
        }

        // Determine face normal direction (pointing outward)
        int f0 = nearestFace;
        // Face i spans leg i to leg (i + 1) mod n, which matches the face azimuth layout built in
        // Create.
        int f1 = (nearestFace + 1) % NumLegs;
        Point v0 = LegPositions[f0];
        Point v1 = LegPositions[f1];

        // Face edge direction in 2D
        var edge = new Vector(v1.X - v0.X, v1.Y - v0.Y);
        double edgeLen = edge.Length;
        // Guards against division by zero when the two legs coincide, e.g. face width 0.
        if (edgeLen < 1e-10) edgeLen = 1.0;
        var unitEdge = edge / edgeLen;

        // Outward normal: perpendicular to edge, pointing away from centre
        var normal = new Vector(unitEdge.Y, -unitEdge.X);
        // Ensure it points outward: dot with (Math.Sin(faceAz), Math.Cos(faceAz))
        double faceAzRad = FaceAzimuths[nearestFace] * Math.PI / 180.0;
        var outward = new Vector(Math.Sin(faceAzRad), Math.Cos(faceAzRad));
        // The sign of the perpendicular depends on leg winding order, so it is flipped to agree
        // with the face's stored azimuth.
        if (Vector.Multiply(normal, outward) < 0)
            normal = -normal;

        // Perpendicular distance from point to face midpoint, along outward normal
        var midpoint = new Point((v0.X + v1.X) / 2.0, (v0.Y + v1.Y) / 2.0);
        var toPoint = new Vector(worldPos.X - midpoint.X, worldPos.Y - midpoint.Y);
        // Positive outside the face and negative inside. Since the midpoint and v0 both lie on the
        // face line, this equals distToLeg.
        double distToFace = Vector.Multiply(toPoint, normal);

        // Distance from point to the face's first leg along outward normal
        var toLeg = new Vector(worldPos.X - v0.X,
                               worldPos.Y - v0.Y);
        double distToLeg = Vector.Multiply(toLeg, normal);

        // Projected world position: shift along the outward normal onto the face line.
        var projectedWorldPos = new Point(
            worldPos.X - normal.X * distToLeg,
            worldPos.Y - normal.Y * distToLeg);

        // --- Position along the face edge ---
        // Vector from LegA to projected point
        var toProjected = new Vector(projectedWorldPos.X - v0.X, projectedWorldPos.Y - v0.Y);
        // dot with edge unit = distance from v0 along edge (positive toward v1)
        double axialFromV0 = Vector.Multiply(toProjected, unitEdge);
        // Distance from point to v1 (the other leg)
        double axialToV1 = -(edgeLen - axialFromV0); // negative of distance to v1

        // Snap to whichever leg the point is closer to along the face
        int snapLeg;
        double snapAxialDist;
        Point snapLegPos;
        // Ties snap to the first leg. The returned offset is negated for v0, so a point between
        // the legs gives a negative value for either leg.
        if (Math.Abs(axialFromV0) <= Math.Abs(axialToV1))
        {
            snapLeg = f0;
            snapAxialDist = -axialFromV0;
            snapLegPos = v0;
        }
        else
        {
            snapLeg = f1;
            snapAxialDist = axialToV1;
            snapLegPos = v1;
        }

        // Position of point on face edge line (for comparison line)
        Point onFacePos = projectedWorldPos;

        return (nearestFace, distToFace,
                snapLeg, snapAxialDist,
                FaceAzimuths[nearestFace], LegAzimuths[snapLeg],
                onFacePos,
                snapLegPos);
    }
}
