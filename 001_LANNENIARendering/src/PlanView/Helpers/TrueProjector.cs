using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Common;
using LANNENIA.Rendering.CrossSections;
using LANNENIA.Rendering.PlanView.Shapes;
using Color = System.Windows.Media.Color;

namespace LANNENIA.Rendering.PlanView.Helpers;

/// <summary>
/// Projects 3D object data using its cross-section profile (for rotation-aware projection).
/// </summary>
public class TrueProjector
{
    private readonly Core.Enums.UnitSystem _units;

    public TrueProjector(Core.Enums.UnitSystem units)
    {
        _units = units;
    }

    public List<IPlanViewShape> ProjectMembers(
        IEnumerable<MemberData> members,
        Color fillColor,
        bool isHighlighted = true)
    {
        var shapes = new List<IPlanViewShape>();

        foreach (var member in members)
        {
            var shape = ProjectMember(member, fillColor, isHighlighted);
            if (shape != null)
                shapes.Add(shape);
        }

        return shapes;
    }

    public IPlanViewShape ProjectMember(MemberData member, Color fillColor, bool isHighlighted = true)
    {
        // Members without material are skipped entirely, and ProjectMembers drops the null, so
        // they never reach the fallback rectangle.
        if (member.Material == null)
            return null;

        try
        {
            // Generate cross-section vertices in local 3D space
            var crossSection = CrossSectionFactory.Create(member, _units, 1);
            Point2D[] localVertices = crossSection.GetOutlineVertices();

            if (localVertices == null || localVertices.Length < 3)
                return null;

            // Get member axis and orientation
            Point3D startPt = member.StartPoint;
            Point3D endPt = member.EndPoint;
            Vector3D memberAxis = new Vector3D(
                endPt.X - startPt.X,
                endPt.Y - startPt.Y,
                endPt.Z - startPt.Z
            );

            // An axis shorter than 0.0001 cannot be normalized into a usable direction, so the
            // profile is drawn flat at the start point instead.
            if (memberAxis.Length < 0.0001)
            {
                // Zero-length member, just project cross-section at point
                return ProjectZeroLengthMember(member, localVertices, fillColor, isHighlighted);
            }

            // The axis is normalized here so the dot-product threshold in BuildRotationMatrix
            // compares against a cosine.
            memberAxis.Normalize();

            // Get roll rotation if any
            double rollDegrees = -member.Rotation;

            // Build rotation matrix: rotate local Z-axis to align with member direction
            Matrix3D rotationMatrix = BuildRotationMatrix(memberAxis, rollDegrees);

            // Transform cross-section vertices to 3D world space
            Point3D[] worldVertices1 = TransformProfileTo3D(localVertices, startPt, rotationMatrix);
            // The same rotation is used at both ends, so vertex i at the start corresponds to
            // vertex i at the end; BuildExtrudedOutline depends on that pairing.
            Point3D[] worldVertices2 = TransformProfileTo3D(localVertices, endPt, rotationMatrix);

            // Project to XY plane (plan view)
            Point[] projected1 = ProjectToXY(worldVertices1);
            Point[] projected2 = ProjectToXY(worldVertices2);

            // Build extruded outline line segments
            var extrudedOutline = BuildExtrudedOutline(projected1, projected2);

            // Create outline shape (no filled polygon)
            return CreateOutlineShape(extrudedOutline, member.SourceObject, fillColor, isHighlighted);
        }
        catch
        {
            // Any failure in the profile or transform steps falls back to a plain rectangle along
            // the member's plan footprint.
            return FallbackProjection(member, fillColor, isHighlighted);
        }
    }

    /// <summary>
    /// Builds the extruded outline: start profile edges + end profile edges + connecting lines for each vertex.
    /// </summary>
    private List<Point[]> BuildExtrudedOutline(Point[] startVertices, Point[] endVertices)
    {
        var lines = new List<Point[]>();
        // With n profile vertices this returns 3n segments, e.g. a 4-point box gives 4 start
        // edges, 4 end edges and 4 connectors; both arrays must have the same length.
        int n = startVertices.Length;

        // Line for each start vertex to next start vertex (start profile edges)
        for (int i = 0; i < n; i++)
        {
            // The modulo wraps the last vertex back to vertex 0 to close the ring.
            int nextI = (i + 1) % n;
            lines.Add(new[] { startVertices[i], startVertices[nextI] }); // Start profile edge
        }

        // Line for each end vertex to next end vertex (end profile edges)
        for (int i = 0; i < n; i++)
        {
            int nextI = (i + 1) % n;
            lines.Add(new[] { endVertices[i], endVertices[nextI] }); // End profile edge
        }

        // Connecting lines between corresponding vertices (extrusion lines)
        for (int i = 0; i < n; i++)
        {
            lines.Add(new[] { startVertices[i], endVertices[i] }); // Vertical/extrusion lines
        }

        return lines;
    }

