/*
 * Models a rectangular hollow tube. The constructor converts the material's width, height and wall
 * thickness into model units once, and every other member reads those read-only values. The vertex
 * methods describe an outer and an inner rectangle centred on the origin. CreateExtrudedMesh
 * sweeps both rectangles along the start-to-end path and closes each end with a flat rectangular
 * ring. CalculateSectionProperties works out area, inertias, radii of gyration and a torsion
 * constant from the same outer and inner dimensions.
 */
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Linq;
using HelixToolkit.Geometry;
using System.Numerics;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.CrossSections.Profiles;

public class HSSProfile : CrossSectionProfileBase
{
    public double OutsideWidth { get; }
    public double OutsideHeight { get; }
    public double WallThickness { get; }
    
    /// <summary>
    /// The wall is subtracted once per side, so W = 6 with t = 0.5 gives an inside width of 5.
    /// </summary>
    public double InsideWidth => OutsideWidth - 2 * WallThickness;
    public double InsideHeight => OutsideHeight - 2 * WallThickness;

    public HSSProfile(Material material, UnitSystem units, int numberOfElements = 1)
        : base(material, units, numberOfElements)
    {
        OutsideWidth = ToModelUnits(material.Width);
        // A height of zero or less falls back to the width, which gives a square tube.
        OutsideHeight = material.Height > 0 
            ? ToModelUnits(material.Height) 
            : ToModelUnits(material.Width);
        WallThickness = ToModelUnits(material.WebThickness);

        // This rejects a wall that is half the width or height or more. Such a wall would leave
        // the inner rectangle with zero or negative size, and both the hole in the mesh and the
        // subtracted section terms rely on a real inner rectangle.
        if (InsideWidth <= 0 || InsideHeight <= 0)
        {
            throw new System.ArgumentException(
                $"Invalid HSS dimensions: W={OutsideWidth}, H={OutsideHeight}, t={WallThickness}. " +
                "Inside dimensions must be positive.");
        }
    }

    public override Point2D[] GetOutlineVertices()
    {
        double halfW = OutsideWidth / 2;
        double halfH = OutsideHeight / 2;
        
        return new[]
        {
            new Point2D(-halfW, -halfH),
            new Point2D(halfW, -halfH),
            new Point2D(halfW, halfH),
            new Point2D(-halfW, halfH)
        };
    }

    /// <summary>
    /// The inner points run clockwise from the lower-left corner, the opposite way to the
    /// counter-clockwise outline.
    /// </summary>
    public override Point2D[] GetInnerVertices()
    {
        double halfW = InsideWidth / 2;
        double halfH = InsideHeight / 2;
        
        return new[]
        {
            new Point2D(-halfW, -halfH),
            new Point2D(-halfW, halfH),
            new Point2D(halfW, halfH),
            new Point2D(halfW, -halfH)
        };
    }

    public override Point2D GetCentroid() => new(0, 0);

    public override (double Width, double Height) GetBoundingBox()
    {
        return (OutsideWidth, OutsideHeight);
    }

