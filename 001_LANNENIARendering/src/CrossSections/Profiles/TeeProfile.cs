/*
 * Models a tee section whose outline is shifted so its area centroid sits at the origin. The stem
 * runs from the bottom up to StemDepth, and the flange sits on top of it. The constructor converts
 * the four dimensions and then computes the centroid height once. Both the outline and the inertia
 * calculation subtract that stored value.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class TeeProfile : CrossSectionProfileBase
{
    public double FlangeWidth { get; }
    public double TotalDepth { get; }
    public double StemThickness { get; }
    public double FlangeThickness { get; }
    public double StemDepth => TotalDepth - FlangeThickness;
    /// <summary>
    /// Height of the centroid above the bottom edge of the stem. It is computed from the four
    /// dimensions, so it has to be assigned after them, as the constructor does.
    /// </summary>
    private readonly double _centroidY;

    public TeeProfile(Material material, UnitSystem units, int numberOfElements = 1)
        : base(material, units, numberOfElements)
    {
        FlangeWidth = ToModelUnits(material.Width);
        TotalDepth = ToModelUnits(material.Height);
        StemThickness = ToModelUnits(material.WebThickness);
        FlangeThickness = ToModelUnits(material.FlangeThickness);

        _centroidY = CalculateCentroidY();
    }

    /// <summary>
    /// Area-weighted average of the flange and stem centroid heights. For bf = 6, d = 6, tw = 0.5
    /// and tf = 1, the flange (area 6 at 5.5) and the stem (area 2.5 at 2.5) give (33 + 6.25) / 8.5
    /// ≈ 4.62.
    /// </summary>
    private double CalculateCentroidY()
    {
        double bf = FlangeWidth;
        double d = TotalDepth;
        double tw = StemThickness;
        double tf = FlangeThickness;
        double dw = StemDepth;

        double flangeArea = bf * tf;
        double flangeCentroid = dw + tf / 2;
        double stemArea = dw * tw;
        double stemCentroid = dw / 2;

        double totalArea = flangeArea + stemArea;
        return (flangeArea * flangeCentroid + stemArea * stemCentroid) / totalArea;
    }

    public override Point2D[] GetOutlineVertices()
    {
        double bf = FlangeWidth;
        double d = TotalDepth;
        double tw = StemThickness;
        double tf = FlangeThickness;
        double dw = StemDepth;

        double halfBf = bf / 2;
        double halfTw = tw / 2;
        double cy = _centroidY;
        
        // Eight points run counter-clockwise from the bottom-left corner of the stem, and each Y
        // value is lowered by the centroid height.
        return new[]
        {
            new Point2D(-halfTw, -cy),
            new Point2D(halfTw, -cy),
            new Point2D(halfTw, dw - cy),
            new Point2D(halfBf, dw - cy),
            new Point2D(halfBf, d - cy),
            new Point2D(-halfBf, d - cy),
            new Point2D(-halfBf, dw - cy),
            new Point2D(-halfTw, dw - cy)
        };
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (FlangeWidth, TotalDepth);
    }

    public override SectionProperties CalculateSectionProperties()
    {
        double bf = FlangeWidth;
        double d = TotalDepth;
        double tw = StemThickness;
        double tf = FlangeThickness;
        double dw = StemDepth;

        double flangeArea = bf * tf;
        double stemArea = dw * tw;
        double area = flangeArea + stemArea;

        // These are the distances from each part's own centroid to the section centroid, used in
        // the parallel-axis terms below.
        double flangeCentroidFromBottom = dw + tf / 2 - _centroidY;
        double stemCentroidFromBottom = dw / 2 - _centroidY;

        double ixFlange = bf * Math.Pow(tf, 3) / 12 + flangeArea * flangeCentroidFromBottom * flangeCentroidFromBottom;
        double ixStem = tw * Math.Pow(dw, 3) / 12 + stemArea * stemCentroidFromBottom * stemCentroidFromBottom;
        double ix = ixFlange + ixStem;

        // The flange and stem are both centred on the Y axis, so their own inertias add with no
        // transfer terms.
        double iy = tf * Math.Pow(bf, 3) / 12 + dw * Math.Pow(tw, 3) / 12;

        double rx = Math.Sqrt(ix / area);
        double ry = Math.Sqrt(iy / area);

        // Thin-rectangle torsion, the sum of b·t³/3 over the flange and the stem.
        double j = (bf * Math.Pow(tf, 3) + dw * Math.Pow(tw, 3)) / 3;

        return new SectionProperties(area, ix, iy, rx, ry, 0, j);
    }
}
