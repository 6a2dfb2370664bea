/*
 * Models a round hollow pipe. The outer and inner circles come from GenerateCircleVertices with
 * the same segment count. The mesh is made of two tubes, one at the outer diameter and one at the
 * inner diameter, plus two flat rings that close the ends. The inner tube is swept the same way as
 * the outer one and then has its triangles rewound. The section properties use the closed-form
 * formulas for an annulus.
 */
using System.Windows.Media.Media3D;
using System.Linq;
using HelixToolkit.Geometry;
using System.Numerics;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class PipeProfile : CrossSectionProfileBase
{
    public double OuterDiameter { get; }
    public double WallThickness { get; }
    /// <summary>
    /// The wall is subtracted on both sides, so an outside diameter of 4 with a 0.25 wall gives
    /// 3.5.
    /// </summary>
    public double InnerDiameter => OuterDiameter - 2 * WallThickness;
    public int Segments { get; }

    /// <summary>
    /// segments defaults to 24 and sets the number of facets for the outlines, both tubes and the
    /// end caps alike.
    /// </summary>
    public PipeProfile(Material material, UnitSystem units, int numberOfElements = 1, int segments = 24)
        : base(material, units, numberOfElements)
    {
        OuterDiameter = ToModelUnits(material.Width);
        WallThickness = ToModelUnits(material.WebThickness);
        Segments = segments;

        if (InnerDiameter <= 0)
        {
            throw new System.ArgumentException(
                $"Invalid pipe dimensions: OD={OuterDiameter}, Wall={WallThickness}. " +
                "Inner diameter must be positive.");
        }
    }

    public override Point2D[] GetOutlineVertices()
    {
        return GenerateCircleVertices(OuterDiameter / 2, Segments);
    }

    public override Point2D[] GetInnerVertices()
    {
        // The inner circle is reversed so it winds the opposite way to the outer circle, which
        // marks it as the hole.
        return GenerateCircleVertices(InnerDiameter / 2, Segments).Reverse().ToArray();
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (OuterDiameter, OuterDiameter);
    }

    public override System.Windows.Media.Media3D.MeshGeometry3D CreateExtrudedMesh(System.Windows.Media.Media3D.Point3D startPoint, System.Windows.Media.Media3D.Point3D endPoint, double rotationDegrees = 0)
    {
        // Create a MeshBuilder to generate a cylinder
        var builder = new MeshBuilder(false, false, false);

        var startPos = new System.Numerics.Vector3((float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
        var endPos = new System.Numerics.Vector3((float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);

        var direction = endPos - startPos;
        // Points closer together than 0.0001 return an empty mesh instead of normalising a
        // near-zero vector.
        if (direction.Length() < 0.0001f)
        {
            return new System.Windows.Media.Media3D.MeshGeometry3D();
        }

        direction = System.Numerics.Vector3.Normalize(direction);

        System.Numerics.Vector3 up = Math.Abs(direction.Y) < 0.99f ? new System.Numerics.Vector3(0, 1, 0) : new System.Numerics.Vector3(0, 0, 1);
        System.Numerics.Vector3 right = System.Numerics.Vector3.Cross(direction, up);
        up = System.Numerics.Vector3.Cross(System.Numerics.Vector3.Normalize(right), direction);

        var outerRadius = (float)OuterDiameter / 2;
        var innerRadius = (float)InnerDiameter / 2;
        
        builder.AddTube(
            new[] { startPos, endPos }, 
            (float)OuterDiameter, 
            Segments, 
            false, 
            false, 
            false);

        // This records where the inner tube's indices begin, so that only its triangles are
        // rewound below and the outer tube is left as built.
        int innerStart = builder.TriangleIndices.Count;
        builder.AddTube(
            new[] { startPos, endPos }, 
            (float)InnerDiameter, 
            Segments, 
            false, 
            false, 
            false);

        // The inner tube's triangles are rewound so its faces point into the bore.
        for (int t = innerStart; t + 2 < builder.TriangleIndices.Count; t += 3)
        {
            (builder.TriangleIndices[t + 1], builder.TriangleIndices[t + 2]) = (builder.TriangleIndices[t + 2], builder.TriangleIndices[t + 1]);
        }

        // The start cap faces back along -direction and the end cap faces forward along
        // +direction.
        AddAnnularCap(builder, startPos, -direction, outerRadius, innerRadius, Segments);
        AddAnnularCap(builder, endPos, direction, outerRadius, innerRadius, Segments);

        return ToWpfMesh(builder.ToMesh());
    }

    /// <summary>
    /// Builds a flat ring perpendicular to normal. It samples segments + 1 angles, so the last
    /// outer/inner pair lands on the first one and the loop needs no modulo wrap. Positions are
    /// interleaved: baseIndex + 2i is an outer point and the next index is its inner partner. Each
    /// step adds two triangles between neighbouring pairs.
    /// </summary>
    private void AddAnnularCap(
        MeshBuilder builder,
        System.Numerics.Vector3 center,
        System.Numerics.Vector3 normal,
        float outerRadius,
        float innerRadius,
        int segments)
    {
        // Chooses a helper axis that is not parallel to the normal, switching to Z when the normal
        // is close to ±Y. From it the code builds a perpendicular right/up pair in the cap plane.
        var up = Math.Abs(normal.Y) < 0.99f ? new System.Numerics.Vector3(0, 1, 0) : new System.Numerics.Vector3(0, 0, 1);
        var right = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(normal, up));
        up = System.Numerics.Vector3.Cross(right, normal);

        int baseIndex = builder.Positions.Count;

        for (int i = 0; i <= segments; i++)
        {
            var angle = (float)(2 * Math.PI * i / segments);
            var cos = (float)Math.Cos(angle);
            var sin = (float)Math.Sin(angle);
            var dir = right * cos + up * sin;

            var outerPos = center + dir * outerRadius;
            builder.Positions.Add(new System.Numerics.Vector3(outerPos.X, outerPos.Y, outerPos.Z));

            var innerPos = center + dir * innerRadius;
            builder.Positions.Add(new System.Numerics.Vector3(innerPos.X, innerPos.Y, innerPos.Z));
        }

        for (int i = 0; i < segments; i++)
        {
            int outerCurrent = baseIndex + i * 2;
            int innerCurrent = baseIndex + i * 2 + 1;
            int outerNext = baseIndex + (i + 1) * 2;
            int innerNext = baseIndex + (i + 1) * 2 + 1;

            builder.TriangleIndices.Add(outerCurrent);
            builder.TriangleIndices.Add(innerCurrent);
            builder.TriangleIndices.Add(outerNext);

            builder.TriangleIndices.Add(outerNext);
            builder.TriangleIndices.Add(innerCurrent);
            builder.TriangleIndices.Add(innerNext);
        }
    }

    /// <summary>
    /// Annulus formulas. For R = 2 and r = 1.75: area = π(4 - 3.0625) ≈ 2.945, I = π(16 - 9.379) /
    /// 4 ≈ 5.200, and the polar J is twice I. Both axes get the same values.
    /// </summary>
    public override SectionProperties CalculateSectionProperties()
    {
        double R = OuterDiameter / 2;
        double r = InnerDiameter / 2;

        double area = Math.PI * (R * R - r * r);

        double i = Math.PI * (Math.Pow(R, 4) - Math.Pow(r, 4)) / 4;

        double iy = i;
        double ix = i;

        double rx = Math.Sqrt(i / area);
        double ry = rx;

        double polarJ = Math.PI * (Math.Pow(R, 4) - Math.Pow(r, 4)) / 2;

        return new SectionProperties(area, ix, iy, rx, ry, 0, polarJ);
    }
}
