using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.ShroudGeometry;
    /// <summary>
    /// Builds the 3D mesh for shroud annuli (open tubular regions).
    /// Handles both circular (Sides=0) and polygonal geometry, applies orientation,
    /// and computes outer/inner tube surfaces to create the cross-section annulus.
    /// </summary>
    public class ShroudGeometryBuilder
    {
        /// <summary>
        /// Polygons with fewer than 3 sides are raised to 3, so a triangle is the smallest closed
        /// section.
        /// </summary>
        private const int MinPolygonSides = 3;
        /// <summary>
        /// Zero sides means round, drawn as a 64-sided polygon.
        /// </summary>
        private const int RoundSegments = 64;

        public UnitSystem Units { get; set; }

        /// <summary>
        /// Build 3D mesh for a single shroud annulus.
        /// Returns null if geometry is invalid (zero diameter or elevations).
        /// </summary>
        public ShroudMeshData BuildShroud(Core.Models.Shroud shroud)
        {
            if (shroud == null) return null;

            // Determine geometry
            bool isRound = shroud.Sides == 0;
            // A negative Sides value becomes 3.
            int sides = isRound ? RoundSegments : Math.Max(shroud.Sides, MinPolygonSides);

            double outerRadius = UnitConverter.ToModelUnits(shroud.Diameter, Units) / 2.0;
            double thickness = UnitConverter.ToModelUnits(shroud.Thickness, Units);
            double innerRadius = outerRadius - thickness;

            double elevBottom = shroud.ElevationBottom;
            double elevTop = shroud.ElevationTop;
            // Orientation only matters for polygons; a round section turns it off.
            double orientationRad = isRound ? 0.0 : shroud.Orientation * Math.PI / 180.0;

            // Validate geometry
            if (outerRadius <= 0 || elevTop <= elevBottom) return null;
            // A thickness larger than the radius gives a solid section.
            if (innerRadius < 0) innerRadius = 0;

            // A zero inner radius gives a solid cylinder: outer surface with top and bottom caps
            bool isSolidCylinder = innerRadius <= 0;

            // ============================================================================
            // Generate mesh vertices: outer ring (2 × sides) + inner ring (2 × sides)
            // ============================================================================
            
            var positions = new Point3DCollection();
            var indices = new Int32Collection();

            // Precompute sin/cos
            double[] cosA = new double[sides];
            double[] sinA = new double[sides];
            for (int i = 0; i < sides; i++)
            {
                // As with tx lines, angle 0 points to +Y and sin gives X, so the first vertex lies
                // along the orientation.
                double angle = orientationRad + 2.0 * Math.PI * i / sides;
                sinA[i] = Math.Sin(angle);
                cosA[i] = Math.Cos(angle);
            }

            // AddRing: appends sides vertices at the given radius and Z, returns start index
            int AddRing(double radius, double z)
            {
                // Vertex layout: outer bottom, outer top, then inner bottom and inner top if
                // present, each block holding sides vertices.
                int start = positions.Count;
                for (int i = 0; i < sides; i++)
                {
                    positions.Add(new Point3D(
                        radius * sinA[i],
                        radius * cosA[i],
                        z));
                }
                return start;
            }

            // Helper to add a quad (two triangles from four ring vertices)
            void AddQuad(int a, int b, int c, int d)
            {
                // Tri 1: a, b, c
                // Tri 2: a, c, d
                indices.Add(a); indices.Add(b); indices.Add(c);
                indices.Add(a); indices.Add(c); indices.Add(d);
            }

            // Outer ring vertices
            int outerIdx = AddRing(outerRadius, elevBottom);
            int outerTopIdx = AddRing(outerRadius, elevTop);
            
            int innerIdx, innerTopIdx;
            if (isSolidCylinder)
            {
                innerIdx = -1;
                innerTopIdx = -1;
            }
            else
            {
                innerIdx = AddRing(innerRadius, elevBottom);
                innerTopIdx = AddRing(innerRadius, elevTop);
            }

            // ============================================================================
            // Connect rings with triangles (Surfaces)
            // ============================================================================

            // 1. Outer Surface (always present)
            for (int i = 0; i < sides; i++)
            {
                // Wraps the last segment back to vertex 0 to close the loop.
                int next = (i + 1) % sides;
                AddQuad(outerIdx + i, outerIdx + next, outerTopIdx + next, outerTopIdx + i);
            }

            if (!isSolidCylinder)
            {
                // 2. Inner Surface
                for (int i = 0; i < sides; i++)
                {
                    int next = (i + 1) % sides;
                    // The order is reversed compared with the outer surface, so the inner faces
                    // point into the hole.
                    AddQuad(innerIdx + next, innerIdx + i, innerTopIdx + i, innerTopIdx + next);
                }

                // 3. Top Annulus
                for (int i = 0; i < sides; i++)
                {
                    int next = (i + 1) % sides;
                    AddQuad(outerTopIdx + i, innerTopIdx + i, innerTopIdx + next, outerTopIdx + next);
                }

                // 4. Bottom Annulus
                for (int i = 0; i < sides; i++)
                {
                    int next = (i + 1) % sides;
                    AddQuad(outerIdx + next, innerIdx + next, innerIdx + i, outerIdx + i);
                }
            }
            else
            {
                // 3. Top Cap
                for (int i = 1; i < sides - 1; i++)
                {
                    // Fan from outerTopIdx
                    indices.Add(outerTopIdx);
                    indices.Add(outerTopIdx + i);
                    indices.Add(outerTopIdx + i + 1);
                }

                // 4. Bottom Cap
                for (int i = 1; i < sides - 1; i++)
                {
                    // The winding is reversed from the top cap, so the bottom faces downward.
                    indices.Add(outerIdx);
                    indices.Add(outerIdx + i + 1);
                    indices.Add(outerIdx + i);
                }
            }

            var mesh = new MeshGeometry3D
            {
                Positions = positions,
                TriangleIndices = indices
            };

            return new ShroudMeshData
            {
                Shroud = shroud,
                Mesh = mesh
            };
        }

        /// <summary>
        /// Build meshes for all shrouds in a collection.
        /// </summary>
        public List<ShroudMeshData> BuildShrouds(List<Core.Models.Shroud> shrouds)
        {
            var result = new List<ShroudMeshData>();
            if (shrouds == null) return result;

            foreach (var shroud in shrouds)
            {
                var meshData = BuildShroud(shroud);
                if (meshData != null)
                {
                    result.Add(meshData);
                }
            }

            return result;
        }
    }