    /// <summary>
    /// Creates an outline shape (line segments) instead of a filled polygon.
    /// </summary>
    private IPlanViewShape CreateOutlineShape(List<Point[]> lines, object sourceObject, Color fillColor, bool isHighlighted)
    {
        // Build GeometryGroup from all line segments
        var geometryGroup = new GeometryGroup();
        foreach (var line in lines)
        {
            var lineGeom = new LineGeometry(line[0], line[1]);
            geometryGroup.Children.Add(lineGeom);
        }

        // Stroke-only shape: the member colour goes to the stroke and the fill is transparent,
        // because the segments do not form one closed area.
        var shape = new ProfileShape
        {
            Position = new Point(0, 0),
            Rotation = 0,
            ProfileGeometry = geometryGroup,
            Material = null,
            FillColor = Colors.Transparent,
            StrokeColor = fillColor,
            StrokeThickness = 0.01,
            IsHighlighted = isHighlighted,
            SourceObject = sourceObject
        };
        shape.SetCategory(PlanViewCategory.Appurtenance);

        return shape;
    }

    /// <summary>
    /// Build a rotation matrix to align local Z-axis with member direction, with optional roll.
    /// </summary>
    private Matrix3D BuildRotationMatrix(Vector3D memberAxis, double rollDegrees)
    {
        // Normalize member axis (new Z direction)
        Vector3D newZ = memberAxis;
        newZ.Normalize();

        // Original Z is (0, 0, 1) - local axis
        Vector3D origZ = new Vector3D(0, 0, 1);

        // Check if already aligned
        double dot = Vector3D.DotProduct(newZ, origZ);

        Vector3D newX, newY;
        // When the member is within about 2.6 degrees of vertical the cross product with Z is near
        // zero and cannot be normalized, so the identity axes are used.
        if (Math.Abs(dot) > 0.999)
        {
            // Already aligned or opposite
            newX = new Vector3D(1, 0, 0);
            newY = new Vector3D(0, 1, 0);
        }
        else
        {
            // Create perpendicular vectors
            // Cross product of new Z with original Z gives perpendicular X
            newX = Vector3D.CrossProduct(newZ, origZ);
            // newX is horizontal, since it is perpendicular to world Z, which keeps the profile's
            // local X level for inclined members.
            newX.Normalize();

            // Y is perpendicular to both
            newY = Vector3D.CrossProduct(newX, newZ);
            newY.Normalize();
        }

        // Build base matrix from transformed axes
        Matrix3D matrix = new Matrix3D(
            newX.X, newX.Y, newX.Z, 0,
            newY.X, newY.Y, newY.Z, 0,
            newZ.X, newZ.Y, newZ.Z, 0,
            0, 0, 0, 1
        );

        // Apply roll rotation around the new Z-axis (member axis) if needed
        if (Math.Abs(rollDegrees) > 0.001)
        {
            var rollMatrix = new RotateTransform3D(new AxisAngleRotation3D(newZ, rollDegrees)).Value;
            // WPF multiplies row vectors, so this order applies the base orientation first and
            // then the roll about the world-space member axis.
            matrix = Matrix3D.Multiply(matrix, rollMatrix);
        }

        return matrix;
    }
    /// <summary>
    /// Transform cross-section vertices from local 3D to world 3D.
    /// </summary>
    private Point3D[] TransformProfileTo3D(Point2D[] profileVertices, Point3D origin, Matrix3D rotation)
    {
        Point3D[] worldVertices = new Point3D[profileVertices.Length];
        for (int i = 0; i < profileVertices.Length; i++)
        {
            // Profile vertex is (X, Y) in local 3D space at Z=0
            var localPt = new Point3D(profileVertices[i].X, profileVertices[i].Y, 0);
            // Transform to world space
            var worldPt = rotation.Transform(localPt);
            // Add origin offset
            worldVertices[i] = new Point3D(origin.X + worldPt.X, origin.Y + worldPt.Y, origin.Z + worldPt.Z);
        }
        return worldVertices;
    }

    /// <summary>
    /// Project 3D points to XY plane (plan view = top-down).
    /// </summary>
    private Point[] ProjectToXY(Point3D[] points3D)
    {
        Point[] points2D = new Point[points3D.Length];
        for (int i = 0; i < points3D.Length; i++)
        {
            // Plan view: X stays X, Y stays Y (Z is ignored)
            points2D[i] = new Point(points3D[i].X, points3D[i].Y);
        }
        return points2D;
    }

