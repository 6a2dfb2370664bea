/*
 * Models a solid rectangle centred on the origin, with PlateThickness along X and PlateWidth along
 * Y. The outline, bounding box and section properties all come from those two values.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class PlateProfile : CrossSectionProfileBase
{
    public double PlateWidth { get; }
    public double PlateThickness { get; }

    public PlateProfile(Material material, UnitSystem units, int numberOfElements = 1)
        : base(material, units, numberOfElements)
    {
        // The width is taken from the material height. The thickness comes from the flange
        // thickness and falls back to the material width when the flange thickness is zero or
        // less.
        PlateWidth = ToModelUnits(material.Height);
        PlateThickness = material.FlangeThickness > 0 
            ? ToModelUnits(material.FlangeThickness) 
            : ToModelUnits(material.Width);
    }

    public override Point2D[] GetOutlineVertices()
    {
        double outerX = PlateThickness / 2;
        double outerY = PlateWidth / 2;
        
        return new[]
        {
            new Point2D(-outerX, -outerY),
            new Point2D(outerX, -outerY),
            new Point2D(outerX, outerY),
            new Point2D(-outerX, outerY)
        };
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (PlateThickness, PlateWidth);
    }

    public override SectionProperties CalculateSectionProperties()
    {
        double b = PlateThickness;
        double d = PlateWidth;
        
        double area = b * d;
        double ix = b * Math.Pow(d, 3) / 12;
        double iy = d * Math.Pow(b, 3) / 12;
        // For a rectangle, √(I/A) simplifies to depth/√12, so no division by area is needed.
        double rx = d / Math.Sqrt(12);
        double ry = b / Math.Sqrt(12);
        // The torsion value is taken as the sum of both rectangle inertias, Ix + Iy.
        double j = (b * Math.Pow(d, 3) + d * Math.Pow(b, 3)) / 12;
        
        return new SectionProperties(area, ix, iy, rx, ry, 0, j);
    }
}
