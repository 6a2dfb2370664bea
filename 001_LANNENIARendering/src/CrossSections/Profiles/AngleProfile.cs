using System;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.CrossSections.Profiles
{
    /// <summary>
    /// Represents an L-shaped angle profile.
    /// </summary>
    public class AngleProfile : CrossSectionProfileBase
    {
        /// <summary>
        /// Gets the horizontal leg width in model units (meters).
        /// </summary>
        public double HorizontalLeg { get; }

        /// <summary>
        /// Gets the vertical leg height in model units (meters).
        /// </summary>
        public double VerticalLeg { get; }

        /// <summary>
        /// Gets the thickness of each leg in model units (meters).
        /// </summary>
        public double Thickness { get; }

        /// <summary>
        /// Creates a new Angle profile.
        /// </summary>
        public AngleProfile(Material material, UnitSystem units, int numberOfElements = 1)
            : base(material, units, numberOfElements)
        {
            // Convert material native dimensions to model units (meters)
            HorizontalLeg = ToModelUnits(material.Width);             // Width in material
            // A zero or negative Height is treated as an equal-leg angle, so the vertical leg
            // takes the Width.
            VerticalLeg = material.Height > 0 ? ToModelUnits(material.Height) : ToModelUnits(material.Width);
            // The FlangeThickness field wins whenever it is positive; WebThickness is only the
            // fallback.
            Thickness = material.FlangeThickness > 0
                ? ToModelUnits(material.FlangeThickness)
                : ToModelUnits(material.WebThickness);
        }

        /// <summary>
        /// Gets the outline vertices of the angle cross-section in 2D (X, Y) in model units (meters).
        /// Generates L-shape geometry from HorizontalLeg, VerticalLeg, and Thickness.
        /// </summary>
        public override Point2D[] GetOutlineVertices()
        {
            // These values are already in meters, converted in the constructor, so no further
            // conversion happens here.
            double hLeg = HorizontalLeg, vLeg = VerticalLeg, thk = Thickness;

            // Doubled angles: two back-to-back L outlines mirrored about the Y axis,
            // each offset from it by the leg thickness.
            if (NumberOfElements > 1)
            {
                // Each arm starts one thickness away from the Y axis, leaving a gap of 2·thk
                // between the backs. The outline is a single polyline: both arms run
                // counter-clockwise, like the single angle, and are joined along the bottom edge.
                double segLen = thk;
                return new[]
                {
                    // Left arm (-X direction)
                    new Point2D(-segLen, -vLeg/2),
                    new Point2D(-segLen,  vLeg/2),
                    new Point2D(-(segLen+hLeg), vLeg/2),
                    new Point2D(-(segLen+hLeg), vLeg/2-thk),
                    new Point2D(-(segLen+thk), vLeg/2-thk),
                    new Point2D(-(segLen+thk), -vLeg/2),
                    new Point2D(-segLen, -vLeg/2),

                    // Right arm (+X direction)
                    new Point2D(segLen, -vLeg/2),
                    new Point2D(segLen+thk, -vLeg/2),
                    new Point2D(segLen+thk, vLeg/2-thk),
                    new Point2D(segLen+hLeg, vLeg/2-thk),
                    new Point2D(segLen+hLeg, vLeg/2),
                    new Point2D(segLen,  vLeg/2),
                    new Point2D(segLen, -vLeg/2),

                    new Point2D(-segLen, -vLeg/2) // Close left arm
                };
            }

            // Single angle: L-shape with horizontal leg at the top, vertical leg
            // on the right, corner at (horizontalLeg/2, verticalLeg/2).
            return new[]
            {
                new Point2D(hLeg / 2, -vLeg / 2),   // Start from bottom
                new Point2D(hLeg / 2, vLeg / 2),    // Total height
                new Point2D(-hLeg / 2, vLeg / 2),   // Total width
                new Point2D(-hLeg / 2, vLeg / 2 - thk),  // Right edge of horizontal leg
                new Point2D(hLeg / 2 - thk, vLeg / 2 - thk), // Right edge of vertical leg
                new Point2D(hLeg / 2 - thk, -vLeg / 2)  // Left edge of vertical leg
            };
        }

        /// <summary>
        /// Gets the centroid of the angle section in model units (meters).
        /// The outline is laid out about the origin, so the origin is returned.
        /// </summary>
        public override Point2D GetCentroid()
        {
            // The origin is the bounding-box center, not the true L centroid. Offsets based on it
            // are therefore approximate.
            return new Point2D(0, 0);
        }

        /// <summary>
        /// Gets the bounding box dimensions in model units (meters).
        /// For L/C-section: width = horizontal leg, height = vertical leg.
        /// </summary>
        public override (double Width, double Height) GetBoundingBox() =>
            (HorizontalLeg, VerticalLeg);

        /// <summary>
        /// Calculates approximate section properties for the angle profile.
        /// Returns area, moments of inertia, radii of gyration, warping constant, and torsional constant.
        /// </summary>
        public override SectionProperties CalculateSectionProperties()
        {
            // Dimensions from material (in meters)
            double hLeg = HorizontalLeg;
            // Properties use a single angle even when NumberOfElements is 2.
            double vLeg = VerticalLeg;
            double thk = Thickness;

            // Area calculation: A = hLeg*thk + (vLeg-thk)*thk
            double area = hLeg * thk + (vLeg - thk) * thk;

            // Approximate moment of inertia from the larger leg: I ≈ A * max(hLeg, vLeg)² / 12
            double ixx = area * Math.Pow(Math.Max(hLeg, vLeg), 2) / 12;

            // Radius of gyration: r = sqrt(I/A)
            double rx = Math.Sqrt(ixx / area);

            // Warping constant is taken as zero
            double cw = 0;

            // Torsional constant J for thin-walled open sections: J = (hLeg + vLeg - thk) * thk³ / 3
            double j = (hLeg + vLeg - thk) * Math.Pow(thk, 3) / 3;

            // Ixx is reused for Iyy, so unequal legs give the same value about both axes.
            return new SectionProperties(
                Area: area,
                Ixx: ixx,
                Iyy: ixx,
                Rx: rx,
                Ry: rx,
                Cw: cw,
                J: j);
        }
    }
}