    /// <summary>
    /// Compute convex hull using Graham scan algorithm.
    /// </summary>
    private List<Point> ComputeConvexHull(List<Point> points)
    {
        // With fewer than three points the input list itself is returned, not a copy.
        if (points.Count < 3)
            return points;

        int minIdx = 0;
        for (int i = 1; i < points.Count; i++)
        {
            // Pivot is the lowest Y, ties broken by lowest X, so every other point lies at an
            // angle between 0 and 180 degrees from it.
            if (points[i].Y < points[minIdx].Y || (points[i].Y == points[minIdx].Y && points[i].X < points[minIdx].X))
                minIdx = i;
        }

        Point pivot = points[minIdx];

        var sorted = points
            .Where((p, idx) => idx != minIdx)
            .OrderBy(p => Math.Atan2(p.Y - pivot.Y, p.X - pivot.X))
            .ThenBy(p => Distance(pivot, p))
            .ToList();

        var hull = new List<Point> { pivot };

        foreach (var pt in sorted)
        {
            // Non-left turns, including collinear ones (cross product <= 0), are removed so the
            // hull stays strictly counter-clockwise.
            while (hull.Count > 1 && CrossProduct(hull[hull.Count - 2], hull[hull.Count - 1], pt) <= 0)
                hull.RemoveAt(hull.Count - 1);

            hull.Add(pt);
        }

        return hull;
    }

    private double CrossProduct(Point o, Point a, Point b)
    {
        // Positive when o, a, b turn counter-clockwise, zero when collinear.
        return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
    }

    private double Distance(Point a, Point b)
    {
        double dx = b.X - a.X;
        double dy = b.Y - a.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    private IPlanViewShape CreatePolygonShape(List<Point> outline, object sourceObject, Color fillColor, bool isHighlighted)
    {
        // outline must be non-empty; an empty list throws on outline[0].
        PathFigure pathFigure = new PathFigure
        {
            StartPoint = outline[0],
            IsClosed = true,
            IsFilled = true
        };

        for (int i = 1; i < outline.Count; i++)
            pathFigure.Segments.Add(new LineSegment(outline[i], true));

        PathGeometry geometry = new PathGeometry();
        geometry.Figures.Add(pathFigure);

        var shape = new ProfileShape
        {
            Position = new Point(0, 0),
            Rotation = 0,
            ProfileGeometry = geometry,
            Material = null,
            FillColor = fillColor,
            StrokeColor = Colors.Black,
            StrokeThickness = 0.003,
            IsHighlighted = isHighlighted,
            SourceObject = sourceObject
        };
        shape.SetCategory(PlanViewCategory.Appurtenance);

        return shape;
    }

    private IPlanViewShape ProjectZeroLengthMember(
        MemberData member,
        Point2D[] profileVertices,
        Color fillColor,
        bool isHighlighted)
    {
        var geometry = ProfileToGeometryConverter.ConvertToPathGeometry(profileVertices);
        // Vertices stay local and Position carries the plan offset, unlike the extruded path,
        // which uses world coordinates and a zero position.
        Point position = new Point(member.StartPoint.X, member.StartPoint.Y);

        var shape = new ProfileShape
        {
            Position = position,
            Rotation = 0,
            ProfileGeometry = geometry,
            Material = member.Material,
            FillColor = fillColor,
            StrokeColor = Colors.Black,
            StrokeThickness = 0.003,
            IsHighlighted = isHighlighted,
            SourceObject = member.SourceObject
        };
        shape.SetCategory(PlanViewCategory.Appurtenance);

        return shape;
    }

    private IPlanViewShape FallbackProjection(MemberData member, Color fillColor, bool isHighlighted)
    {
        Point startPoint = new Point(member.StartPoint.X, member.StartPoint.Y);
        Point endPoint = new Point(member.EndPoint.X, member.EndPoint.Y);

        double centerX = (startPoint.X + endPoint.X) / 2;
        double centerY = (startPoint.Y + endPoint.Y) / 2;

        double dx = endPoint.X - startPoint.X;
        double dy = endPoint.Y - startPoint.Y;
        double length = Math.Sqrt(dx * dx + dy * dy);
        // A member shorter than 0.01 in plan, such as a vertical one, gets a nominal length of 0.1
        // so the rectangle stays visible.
        if (length < 0.01) length = 0.1;

        double width = 0.05;
        if (member.Material != null)
        {
            // Only the material width is used here; height is ignored.
            width = UnitConverter.ToModelUnits(member.Material.Width, _units);
        }

        // Plan angle in degrees from the X axis, e.g. dx 1, dy 1 gives 45.
        double rotation = Math.Atan2(dy, dx) * 180.0 / Math.PI;

        var shape = new RectangleShape
        {
            Center = new Point(centerX, centerY),
            Width = length,
            Height = width,
            Rotation = rotation,
            FillColor = fillColor,
            StrokeColor = Colors.Black,
            StrokeThickness = 0.003,
            IsHighlighted = isHighlighted,
            SourceObject = member.SourceObject
        };
        shape.SetCategory(PlanViewCategory.Appurtenance);

        return shape;
    }
}
