using System;
using System.Linq;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Common;
using HelixToolkit.Geometry;
using System.Numerics;
using System.Collections.Generic;
using HelixGeom = HelixToolkit.Geometry;
using WpfMesh3D = System.Windows.Media.Media3D.MeshGeometry3D;
using WpfPoint3D = System.Windows.Media.Media3D.Point3D;

namespace LANNENIA.Rendering.CrossSections
{
    /// <summary>
    /// Abstract base class for all cross-section profile types.
    /// Provides shared functionality and enables TypeToVisualMapping lookups.
    /// </summary>
    public abstract class CrossSectionProfileBase : ICrossSectionProfile
    {
        /// <summary>
        /// Gets the material this profile is based on.
        /// </summary>
        public Material Material { get; }

        /// <summary>
        /// Gets the number of structural elements (1 for single, 2 for doubled sections).
        /// </summary>
        public int NumberOfElements { get; }

        /// <summary>
        /// Gets the unit system used in this profile.
        /// </summary>
        public UnitSystem Units { get; }

        /// <summary>
        /// Creates a new cross-section profile.
        /// </summary>
        protected CrossSectionProfileBase(Material material, UnitSystem units, int numberOfElements = 1)
        {
            // Only the material is null-checked; numberOfElements is stored as given, and outlines
            // treat any value above 1 as a doubled section.
            Material = material ?? throw new ArgumentNullException(nameof(material));
            NumberOfElements = numberOfElements;
            Units = units;
        }

        /// <summary>
        /// Gets special vertices for rendering, such as inner boundaries of C-channels.
        /// Returns null by default. Override in derived classes that need this.
        /// </summary>
        public virtual Point2D[] GetInnerVertices() => null;

        /// <summary>
        /// Gets outline vertices rotated by the specified angle in degrees.
        /// </summary>
        /// <param name="rotationDegrees">Rotation angle in degrees (positive = clockwise).</param>
        /// <returns>Rotated outline vertices.</returns>
        public Point2D[] GetRotatedVertices(double rotationDegrees)
        {
            var vertices = GetOutlineVertices();
            // Rotations under a thousandth of a degree return the outline array unchanged, so
            // callers should not modify the array they get back.
            if (Math.Abs(rotationDegrees) < 0.001) return vertices;
            return vertices.Select(v => v.Rotate(rotationDegrees)).ToArray();
        }

        /// <summary>
        /// Gets outline dimensions in model units (meters) for 3D rendering.
        /// </summary>
        protected double ToModelUnits(double value) => UnitConverter.ToModelUnits(value, Units);

        #region Abstract Methods

        /// <summary>
        /// Gets the outline vertices of the cross-section in 2D (X, Y local coordinates).
        /// </summary>
        public abstract Point2D[] GetOutlineVertices();

        /// <summary>
        /// Gets the centroid of the cross-section in meters (model units).
        /// </summary>
        public abstract Point2D GetCentroid();

        /// <summary>
        /// Gets the bounding box dimensions in meters (model units) for quick size calculations.
        /// </summary>
        public abstract (double Width, double Height) GetBoundingBox();

        /// <summary>
        /// Calculates the section properties for the profile based on material dimensions.
        /// </summary>
        public abstract SectionProperties CalculateSectionProperties();

        #endregion

        #region 3D Mesh Generation

        /// <summary>
        /// Converts a HelixToolkit MeshGeometry3D to WPF Media3D MeshGeometry3D.
        /// </summary>
        protected static WpfMesh3D ToWpfMesh(HelixGeom.MeshGeometry3D helixMesh)
        {
            // Only positions, triangle indices and normals are copied; texture coordinates are not
            // carried over.
            var wpfMesh = new WpfMesh3D();

            if (helixMesh.Positions != null)
            {
                foreach (var pos in helixMesh.Positions)
                    wpfMesh.Positions.Add(new WpfPoint3D(pos.X, pos.Y, pos.Z));
            }

            if (helixMesh.TriangleIndices != null)
            {
                foreach (var idx in helixMesh.TriangleIndices)
                    wpfMesh.TriangleIndices.Add(idx);
            }

            if (helixMesh.Normals != null)
            {
                foreach (var norm in helixMesh.Normals)
                    wpfMesh.Normals.Add(new System.Windows.Media.Media3D.Vector3D(norm.X, norm.Y, norm.Z));
            }

            return wpfMesh;
        }

