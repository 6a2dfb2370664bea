/*
 * Models an I-section that is symmetric about both axes and centred on the origin, with a flange
 * at the top and bottom joined by a web. The outline, bounding box and section properties all come
 * from the four dimensions set in the constructor.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class WideFlangeProfile : CrossSectionProfileBase
{
    public double FlangeWidth { get; }
    public double TotalDepth { get; }
    public double WebThickness { get; }
    public double FlangeThickness { get; }

    public WideFlangeProfile(Material material, UnitSystem units, int numberOfElements = 1)
        : base(material, units, numberOfElements)
    {
        FlangeWidth = ToModelUnits(material.Width);
        TotalDepth = ToModelUnits(material.Height);
        WebThickness = ToModelUnits(material.WebThickness);
        FlangeThickness = ToModelUnits(material.FlangeThickness);
    }

    public override Point2D[] GetOutlineVertices()
    {
        double bf = FlangeWidth;
        double d = TotalDepth;
        double tw = WebThickness;
        double tf = FlangeThickness;

        double halfBf = bf / 2;
        double halfD = d / 2;
        double halfTw = tw / 2;

        // Twelve points traced counter-clockwise around the whole I, starting at the bottom-left
        // flange corner.
        return new[]
        {
            new Point2D(-halfBf, -halfD),
            new Point2D(halfBf, -halfD),
            new Point2D(halfBf, -halfD + tf),
            new Point2D(halfTw, -halfD + tf),
            new Point2D(halfTw, halfD - tf),
            new Point2D(halfBf, halfD - tf),
            new Point2D(halfBf, halfD),
            new Point2D(-halfBf, halfD),
            new Point2D(-halfBf, halfD - tf),
            new Point2D(-halfTw, halfD - tf),
            new Point2D(-halfTw, -halfD + tf),
            new Point2D(-halfBf, -halfD + tf)
        };
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (FlangeWidth, TotalDepth);
    }

    public override SectionProperties CalculateSectionProperties()
    {
        double b = FlangeWidth;
        double d = TotalDepth;
        double tw = WebThickness;
        double tf = FlangeThickness;

        // Two flanges plus the clear web between them. For b = 8, d = 10, tw = 0.5 and tf = 0.75,
        // area = 12 + 8.5·0.5 = 16.25.
        double area = 2 * b * tf + (d - 2 * tf) * tw;
        
        // The full b×d rectangle minus the two side voids, each of width (b - tw)/2 and height d -
        // 2tf.
        double ix = (b * Math.Pow(d, 3) - (b - tw) * Math.Pow(d - 2 * tf, 3)) / 12;

        double iy = (2 * tf * Math.Pow(b, 3) + (d - 2 * tf) * Math.Pow(tw, 3)) / 12;

        double rx = Math.Sqrt(ix / area);
        double ry = Math.Sqrt(iy / area);

        double j = (2 * b * Math.Pow(tf, 3) + (d - 2 * tf) * Math.Pow(tw, 3)) / 3;

        // Computed as (d - tf)²·Iy/4 and passed as the sixth property, which the other profiles
        // here set to 0.
        double s = Math.Pow(d - tf, 2) * iy / 4;
        
        return new SectionProperties(area, ix, iy, rx, ry, s, j);
    }
}
