/*
 * Models a solid round bar. The diameter comes from the material, the outline comes from the base
 * class's circle generator, and the mesh is a single HelixToolkit cylinder between the two end
 * points. The section properties use the formulas for a solid circle.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class SolidRoundProfile : CrossSectionProfileBase
{
    public double Diameter { get; }
    public double Radius => Diameter / 2;
    public int Segments { get; }

    public SolidRoundProfile(Material material, UnitSystem units, int numberOfElements = 1, int segments = 24)
        : base(material, units, numberOfElements)
    {
        // A width of zero falls back to the height before the value is converted to model units.
        Diameter = ToModelUnits(material.Width == 0 ? material.Height : material.Width);
        Segments = segments;
    }

    public override Point2D[] GetOutlineVertices()
    {
        return GenerateCircleVertices(Radius, Segments);
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (Diameter, Diameter);
    }

    /// <summary>
    /// The mesh comes from one AddCylinder call that uses Radius and Segments, with the end points
    /// first narrowed to float.
    /// </summary>
    public override MeshGeometry3D CreateExtrudedMesh(System.Windows.Media.Media3D.Point3D startPoint, System.Windows.Media.Media3D.Point3D endPoint, double rotationDegrees = 0)
    {
        var builder = new HelixToolkit.Geometry.MeshBuilder();

        var startPos = new System.Numerics.Vector3((float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
        var endPos = new System.Numerics.Vector3((float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);

        builder.AddCylinder(startPos, endPos, (float)Radius, Segments, true, true);

        return ToWpfMesh(builder.ToMesh());
    }

    public override SectionProperties CalculateSectionProperties()
    {
        double r = Radius;
        double area = Math.PI * r * r;
        double i = Math.PI * Math.Pow(r, 4) / 4;
        // For a solid circle, √(I/A) simplifies to r/2. For r = 1, I = π/4 ≈ 0.785, the radius of
        // gyration is 0.5 and J = π/2.
        double s = r / 2;
        double j = Math.PI * Math.Pow(r, 4) / 2;
        
        return new SectionProperties(area, i, i, s, s, 0, j);
    }
}