        /// <summary>
        /// Creates a 3D extruded mesh from this cross-section profile.
        /// All vertices are converted to model units (meters) during generation.
        /// </summary>
        /// <param name="startPoint">Starting point of the extrusion (in meters).</param>
        /// <param name="endPoint">Ending point of the extrusion (in meters).</param>
        /// <param name="rotationDegrees">Rotation about start→end axis in degrees.</param>
        /// <returns>MeshGeometry3D containing the extruded solid.</returns>
        public virtual WpfMesh3D CreateTubeExtrudedMesh(WpfPoint3D startPoint, WpfPoint3D endPoint, double rotationDegrees = 0)
        {
            // The builder is created without normal generation, so the resulting mesh only has
            // normals if AddTube or AddPolygon emit them.
            var meshBuilder = new MeshBuilder(generateNormals: false, generateTexCoords: false);

            // Get rotated outline vertices (already in model units - meters)
            var outlineVertices = GetRotatedVertices(rotationDegrees);

            // Create direction vector for extrusion
            var start = new System.Numerics.Vector3(
                (float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
            var end = new System.Numerics.Vector3(
                (float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);
            var direction = end - start;

            // A zero-length or near-zero member yields an empty mesh rather than letting Normalize
            // divide by zero and produce NaN positions.
            if (direction.LengthSquared() < 1e-10f)
                return new WpfMesh3D();

            // Normalize direction for tube axis
            var axis = System.Numerics.Vector3.Normalize(direction);

            // Pick the normal of the profile plane for AddTube.
            System.Numerics.Vector3 normal;
            bool mirrorProfile = false;
            // Members lying along X or Y within 0.001 per component get a fixed profile normal;
            // every other direction falls through to UnitX.
            if (Math.Abs(axis.Y) < 0.001f && Math.Abs(axis.Z) < 0.001f)
            {
                // Axis ~ X: use Y as the profile normal.
                normal = System.Numerics.Vector3.UnitY;
            }
            else if (Math.Abs(axis.X) < 0.001f && Math.Abs(axis.Z) < 0.001f)
            {
                // Axis ~ Y: use X as the profile normal and mirror the local Y of the
                // profile to preserve handedness.
                normal = System.Numerics.Vector3.UnitX;
                // Only the Y-aligned case mirrors the profile, so a profile keeps its handedness
                // across the two aligned axes.
                mirrorProfile = true;
            }
            else
            {
                // General axis: use X as the profile normal.
                normal = System.Numerics.Vector3.UnitX;
            }

            // Convert Point2D outline to Vector2 list for AddTube (model units - meters).
            // Mirror X-centric planes symmetrically in the local profile Y (norm) axis
            // to keep a right-handed frame and consistent winding on C-channels.
            var vertices = new List<System.Numerics.Vector2>();
            foreach (var p in outlineVertices)
            {
                // The Y flip reverses the winding, and the Reverse below turns it back so the cap
                // faces stay consistent.
                float locY = mirrorProfile ? (float)-p.Y : (float)p.Y;
                vertices.Add(new System.Numerics.Vector2((float)p.X, locY));
            }
            if (mirrorProfile)
                vertices.Reverse();          // restore CCW appearance after Y flip

            // The loop is closed only if the first and last points differ exactly, so outlines
            // that already repeat their first point are not closed twice.
            if (vertices.Count > 0 && vertices[0] != vertices[vertices.Count - 1])
                vertices.Add(vertices[0]); // Close the loop

            // Create positions list for tube axis (start and end points in model units)
            var positions = new List<System.Numerics.Vector3> { start, end };

            // Extrude the shape along the tube axis (this generates the side walls).
            meshBuilder.AddTube(positions, null, null, vertices.ToArray(), normal,
                               false, true, false, false);

            // Close both ends with polygons in the plane spanned by the normal and
            // the cross product of the tube axis and the normal.
            var tubeAxis = System.Numerics.Vector3.Normalize(direction);
            // If the axis is parallel to the normal, the cross product is zero and Normalize
            // returns NaN, so the caps end up with NaN positions.
            var capAxis = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(tubeAxis, normal));
            // Both caps use the same frame; the start cap takes the outline in reverse order so
            // each cap faces outward from its end.
            meshBuilder.AddPolygon(Enumerable.Reverse(vertices).ToList(), normal, capAxis, start);
            meshBuilder.AddPolygon(vertices, normal, capAxis, end);

            // Build mesh geometry from builder (in model units - meters)
            var helixMesh = meshBuilder.ToMesh();

            // Convert to WPF Media3D.MeshGeometry3D (should already be in model units)
            return ToWpfMesh(helixMesh);
        }

        /// <summary>
        /// Computes the profile rotation in degrees that turns the profile toward the desired
        /// plan azimuth within the member's local (right, up) frame. Returns null for vertical
        /// members or when the frame or the solution is degenerate; the caller then uses the
        /// plain rotation.
        /// </summary>
        private static double? ComputeHeelAzimuthCorrectionDeg(
            System.Numerics.Vector3 right, System.Numerics.Vector3 up, bool isVertical,
            double desiredAzimuthDeg)
        {
            // Vertical members use a fixed X/Y basis that is not tied to any plan direction, so no
            // azimuth correction applies.
            if (isVertical) return null;
            double aR = right.X, bR = right.Y;
            double cU = up.X, dU = up.Y;
            // det is the plan-view cross product of right and up. When it is near zero the two
            // vectors are parallel in plan and the 2x2 system has no unique solution.
            double det = aR * dU - cU * bR;      // 2D cross(right, up) in plan
            if (Math.Abs(det) < 1e-9) return null;
            double thetaRad = desiredAzimuthDeg * Math.PI / 180.0;
            double sinT = Math.Sin(thetaRad);
            double cosT = Math.Cos(thetaRad);
            // These lines solve [right up]·t = (sinθ, cosθ) for the profile direction t in local
            // coordinates. Azimuth is measured from +Y toward +X, so 90° gives the plan direction
            // (1, 0).
            double txU = (dU * sinT - cU * cosT) / det;
            double tyU = (-bR * sinT + aR * cosT) / det;
            double len = Math.Sqrt(txU * txU + tyU * tyU);
            // If the normalized solution length is near zero, there is no direction to turn
            // toward, so the caller keeps its own rotation.
            if (len < 1e-12) return null;
            txU /= len; tyU /= len;
            // Pick the branch that points along the desired azimuth.
            double oTx = aR * txU + cU * tyU;
            double oTy = bR * txU + dU * tyU;
            // The solution is unique only up to sign; flipping it keeps the profile direction's
            // plan projection positive along the wanted azimuth.
            if (oTx * sinT + oTy * cosT < 0)
            {
                txU = -txU; tyU = -tyU;
            }
            // Point2D.Rotate turns by positive angles clockwise, and this atan2 gives the angle
            // that maps the local profile axis onto t. Example: t = (0, -1) gives atan2(0, 1) =
            // 0°.
            double alpha = Math.Atan2(-txU, -tyU) * 180.0 / Math.PI;
            // The result is normalized to the range [0, 360).
            if (alpha < 0) alpha += 360.0;
            return alpha;
        }

        /// <summary>
        /// Creates a 3D extruded mesh from this cross-section profile.
        /// All vertices are converted to model units (meters) during generation.
        /// </summary>
        /// <param name="startPoint">Starting point of the extrusion (in model units).</param>
        /// <param name="endPoint">Ending point of the extrusion (in model units).</param>
        /// <param name="rotationDegrees">Rotation angle in degrees.</param>
        /// <returns>MeshGeometry3D containing the extruded solid with all vertices in model units.</returns>
        public virtual WpfMesh3D CreateExtrudedMesh(WpfPoint3D startPoint, WpfPoint3D endPoint,
                                                     double rotationDegrees = 0)
        {
            // This overload has no azimuth handling; it goes straight to the manual mesh builder.
            return CreateExtrudedMeshCore(startPoint, endPoint, rotationDegrees);
        }

        /// <summary>
        /// Variant with a desired plan azimuth. When
        /// <paramref name="desiredPlanRadialAzimuthDeg"/> is NaN, the plain rotation is used.
        /// Otherwise the rotation that turns the profile toward the desired azimuth is computed
        /// and used in place of <paramref name="rotationDegrees"/>; if no such rotation exists
        /// (vertical or degenerate member), <paramref name="rotationDegrees"/> is used.
        /// </summary>
        public virtual WpfMesh3D CreateExtrudedMesh(WpfPoint3D startPoint, WpfPoint3D endPoint,
                                                     double rotationDegrees, double desiredPlanRadialAzimuthDeg)
        {
            // NaN is the marker for "no wanted azimuth". Any other value, including 0, triggers
            // the correction.
            if (double.IsNaN(desiredPlanRadialAzimuthDeg))
                return CreateExtrudedMesh(startPoint, endPoint, rotationDegrees);

            System.Numerics.Vector3 start3 = new System.Numerics.Vector3(
                (float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
            System.Numerics.Vector3 end3v = new System.Numerics.Vector3(
                (float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);
            System.Numerics.Vector3 d3 = end3v - start3;
            if (d3.LengthSquared() < 1e-10f)
                return new WpfMesh3D();

            System.Numerics.Vector3 tubeAxisM = System.Numerics.Vector3.Normalize(d3);
            System.Numerics.Vector3 right, localUpV;
            System.Numerics.Vector3 comm = new System.Numerics.Vector3(0f, 0f, 1f);
            // A member counts as vertical when its axis is within about 2.6° of global Z (|cos| >
            // 0.999). This frame must match the one CreateExtrudedMeshCore builds, otherwise the
            // computed angle is applied in a different frame.
            bool isVerticalMember = Math.Abs(System.Numerics.Vector3.Dot(tubeAxisM, comm)) > 0.999f;
            if (isVerticalMember)
            {
                right = new System.Numerics.Vector3(1f, 0f, 0f);
                localUpV = new System.Numerics.Vector3(0f, 1f, 0f);
            }
            else
            {
                right = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(tubeAxisM, comm));
                localUpV = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(right, tubeAxisM));
            }

            double? corr = ComputeHeelAzimuthCorrectionDeg(right, localUpV, isVerticalMember,
                                                           desiredPlanRadialAzimuthDeg);
            // If no correction can be computed, the caller's rotationDegrees is used unchanged.
            return CreateExtrudedMesh(startPoint, endPoint, corr ?? rotationDegrees);
        }

        private WpfMesh3D CreateExtrudedMeshCore(WpfPoint3D startPoint, WpfPoint3D endPoint,
                                                  double rotationDegrees)
        {
            var meshBuilder = new MeshBuilder(generateNormals: false, generateTexCoords: false);

            var start = new System.Numerics.Vector3(
                (float)startPoint.X, (float)startPoint.Y, (float)startPoint.Z);
            var end = new System.Numerics.Vector3(
                (float)endPoint.X, (float)endPoint.Y, (float)endPoint.Z);
            var direction = end - start;

            // A degenerate member returns an empty mesh here for the same reason as in the azimuth
            // overload.
            if (direction.LengthSquared() < 1e-10f)
                return new WpfMesh3D();

            var normalizedDirection = System.Numerics.Vector3.Normalize(direction);
            System.Numerics.Vector3 right, up;
            var comm = new System.Numerics.Vector3(0f, 0f, 1f);
            // Vertical member: use the fixed X/Y basis for the profile plane.
            if (Math.Abs(System.Numerics.Vector3.Dot(normalizedDirection, comm)) > 0.999f)
            {
                right = new System.Numerics.Vector3(1f, 0f, 0f);
                up = new System.Numerics.Vector3(0f, 1f, 0f);
            }
            else
            {
                // For non-vertical members, right = axis × Z is horizontal and up = right × axis,
                // which gives an orthonormal right-handed frame in the profile plane.
                right = System.Numerics.Vector3.Normalize(
                    System.Numerics.Vector3.Cross(normalizedDirection, comm));
                up = System.Numerics.Vector3.Normalize(
                    System.Numerics.Vector3.Cross(right, normalizedDirection));
            }

            // Outline units are used directly as meters. The profiles convert with ToModelUnits in
            // their constructors, so GetOutlineVertices already returns model units.
            var outline = GetRotatedVertices(rotationDegrees);

            var vertices = new List<System.Numerics.Vector2>();
            foreach (var p in outline)
                vertices.Add(new System.Numerics.Vector2((float)p.X, (float)p.Y));

            if (vertices.Count > 0 && vertices[0] != vertices[vertices.Count - 1])
                vertices.Add(vertices[0]);

            // After closing, the last point duplicates the first and is excluded from the ring.
            // With an empty outline, vertCount is -1, so the loops do nothing and no side walls
            // are added.
            int vertCount = vertices.Count - 1;

            // The start ring must be added before the end ring: the side-wall indices assume the
            // end ring begins exactly vertCount positions after the start ring.
            int startBase = meshBuilder.Positions.Count;
            for (int i = 0; i < vertCount; i++)
                meshBuilder.Positions.Add(start + right * vertices[i].X + up * vertices[i].Y);

            int endBase = meshBuilder.Positions.Count;
            for (int i = 0; i < vertCount; i++)
                meshBuilder.Positions.Add(end + right * vertices[i].X + up * vertices[i].Y);

            int startCentroid = startBase;
            int endCentroid = endBase;

            for (int i = 0; i < vertCount; i++)
            {
                // The modulo wraps the last quad back to vertex 0, closing the wall between the
                // final and first outline points.
                int next = (i + 1) % vertCount;
                int p0 = startCentroid + i;
                int p1 = startCentroid + next;
                int p2 = endCentroid + i;
                int p3 = endCentroid + next;

                // Each quad is split into two triangles, (p0, p2, p1) and (p1, p2, p3), with the
                // same winding. Changing this order flips the wall faces relative to the caps.
                meshBuilder.TriangleIndices.Add(p0);
                meshBuilder.TriangleIndices.Add(p2);
                meshBuilder.TriangleIndices.Add(p1);

                meshBuilder.TriangleIndices.Add(p1);
                meshBuilder.TriangleIndices.Add(p2);
                meshBuilder.TriangleIndices.Add(p3);
            }

            // The caps use their own positions, so cap and wall vertices are not shared. Normals
            // are therefore not averaged across the sharp edges.
            meshBuilder.AddPolygon(vertices, right, up, start);
            meshBuilder.AddPolygon(Enumerable.Reverse(vertices).ToList(), right, up, end);

            return ToWpfMesh(meshBuilder.ToMesh());
        }

        /// <summary>
        /// Generates circle vertices (used by pipes, angles, etc.).
        /// Vertices are in material's native units (will be converted during mesh generation).
        /// </summary>
        /// <param name="radius">Radius in native units (feet or inches).</param>
        /// <param name="segments">Number of segments for discretization.</param>
        /// <returns>Array of Point2D vertices around the circle in native units.</returns>
        protected static Point2D[] GenerateCircleVertices(double radius, int segments = 24)
        {
            var vertices = new Point2D[segments];
            for (int i = 0; i < segments; i++)
            {
                // Points are generated counter-clockwise from +X with no duplicate closing point;
                // the extruder closes the loop. Example: 24 segments gives one point every 15°.
                double angle = 2 * Math.PI * i / segments;
                vertices[i] = new Point2D(
                    radius * Math.Cos(angle),
                    radius * Math.Sin(angle));
            }
            return vertices;
        }

        /// <summary>
        /// Generates rectangle vertices (used by T-beams, etc.).
        /// Vertices are centered at origin with width along X and height along Y.
        /// Vertices are in material's native units (will be converted during mesh generation).
        /// </summary>
        /// <param name="width">Width in native units (feet or inches).</param>
        /// <param name="height">Height in native units (feet or inches).</param>
        /// <returns>Array of 4 Point2D vertices (unconverted to meters) in native units.</returns>
        protected static Point2D[] GenerateRectangleVertices(double width, double height)
        {
            // Centroid is at origin (0, 0)
            var halfWidth = width / 2;
            // Example: a 2 × 1 rectangle gives corners at (±1, ±0.5), wound counter-clockwise.
            var halfHeight = height / 2;
            return new[]
            {
                new Point2D(-halfWidth, -halfHeight), // Bottom-left
                new Point2D( halfWidth, -halfHeight), // Bottom-right
                new Point2D( halfWidth,  halfHeight), // Top-right
                new Point2D(-halfWidth,  halfHeight), // Top-left
            };
        }

        #endregion
    }

    /// <summary>
    /// Represents a 2D point in local cross-section coordinates.
    /// </summary>
    public record Point2D(double X, double Y)
    {
        public static Point2D operator +(Point2D a, Point2D b) => new(a.X + b.X, a.Y + b.Y);
        public static Point2D operator -(Point2D a, Point2D b) => new(a.X - b.X, a.Y - b.Y);
        public static Point2D operator *(Point2D p, double scale) => new(p.X * scale, p.Y * scale);

        /// <summary>Rotates this point about the origin by the specified angle in degrees.</summary>
        /// <param name="angleDegrees">Rotation angle in degrees (positive = clockwise).</param>
        /// <returns>A new rotated Point2D.</returns>
        public Point2D Rotate(double angleDegrees)
        {
            double rad = angleDegrees * Math.PI / 180.0;
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            // This matrix turns positive angles clockwise in a Y-up frame. Example: rotating (1,
            // 0) by 90° gives (0, -1).
            return new Point2D(
                X * cos + Y * sin,
                -X * sin + Y * cos);
        }
    }

    /// <summary>
    /// Represents calculated section properties for structural analysis.
    /// </summary>
    public record SectionProperties(
        double Area,        // Cross-sectional area (in²)
        double Ixx,         // Moment of inertia about X axis (in⁴)
        double Iyy,         // Moment of inertia about Y axis (in⁴)
        double Rx,          // Radius of gyration about X axis (in)
        double Ry,          // Radius of gyration about Y axis (in)
        double Cw,          // Warping constant (in⁶)
        double J);          // Torsional constant (in⁴)
}
