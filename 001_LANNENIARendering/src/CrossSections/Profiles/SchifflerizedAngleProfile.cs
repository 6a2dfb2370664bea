/*
 * Builds a ten-point angle outline that is mirrored about the Y axis. The leg lengths and
 * thickness come from the material, and the points are shifted so the middle of their span sits at
 * the origin. The bounding box is measured from these outline points. The section properties use
 * simple thin-leg formulas based only on the two leg lengths and the thickness. GenerateArc and
 * FindCircleCenter fit a circle through three points and sample an arc of it.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class SchifflerizedAngleProfile : CrossSectionProfileBase
{
    /// <summary>
    /// Angle in degrees that is added to the 45° leg direction and also used in the elbow-offset
    /// term.
    /// </summary>
    private const double SchifflerAngle = 15.0;

    public double LegA { get; }
    public double LegB { get; }
    public double Thickness { get; }

    public SchifflerizedAngleProfile(Material material, UnitSystem units, int numberOfElements = 1)
        : base(material, units, numberOfElements)
    {
        LegA = ToModelUnits(material.Width);
        // A missing height falls back to the width, giving equal legs. A missing flange thickness
        // falls back to the web thickness.
        LegB = material.Height > 0 ? ToModelUnits(material.Height) : ToModelUnits(material.Width);
        Thickness = material.FlangeThickness > 0 
            ? ToModelUnits(material.FlangeThickness) 
            : ToModelUnits(material.WebThickness);
    }

    public override Point2D[] GetOutlineVertices()
    {
        double a = LegA;
        double b = LegB;
        double t = Thickness;
        double schifflerAngle = SchifflerAngle;

        double toRad = Math.PI / 180.0;
        double theta = 45.0 * toRad;
        double baseLineAngle = (45.0 + schifflerAngle) * toRad;
        double radius = (schifflerAngle / 2.0) * toRad;
        double offsetAngle = (45.0 - (schifflerAngle / 2.0)) * toRad;

        double startX = 0;
        double startY = 0;

        // The first leg runs from the origin at 45°, measured from the negative X axis. The next
        // segment, of length b, continues at 45° + 15° = 60°. The thickness is then stepped off
        // perpendicular to that second segment to reach id0.
        double od1X = -a * Math.Cos(theta);
        double od1Y = a * Math.Sin(theta);
        double id1X = od1X - b * Math.Cos(baseLineAngle);
        double id1Y = od1Y + b * Math.Sin(baseLineAngle);
        double id0X = id1X + t * Math.Sin(baseLineAngle);
        double id0Y = id1Y + t * Math.Cos(baseLineAngle);

        // The inner elbow is offset from the outer corner od1 along the 45° - 7.5° = 37.5°
        // direction. The offset is t/cos(7.5°) plus a small term that shrinks as a + b grows.
        double innerRadiusVal = t / Math.Cos(radius) + (t * t * Math.Sin(schifflerAngle * toRad)) / (a + b);
        double elbowX = od1X + innerRadiusVal * Math.Cos(offsetAngle);
        double elbowY = od1Y + innerRadiusVal * Math.Sin(offsetAngle);

        // The thickness point at the apex sits straight above the origin at t/cos45° ≈ 1.414t. The
        // remaining points mirror the left side by negating X.
        double od0X = 0;
        double od0Y = t / Math.Cos(theta);
        double elbow3X = -elbowX;
        double elbow3Y = elbowY;
        double id7X = -id0X;
        double id7Y = id0Y;
        double id8X = -id1X;
        double id8Y = id1Y;
        double od2X = -od1X;
        double od2Y = od1Y;

        // Because the right side mirrors the left, xMax equals -xMin and centerX works out to 0.
        // Only the vertical shift, half the height from 0 up to the top thickness point, actually
        // moves the points.
        double xMin = Math.Min(id1X, id0X);
        double xMax = Math.Max(id8X, id7X);
        double yMin = startY;
        double yMax = Math.Max(id0Y, id7Y);
        
        double centerX = (xMin + xMax) / 2;
        double centerY = (yMin + yMax) / 2;

        return new[]
        {
            new Point2D(startX - centerX, startY - centerY),
            new Point2D(od1X - centerX, od1Y - centerY),
            new Point2D(id1X - centerX, id1Y - centerY),
            new Point2D(id0X - centerX, id0Y - centerY),
            new Point2D(elbowX - centerX, elbowY - centerY),
            new Point2D(od0X - centerX, od0Y - centerY),
            new Point2D(elbow3X - centerX, elbow3Y - centerY),
            new Point2D(id7X - centerX, id7Y - centerY),
            new Point2D(id8X - centerX, id8Y - centerY),
            new Point2D(od2X - centerX, od2Y - centerY)
        };
    }

    /// <summary>
    /// Samples segments + 1 points along the circle through p1, pMid and p2. The angles are
    /// unwrapped so the sweep from p1 to p2 passes through pMid. When pMid falls outside that
    /// sweep, the start moves one full turn and the ends swap, so the points then run from p2 to
    /// p1.
    /// </summary>
    private Point2D[] GenerateArc(Point2D p1, Point2D p2, Point2D pMid, int segments)
    {
        var center = FindCircleCenter(p1, p2, pMid);
        double radius = Math.Sqrt(Math.Pow(p1.X - center.X, 2) + Math.Pow(p1.Y - center.Y, 2));
        
        double startAngle = Math.Atan2(p1.Y - center.Y, p1.X - center.X);
        double endAngle = Math.Atan2(p2.Y - center.Y, p2.X - center.X);
        double midAngle = Math.Atan2(pMid.Y - center.Y, pMid.X - center.X);
        
        if (endAngle < startAngle) endAngle += 2 * Math.PI;
        if (midAngle < startAngle) midAngle += 2 * Math.PI;
        if (midAngle > endAngle)
        {
            startAngle += 2 * Math.PI;
            var temp = startAngle;
            startAngle = endAngle;
            endAngle = temp;
        }
        
        var points = new Point2D[segments + 1];
        for (int i = 0; i <= segments; i++)
        {
            double t = (double)i / segments;
            double angle = startAngle + t * (endAngle - startAngle);
            points[i] = new Point2D(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
        }
        
        return points;
    }

    /// <summary>
    /// Finds the circumcentre with the standard determinant formula. Nearly collinear points (|d|
    /// &lt; 1e-10) fall back to the midpoint of p1 and p2.
    /// </summary>
    private Point2D FindCircleCenter(Point2D p1, Point2D p2, Point2D p3)
    {
        double ax = p1.X, ay = p1.Y;
        double bx = p2.X, by = p2.Y;
        double cx = p3.X, cy = p3.Y;
        
        double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
        if (Math.Abs(d) < 1e-10)
        {
            return new Point2D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }
        
        double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
        double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
        
        return new Point2D(ux, uy);
    }

    public override Point2D GetCentroid() => new(0, 0);

    /// <summary>
    /// The box is measured from the actual outline because the inclined legs make the leg lengths a
    /// poor guide to its size.
    /// </summary>
    public override (double Width, double Height) GetBoundingBox()
    {
        var verts = GetOutlineVertices();
        double xMin = verts.Min(v => v.X);
        double xMax = verts.Max(v => v.X);
        double yMin = verts.Min(v => v.Y);
        double yMax = verts.Max(v => v.Y);
        return (xMax - xMin, yMax - yMin);
    }

    public override SectionProperties CalculateSectionProperties()
    {
        // Treats the angle as one thin strip of length a + b - t, with the corner overlap counted
        // once. The same inertia and radius are used for both axes. For a = b = 4 and t = 0.5,
        // area = 3.75, Ix = 3.75·16/12 = 5 and J = 7.5·0.125/3 = 0.3125.
        double area = (LegA + LegB - Thickness) * Thickness;
        double ix = area * Math.Pow(Math.Max(LegA, LegB), 2) / 12;
        double rx = Math.Sqrt(ix / area);
        double j = (LegA + LegB - Thickness) * Math.Pow(Thickness, 3) / 3;
        
        return new SectionProperties(area, ix, ix, rx, rx, 0, j);
    }
}
