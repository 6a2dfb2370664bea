using System.Windows;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Common;
using LANNENIA.Rendering.CrossSections;

namespace LANNENIA.Rendering.PlanView.Helpers;

/// <summary>
/// Converts 3D cross section profiles to 2D PathGeometry for plan view rendering.
/// </summary>
public static class ProfileToGeometryConverter
{
    /// <summary>
    /// Gets the projected profile geometry for a 3D member.
    /// </summary>
    /// <param name="member">The member data containing material profile.</param>
    /// <param name="units">The unit system for conversion.</param>
    /// <returns>PathGeometry representing the 2D outline.</returns>
    public static PathGeometry GetProfileGeometry(MemberData member, UnitSystem units)
    {
        // Any exception from building or reading the cross-section is swallowed, so this method
        // never throws for a bad profile; callers always get a shape, either the real outline or
        // the square fallback.
        try
        {
            var crossSection = CrossSectionFactory.Create(member, units, 1);
            Point2D[] vertices = crossSection.GetOutlineVertices();
            return ConvertToPathGeometry(vertices);
        }
        catch
        {
            return CreateFallbackGeometry(member, units);
        }
    }

    /// <summary>
    /// Gets the rotated profile geometry for a 3D member.
    /// </summary>
    /// <param name="member">The member data containing material profile and rotation.</param>
    /// <param name="units">The unit system for conversion.</param>
    /// <param name="rotationDegrees">Additional rotation in degrees.</param>
    /// <returns>PathGeometry representing the rotated 2D outline.</returns>
    public static PathGeometry GetRotatedProfileGeometry(MemberData member, UnitSystem units, double rotationDegrees)
    {
        try
        {
            var crossSection = CrossSectionFactory.Create(member, units, 1);
            Point2D[] vertices = crossSection.GetRotatedVertices(rotationDegrees);
            return ConvertToPathGeometry(vertices);
        }
        catch
        {
            return CreateFallbackGeometry(member, units);
        }
    }

    /// <summary>
    /// Converts an array of points to a PathGeometry.
    /// </summary>
    public static PathGeometry ConvertToPathGeometry(Point2D[] vertices)
    {
        // A closed filled figure needs at least three points; null or fewer than three yields an
        // empty geometry rather than a degenerate figure.
        if (vertices == null || vertices.Length < 3)
            return new PathGeometry();

        // The first vertex becomes the start point and each later vertex adds a line; IsClosed
        // adds the closing edge back to vertex 0, so the vertices must not repeat the first point
        // at the end.
        PathFigure pathFigure = new PathFigure
        {
            StartPoint = new Point(vertices[0].X, vertices[0].Y),
            IsClosed = true,
            IsFilled = true
        };

        for (int i = 1; i < vertices.Length; i++)
        {
            pathFigure.Segments.Add(new LineSegment(new Point(vertices[i].X, vertices[i].Y), true));
        }

        PathGeometry geometry = new PathGeometry();
        geometry.Figures.Add(pathFigure);
        return geometry;
    }

    private static PathGeometry CreateFallbackGeometry(MemberData member, UnitSystem units)
    {
        // The default fallback size applies only when the member has no material.
        double size = 0.05;

        if (member.Material != null)
        {
            double w = member.Material.Width;
            // A zero or negative height is treated as a square section of the width, e.g. Width
            // 0.1 with Height 0 gives a 0.1 square before unit conversion.
            double h = member.Material.Height > 0 ? member.Material.Height : w;
            size = Math.Max(w, h);
            size = UnitConverter.ToModelUnits(size, units);
        }

        // Create as RectangleGeometry then flatten to PathGeometry for transformation support
        var rectGeom = new RectangleGeometry(new Rect(-size / 2, -size / 2, size, size));
        // The rectangle is centred on the origin, e.g. size 0.2 spans -0.1 to 0.1 on both axes, so
        // it lines up with the profile outlines the other paths return.
        return rectGeom.GetFlattenedPathGeometry();
    }
}
