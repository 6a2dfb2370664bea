using System;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.CrossSections.Profiles
{
    /// <summary>
    /// Represents a Channel (C-shaped) profile.
    /// </summary>
    public class ChannelProfile : CrossSectionProfileBase
    {
        // Cached centroid X offset used to center the outline on the centroid.
        private readonly double _centroidX;
        /// <summary>
        /// Gets the length of the horizontal flange in model units (meters).
        /// </summary>
        public double FlangeLength { get; }

        /// <summary>
        /// Gets the depth of the vertical web in model units (meters).
        /// </summary>
        public double WebDepth { get; }

        /// <summary>
        /// Gets the thickness of the web in model units (meters).
        /// </summary>
        public double WebThickness { get; }

        /// <summary>
        /// Gets the thickness of the flanges in model units (meters).
        /// </summary>
        public double FlangeThickness { get; }

        /// <summary>
        /// Creates a new Channel profile.
        /// </summary>
        public ChannelProfile(Material material, UnitSystem units, int numberOfElements = 1)
            : base(material, units, numberOfElements)
        {
            // Convert material native dimensions to model units (meters)
            FlangeLength = ToModelUnits(material.Width);              // Width in material
            // There is no fallback when Height or the thicknesses are zero. If d ≤ 2·tf and fl is
            // zero, the centroid division below yields NaN or infinity.
            WebDepth = ToModelUnits(material.Height);                 // Height in material
            WebThickness = ToModelUnits(material.WebThickness);
            FlangeThickness = ToModelUnits(material.FlangeThickness);
            // This must run after all four dimensions are set, because it reads them.
            _centroidX = CalculateCentroidX();
        }

        private double CalculateCentroidX()
        {
            double fl = FlangeLength;
            double d = WebDepth;
            double tw = WebThickness;
            double tf = FlangeThickness;

            // The web is counted between the flanges only, so the corners belong to the flanges
            // and no area is counted twice.
            double webArea = (d - 2.0 * tf) * tw;
            double webCx = tw / 2.0;
            double flangeArea = 2.0 * fl * tf;
            double flangeCx = fl / 2.0;
            double totalArea = webArea + flangeArea;

            // Example: fl = 0.05, d = 0.1, tw = tf = 0.005 gives webArea 0.00045 and flangeArea
            // 0.0005, so cx ≈ (0.00045·0.0025 + 0.0005·0.025)/0.00095 ≈ 0.01434 m.
            return (webArea * webCx + flangeArea * flangeCx) / totalArea;
        }

        /// <summary>
        /// Gets the outline vertices of the channel cross-section in 2D (X, Y) in model units (meters).
        /// Generates C-channel geometry from FlangeLength, WebDepth, WebThickness, and FlangeThickness.
        /// </summary>
        public override Point2D[] GetOutlineVertices()
        {
            double fl = FlangeLength;   // Flange length in material units
            double d = WebDepth;        // Web depth in material units
            double tw = WebThickness;   // Web thickness in material units
            double tf = FlangeThickness; // Flange thickness in material units

            double halfHeight = d / 2;      // Half height of web

            // C-channel outline: web on left, flanges on right, shifted so the centroid is at X = 0.
            double cx = _centroidX;
            // The web back sits at x = -cx, so the shape is centered on the area centroid
            // horizontally and on the web mid-depth vertically. The points run counter-clockwise
            // in a Y-up frame.
            return new Point2D[]
            {
                new Point2D(-cx, -halfHeight),           // Top-left of web
                new Point2D(fl-cx, -halfHeight),         // Top-right of top flange
                new Point2D(fl-cx, -halfHeight+tf),      // Bottom-right of top flange
                new Point2D(tw-cx, -halfHeight+tf),      // Top-right of web (inner edge)
                new Point2D(tw-cx, halfHeight-tf),       // Bottom-right of web (inner edge)
                new Point2D(fl-cx, halfHeight-tf),       // Top-right of bottom flange
                new Point2D(fl-cx, halfHeight),          // Bottom-right of bottom flange
                new Point2D(-cx, halfHeight)             // Bottom-left of web
            };
        }

        /// <summary>
        /// Gets the centroid of the channel section in model units (meters).
        /// The outline is already centered on the centroid, so the origin is returned.
        /// </summary>
        public override Point2D GetCentroid()
        {
            // This origin agrees with the outline only while the outline keeps subtracting
            // _centroidX.
            return new Point2D(0, 0);
        }

        /// <summary>
        /// Gets the shear center (flexural center) of the C-channel cross-section relative to its centroid.
        /// The shear center is the point through which a transverse load must act to cause pure bending
        /// without torsion. For thin-walled C-channels, it lies on the back side of the web,
        /// offset from the web centerline by e_C.
        ///
        /// Formula: e_C = 3·b²·tf / (6·b·tf + (h - tf)·tw)
        /// where b = flange length, h = web height, tf = flange thickness, tw = web thickness.
        /// </summary>
        /// <returns>Point2D representing shear center relative to centroid in model units.</returns>
        public Point2D GetShearCenter()
        {
            double b = FlangeLength;      // flange length (model units)
            double h = WebDepth;          // web height (model units)
            double tw = WebThickness;     // web thickness (model units)
            double tf = FlangeThickness;  // flange thickness (model units)

            // The shear center is offset from the web centerline by:
            //   e_C_from_web = 3·b²·tf / (6·b·tf + (h - tf)·tw)
            // In local X coords (centroid at x≈0), the shear center is at: x_local = tw/2 - cx - e_C_from_web
            double denominator = 6.0 * b * tf + (h - tf) * tw;
            // If the denominator is zero, as with zero thicknesses, the result is infinite or NaN.
            double eCFromWeb = 3.0 * (b * b) * tf / denominator;

            // The result lies behind the web (negative X, on the far side from the flanges), at
            // the same mid-depth as the centroid.
            return new Point2D(tw / 2.0 - _centroidX - eCFromWeb, 0);
        }

        /// <summary>
        /// Gets the bounding box dimensions in model units (meters).
        /// A channel's visual extent is FlangeLength horizontally and WebDepth vertically.
        /// </summary>
        public override (double Width, double Height) GetBoundingBox() =>
            (FlangeLength, WebDepth);

        /// <summary>
        /// Calculates section properties for the channel profile.
        /// Returns area, moments of inertia about centroid, radii of gyration, warping constant, and torsional constant.
        /// Uses standard structural formulas for C-channel (channel section).
        /// </summary>
        public override SectionProperties CalculateSectionProperties()
        {
            // Dimensions from material (in meters)
            double fl = FlangeLength;   // Flange length
            double d = WebDepth;        // Web depth
            double tw = WebThickness;   // Web thickness
            double tf = FlangeThickness; // Flange thickness

            // For a channel section with flanges at both ends of the web:
            // The channel consists of two horizontal flanges (length fl, thickness tf each)
            // connected by a vertical web (depth d, thickness tw)

            // Area calculation - WEB + TOP FLANGE + BOTTOM FLANGE
            double webArea = (d - 2 * tf) * tw;  // Web minus flanges' overlap
            // This split is the same one used in CalculateCentroidX. The two must match, or cx
            // would not be the centroid of this area.
            double flangeArea = 2 * fl * tf;     // Two horizontal flanges
            double area = webArea + flangeArea;

            // Ixx (strong axis): full-depth web plus the flange outstands (fl - tw),
            // the outstands offset by (d - tf)/2 from the centroid.
            double ixx = (tw * Math.Pow(d, 3) + 2 * (fl - tw) * Math.Pow(tf, 3)) / 12
                         + 2 * (fl - tw) * tf * Math.Pow((d - tf) / 2, 2);

            // Iyy (weak axis) about the centroid: web and flanges with parallel-axis terms.
            double cx = _centroidX;
            // These are parallel-axis distances from each part's own centroid to the section
            // centroid cx, which centroid the outline is shifted to.
            double wOffset = tw / 2 - cx;
            double fOffset = fl / 2 - cx;
            double iyy = (d - 2 * tf) * tw * tw * tw / 12 + (d - 2 * tf) * tw * wOffset * wOffset
                         + 2 * (tf * fl * fl * fl / 12 + fl * tf * fOffset * fOffset);

            // Radius of gyration
            double rx = Math.Sqrt(ixx / area);
            // Zero area, from zero dimensions, makes both radii NaN.
            double ry = Math.Sqrt(iyy / area);

            // Warping constant is taken as zero
            double cw = 0;

            // Torsional constant J = (2 * fl * tf^3 + (d - 2tf) * tw^3) / 3
            double j = (2 * fl * Math.Pow(tf, 3) + (d - 2 * tf) * Math.Pow(tw, 3)) / 3;

            return new SectionProperties(
                Area: area,
                Ixx: ixx,
                Iyy: iyy,
                Rx: rx,
                Ry: ry,
                Cw: cw,
                J: j);
        }
    }
}
