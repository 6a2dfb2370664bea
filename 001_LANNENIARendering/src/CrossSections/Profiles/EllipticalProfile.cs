using System;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.CrossSections.Profiles
{
    /// <summary>
    /// Represents an elliptical cross-section profile.
    /// </summary>
    public class EllipticalProfile : CrossSectionProfileBase
    {
        /// <summary>
        /// Gets the horizontal diameter H.
        /// </summary>
        public double DiameterH { get; }

        /// <summary>
        /// Gets the vertical diameter V.
        /// </summary>
        public double DiameterV { get; }

        /// <summary>
        /// Gets the horizontal radius (H/2).
        /// </summary>
        public double RadiusH => DiameterH / 2;

        /// <summary>
        /// Gets the vertical radius (V/2).
        /// </summary>
        public double RadiusV => DiameterV / 2;

        /// <summary>
        /// Number of vertex segments for ellipse discretization.
        /// </summary>
        public int Segments { get; }

        /// <summary>
        /// Creates a new Elliptical profile.
        /// </summary>
        public EllipticalProfile(Material material, UnitSystem units,
            double diameterH, double diameterV, int numberOfElements = 1, int segments = 24)
            : base(material, units, numberOfElements)
        {
            // Diameters are passed in separately, in native units, and converted here; unlike the
            // other profiles, material dimensions are not read.
            DiameterH = ToModelUnits(diameterH);
            DiameterV = ToModelUnits(diameterV);
            // Segments is not checked. Zero gives an empty outline, which produces walls with no
            // faces in the extruder.
            Segments = segments;
        }

        /// <summary>
        /// Gets the outline vertices of the elliptical cross-section in 2D (X, Y) in model units (meters).
        /// Generates ellipse points using parametric equations: X = RadiusH * cos(t), Y = RadiusV * sin(t).
        /// </summary>
        public override Point2D[] GetOutlineVertices()
        {
            return GenerateEllipseVertices(RadiusH, RadiusV, Segments);
        }

        /// <summary>
        /// Gets the centroid of the elliptical section in model units (meters).
        /// For elliptical sections, the centroid is at the origin (0, 0) due to symmetry.
        /// </summary>
        public override Point2D GetCentroid()
        {
            return new Point2D(0, 0);
        }

        /// <summary>
        /// Gets the bounding box dimensions in model units (meters).
        /// Width = H diameter, Height = V diameter.
        /// </summary>
        public override (double Width, double Height) GetBoundingBox() =>
            (DiameterH, DiameterV);

        /// <summary>
        /// Calculates section properties for an elliptical profile.
        /// Returns area, moments of inertia about centroid, radii of gyration, warping constant, and torsional constant.
        /// Uses standard ellipse formulas with Rx = RadiusH, Ry = RadiusV.
        /// </summary>
        public override SectionProperties CalculateSectionProperties()
        {
            double rx = RadiusH;  // Radius in X direction (horizontal)
            double ry = RadiusV;  // Radius in Y direction (vertical)

            // Area calculation: A = π * Rx * Ry
            double area = Math.PI * rx * ry;

            // Moment of inertia about centroid:
            // Ix (about X axis) = π * Rx * Ry³ / 4
            double ixx = Math.PI * rx * Math.Pow(ry, 3) / 4;

            // Iy (about Y axis) = π * Rx³ * Ry / 4
            double iyy = Math.PI * Math.Pow(rx, 3) * ry / 4;

            // Radius of gyration about X-axis: rx = sqrt(Ix/A)
            double rRadX = Math.Sqrt(ixx / area);

            // Radius of gyration about Y-axis: ry = sqrt(Iy/A)
            double rRadY = Math.Sqrt(iyy / area);

            // Warping constant Cw is zero for solid elliptical sections (by symmetry)
            double cw = 0;

            // Torsional constant for a solid ellipse with semi-axes a >= b: J = π a³ b³ / (a² + b²)
            double a = Math.Max(rx, ry);
            // The formula requires a ≥ b, so the semi-axes are sorted. Example: radii 2 and 1 give
            // J = π·8·1/5 ≈ 5.03.
            double b = Math.Min(rx, ry);
            double j = Math.PI * Math.Pow(a, 3) * Math.Pow(b, 3) / (Math.Pow(a, 2) + Math.Pow(b, 2));

            // Rx and Ry hold radii of gyration here, not the semi-axes bound to the locals rx and
            // ry above. For an ellipse these come to ry/2 and rx/2.
            return new SectionProperties(
                Area: area,
                Ixx: ixx,
                Iyy: iyy,
                Rx: rRadX,
                Ry: rRadY,
                Cw: cw,
                J: j);
        }

        /// <summary>
        /// Generates elliptical vertices using size parameters. Scaling is implicit in the ellipse dimensions.
        /// </summary>
        private static Point2D[] GenerateEllipseVertices(double radiusH, double radiusV, int segments = 24)
        {
            var vertices = new Point2D[segments];
            for (int i = 0; i < segments; i++)
            {
                // The points start at (radiusH, 0) and run counter-clockwise without repeating the
                // first point.
                double angle = 2 * Math.PI * i / segments;
                vertices[i] = new Point2D(
                    radiusH * Math.Cos(angle),
                    radiusV * Math.Sin(angle));
            }
            return vertices;
        }
    }
}