    public override System.Windows.Media.Media3D.MeshGeometry3D CreateExtrudedMesh(System.Windows.Media.Media3D.Point3D startPoint, System.Windows.Media.Media3D.Point3D endPoint, double rotationDegrees = 0)
    {
        var builder = new MeshBuilder(false, false, false);

        var startPos = new System.Numerics.Vector3((float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
        var endPos = new System.Numerics.Vector3((float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);

        var length = endPos - startPos;
        // Start and end points that coincide (squared length under 1e-10) return an empty mesh
        // instead of normalising a zero vector.
        if (length.LengthSquared() < 1e-10f)
        {
            return new System.Windows.Media.Media3D.MeshGeometry3D();
        }

        var direction = System.Numerics.Vector3.Normalize(length);

        System.Numerics.Vector3 referenceUp;
        // A member lying along the X axis uses Y as its reference up vector. Every other
        // direction, including one along Y, uses X.
        if (Math.Abs(direction.Y) < 0.001f && Math.Abs(direction.Z) < 0.001f)
        {
            referenceUp = System.Numerics.Vector3.UnitY;
        }
        else if (Math.Abs(direction.X) < 0.001f && Math.Abs(direction.Z) < 0.001f)
        {
            referenceUp = System.Numerics.Vector3.UnitX;
        }
        else
        {
            referenceUp = System.Numerics.Vector3.UnitX;
        }

        // Rotate both outer and inner vertices
        var rotated = GetRotatedVertices(rotationDegrees);
        var outerSection = new List<System.Numerics.Vector2>();
        foreach (var v in rotated)
        {
            outerSection.Add(new System.Numerics.Vector2((float)v.X, (float)v.Y));
        }
        // Close the outer loop - first and last must be the same
        if (outerSection.Count > 0 && outerSection[0] != outerSection[^1])
        {
            outerSection.Add(outerSection[0]);
        }

        // Get and rotate inner vertices (same rotation as outer)
        var inner2D = GetInnerVertices();
        // If no inner loop comes back, the base class's extrusion is used instead.
        if (inner2D == null)
        {
            return base.CreateExtrudedMesh(startPoint, endPoint, rotationDegrees);
        }

        var rotatedInner = inner2D;
        // Apply same rotation to inner vertices
        if (Math.Abs(rotationDegrees) >= 0.001)
        {
            rotatedInner = inner2D.Select(v => v.Rotate(rotationDegrees)).ToArray();
        }
        var innerSection = new List<System.Numerics.Vector2>();
        foreach (var v in rotatedInner)
        {
            innerSection.Add(new System.Numerics.Vector2((float)v.X, (float)v.Y));
        }
        // Close inner loop too
        if (innerSection.Count > 0 && innerSection[0] != innerSection[^1])
        {
            innerSection.Add(innerSection[0]);
        }

        var path = new List<System.Numerics.Vector3> { startPos, endPos };

        // The outer walls and the bore are swept as two separate tubes. Both use the same
        // two-point path and reference up vector, so the two sections are placed in the same
        // frame.
        builder.AddTube(
            path,
            null,
            null,
            outerSection,
            referenceUp,
            false,
            true,
            false,
            false);

        builder.AddTube(
            path,
            null,
            null,
            innerSection,
            referenceUp,
            false,
            true,
            false,
            false);

        // This builds an in-plane frame from the member direction and the reference up vector so
        // the caps can place the 2D section points in 3D. Both caps use this one frame, so they
        // line up with each other.
        var zAxis = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(direction, referenceUp));
        var xAxis = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(zAxis, direction));
        AddRectangularAnnularCap(builder, startPos, -direction, xAxis, zAxis, outerSection, innerSection);
        AddRectangularAnnularCap(builder, endPos, direction, xAxis, zAxis, outerSection, innerSection);

        return ToWpfMesh(builder.ToMesh());
    }

    /// <summary>
    /// Builds a flat ring at one end. It adds the outer points in order and the inner points in
    /// reverse, then joins each outer edge to the inner edge at the same index with two triangles.
    /// Because both loops wrap with outerCount, they must have the same number of points, as the
    /// two four-corner rectangles do.
    /// </summary>
    private void AddRectangularAnnularCap(
        MeshBuilder builder,
        System.Numerics.Vector3 center,
        System.Numerics.Vector3 normal,
        System.Numerics.Vector3 sectionXAxis,
        System.Numerics.Vector3 sectionYAxis,
        List<System.Numerics.Vector2> outerSection,
        List<System.Numerics.Vector2> innerSection)
    {
        // These counts leave out the repeated closing point. For these rectangles each count is 4,
        // so 8 positions are added per cap.
        var outerCount = outerSection.Count - 1;
        var innerCount = innerSection.Count - 1;
        var startIndex = builder.Positions.Count;

        for (int i = 0; i < outerCount; i++)
        {
            var p = outerSection[i];
            var pos = center + sectionXAxis * p.X + sectionYAxis * p.Y;
            builder.Positions.Add(pos);
        }

        for (int i = innerCount - 1; i >= 0; i--)
        {
            var p = innerSection[i];
            var pos = center + sectionXAxis * p.X + sectionYAxis * p.Y;
            builder.Positions.Add(pos);
        }

        var outerStart = startIndex;
        var innerStart = startIndex + outerCount;
        // The winding is chosen by whether the cross product of the section axes points along the
        // cap normal. The start cap uses -direction and the end cap uses +direction, so the two
        // caps get opposite windings.
        var flip = System.Numerics.Vector3.Dot(System.Numerics.Vector3.Cross(sectionXAxis, sectionYAxis), normal) > 0;

        for (int i = 0; i < outerCount; i++)
        {
            var o0 = outerStart + i;
            var o1 = outerStart + (i + 1) % outerCount;
            var i0 = innerStart + i;
            var i1 = innerStart + (i + 1) % outerCount;

            builder.TriangleIndices.Add(o0);
            builder.TriangleIndices.Add(flip ? o1 : i0);
            builder.TriangleIndices.Add(flip ? i0 : o1);
            builder.TriangleIndices.Add(o1);
            builder.TriangleIndices.Add(flip ? i1 : i0);
            builder.TriangleIndices.Add(flip ? i0 : i1);
        }
    }

    /// <summary>
    /// The section is the outer rectangle minus the inner one. For B = H = 6 and t = 0.5, b = h =
    /// 5, so area = 36 - 25 = 11 and Ix = (1296 - 625) / 12 ≈ 55.9.
    /// </summary>
    public override SectionProperties CalculateSectionProperties()
    {
        double B = OutsideWidth;
        double H = OutsideHeight;
        double b = InsideWidth;
        double h = InsideHeight;

        double area = B * H - b * h;

        double ix = (B * Math.Pow(H, 3) - b * Math.Pow(h, 3)) / 12;

        double iy = (H * Math.Pow(B, 3) - h * Math.Pow(b, 3)) / 12;

        double rx = Math.Sqrt(ix / area);
        double ry = Math.Sqrt(iy / area);

        double t = WallThickness;
        double h0 = OutsideWidth - t;
        double b0 = OutsideHeight - t;
        // Torsion constant 2·t·(h0·b0)² / (h0 + b0), where h0 and b0 are the outside dimensions
        // minus one wall thickness. For the 6×6×0.5 tube, h0 = b0 = 5.5, giving 2·0.5·915.06 / 11
        // ≈ 83.2.
        double j = (2 * t * Math.Pow(h0 * b0, 2)) / (h0 + b0);

        return new SectionProperties(area, ix, iy, rx, ry, 0, j);
    }
}
