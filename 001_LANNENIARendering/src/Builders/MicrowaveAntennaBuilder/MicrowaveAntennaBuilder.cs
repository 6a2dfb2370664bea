/*
 * Turns microwave antenna records into triangle meshes for WPF 3D display, producing one
 * ParabolicMeshData per antenna. For each antenna, BuildAntennas takes a world attachment point
 * from a polar location and elevation, and a horizontal facing vector from the azimuth. It then
 * picks a shape recipe from the antenna's Type string and adds a short member segment along the
 * facing direction. Every recipe builds its parts in a local frame whose axis of symmetry is +Z.
 * MergeMesh turns each part so +Z points along the facing vector, moves it to the attachment point
 * and appends it to one shared mesh with shifted indices. Shroud depth depends on the Units
 * property, so Units must be set before building.
 */
using LANNENIA.Core.Models;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;

namespace LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder
{
    public class MicrowaveAntennaBuilder
    {
        /// <summary>
        /// Vertices around every ring, tube or disk edge that uses this constant; the angle step is
        /// 360 / 32 = 11.25 degrees.
        /// </summary>
        private const int RadialSegments = 32;
        /// <summary>
        /// Number of concentric rings from center to rim in the parabolic back, and from base to
        /// tip in the radome; with 32 radial segments each of those parts holds 12 * 32 + 1 = 385
        /// positions.
        /// </summary>
        private const int RingSegments = 12;
        /// <summary>
        /// Fraction of the shroud depth given to the parabolic back in the HP and STD+R recipes; a
        /// shroud depth of 2 gives a back 1.32 deep.
        /// </summary>
        private const double ParabolicBackRatio = 0.66;

        /// <summary>
        /// Selects the shroud depth formula: Imperial uses the feet version and any other value
        /// falls to the metric version, so it has to match the unit of MicrowaveAntenna.Size before
        /// BuildAntennas runs.
        /// </summary>
        public UnitSystem Units { get; set; }

        /// <summary>
        /// Returns one mesh record per input antenna, in input order; a null or empty list yields
        /// an empty list rather than throwing. The loop index becomes the record's GroupID, so IDs
        /// are 0-based positions in the input list, and each record gets exactly one
        /// MicrowaveAntenna member, added after its mesh is built.
        /// </summary>
        public List<ParabolicMeshData> BuildAntennas(List<MicrowaveAntenna> antennas)
        {
            var result = new List<ParabolicMeshData>();

            if (antennas == null || antennas.Count == 0)
                return result;

            for (int i = 0; i < antennas.Count; i++)
            {
                var antenna = antennas[i];
                var meshData = BuildSingleAntenna(antenna, i);
                
                // Add MicrowaveAntenna member
                var linkMember = BuildMicrowaveAntennaMember(antenna);
                meshData.Members.Add(linkMember);
                
                result.Add(meshData);
            }

            return result;
        }

        /// <summary>
        /// Builds a line member from the attachment point out half the antenna size along the
        /// azimuth. Azimuth is measured from +Y toward +X: azimuth 90 with Size 6 gives direction
        /// (1, ~0, 0) and an end point 3 units along +X from the start, and Z is always unchanged.
        /// </summary>
        private MemberData BuildMicrowaveAntennaMember(MicrowaveAntenna antenna)
        {
            // Start at antenna attachment point
            var startPoint = CalculateAttachmentPoint(antenna);
            
            // Convert azimuth to direction vector
            double azimuthRad = (antenna.Azimuth * Math.PI / 180.0);
            var directionVector = new Vector3D(
                Math.Sin(azimuthRad),
                Math.Cos(azimuthRad),
                0);
            
            // End point one antenna radius away in azimuth direction
            var endPoint = new Point3D(
                startPoint.X + directionVector.X * (antenna.Size / 2.0),
                startPoint.Y + directionVector.Y * (antenna.Size / 2.0),
                startPoint.Z + directionVector.Z * (antenna.Size / 2.0));
            
            return new MemberData
            {
                MemberType = MemberType.MicrowaveAntenna,
                StartPoint = startPoint,
                EndPoint = endPoint,
                SourceObject = antenna
            };
        }

        /// <summary>
        /// Builds the mesh for one antenna: computes the attachment point and facing vector, then
        /// dispatches on Type to a recipe that appends transformed parts into one MeshGeometry3D.
        /// The record's Type is set to HP whatever the antenna's Type string says, and Diameter
        /// copies Size.
        /// </summary>
        private ParabolicMeshData BuildSingleAntenna(MicrowaveAntenna antenna, int groupId)
        {
            var meshData = new ParabolicMeshData
            {
                GroupID = groupId,
                Type = AntennaType.HP,
                Diameter = antenna.Size
            };

            var mesh = new MeshGeometry3D();

            // Calculate attachment point from location parameters
            var attachmentPoint = CalculateAttachmentPoint(antenna);
            meshData.AttachmentPoint = attachmentPoint;

            // Convert azimuth to direction vector (where the antenna should face)
            double azimuthRad = (antenna.Azimuth * Math.PI / 180.0);
            // Unit horizontal vector using the same compass convention as the member: azimuth 0
            // faces +Y, 90 faces +X and 180 faces -Y. Z stays 0, so the alignment transform always
            // tips the local +Z axis into the horizontal plane.
            var frontDirection = new Vector3D(
                Math.Sin(azimuthRad),
                Math.Cos(azimuthRad),
                0); // Keep horizontal
            meshData.FacingDirection = frontDirection;

            // Build based on antenna type
            switch (antenna.Type?.ToUpperInvariant())
            {
                case "HP":
                    BuildHighPerformanceAntenna(mesh, antenna, attachmentPoint, frontDirection);
                    break;

                case "STD":
                    BuildSTDAntenna(mesh, antenna, attachmentPoint, frontDirection);
                    break;

                case "GRID":
                    BuildGridAntenna(mesh, antenna, attachmentPoint, frontDirection);
                    break;

                case "STD+R":
                    BuildSTDRAntenna(mesh, antenna, attachmentPoint, frontDirection);
                    break;

                default:
                    // Default to HP
                    BuildHighPerformanceAntenna(mesh, antenna, attachmentPoint, frontDirection);
                    break;
            }

            meshData.Mesh = mesh;
            return meshData;
        }

        /// <summary>
        /// Places the antenna in polar form around the origin: X = distance * sin(azimuth), Y =
        /// distance * cos(azimuth), Z = Elevation. Distance 4 at azimuth 0 gives (0, 4, Elevation),
        /// and at azimuth 90 it gives (4, ~0, Elevation). The mesh and the member both use this
        /// point, so they start at the same place.
        /// </summary>
        private Point3D CalculateAttachmentPoint(MicrowaveAntenna antenna)
        {
            // Convert location azimuth to x,y position
            double locAzimuthRad = (antenna.LocationAzimuth * Math.PI / 180.0);
            double x = antenna.LocationDistance * Math.Sin(locAzimuthRad);
            double y = antenna.LocationDistance * Math.Cos(locAzimuthRad);

            // Use stored elevation
            double z = antenna.Elevation;

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Linear in diameter, with slope 0.25 in both systems; the metric constants are the
        /// imperial ones times 0.3048, so both give the same physical depth for the same dish.
        /// Worked: 6 ft gives 1 + (6 - 2) * 0.25 = 2 ft, and 1.8288 m gives 0.3048 + (1.8288 -
        /// 0.6096) * 0.25 = 0.6096 m, which is 2 ft.
        /// </summary>
        private double CalculateShroudDepth(double diameter)
        {
            // Formula: shroud depth = 1 + (antenna diameter - 2) * 0.25 for English
            // Formula: shroud depth = 0.3048 + (antenna diameter - 0.6096) * 0.25 for Metric
            // diameter is already passed in the correct unit system
            
            double unitFactor, offset, divisor;
            if (Units == UnitSystem.Imperial)
            {
                // English: 1 foot + (diameter_ft - 2) * 0.25
                unitFactor = 1.0;
                offset = 2.0;
                divisor = 0.25;
            }
            else
            {
                // Metric: 0.3048 meters + (diameter_m - 0.6096) * 0.25
                unitFactor = 0.3048;
                offset = 0.6096; // 2 feet in meters
                divisor = 0.25; // slope is a ratio, the same in any unit
            }
            
            return unitFactor + (diameter - offset) * divisor;
        }

        /// <summary>
        /// HP stacks three parts along local +Z: a parabolic back from 0 to 0.66 * depth, an open
        /// cylinder from there for a further full shroud depth, and a flat disk closing the front.
        /// For a 6 ft dish: radius 3, depth 2, back 0 to 1.32, shroud 1.32 to 3.32, and disk at
        /// 3.32.
        /// </summary>
        private void BuildHighPerformanceAntenna(MeshGeometry3D mesh, MicrowaveAntenna antenna, 
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            // Diameter is already in display units from MicrowaveAntenna.Size
            double diameter = antenna.Size; // In display units (feet or meters)
            
            // Radius is half the diameter
            double radius = diameter / 2.0;
            
            double depth = CalculateShroudDepth(diameter);
            double parabolicBackDepth = depth * ParabolicBackRatio;

            // Build parabolic back
            var parabolicBack = CreateParabolicBack(
                radius: radius,
                depth: parabolicBackDepth);
            
            MergeMesh(mesh, parabolicBack, attachmentPoint, frontDirection);

            // Build cylindrical shroud
            var shroud = CreateCylindricalShroud(
                radius: radius,
                zStart: parabolicBackDepth,
                length: depth);
            
            MergeMesh(mesh, shroud, attachmentPoint, frontDirection);

            // Build front disk covering
            var frontDisk = CreateFrontDisk(
                radius: radius,
                zPosition: parabolicBackDepth + depth);
            
            MergeMesh(mesh, frontDisk, attachmentPoint, frontDirection);
        }

        /// <summary>
        /// STD+R uses the same back and shroud as HP, but a cone replaces the front disk. The
        /// cone's base sits at the shroud front and its height is 35% of the diameter. For a 6 ft
        /// dish the back ends at 1.32, the shroud at 3.32, and the cone apex at 3.32 + 2.1 = 5.42.
        /// </summary>
        private void BuildSTDRAntenna(MeshGeometry3D mesh, MicrowaveAntenna antenna,
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            // Diameter is already in display units
            double diameter = antenna.Size;
            double radius = diameter / 2.0;
            double depth = CalculateShroudDepth(diameter);
            double parabolicBackDepth = depth * ParabolicBackRatio;
            
            // Radome depth is 35% of antenna diameter
            double radomeDepth = diameter * 0.35;
            
            // Build parabolic back
            var parabolicBack = CreateParabolicBack(radius, parabolicBackDepth);
            MergeMesh(mesh, parabolicBack, attachmentPoint, frontDirection);
            
            // Build cylindrical shroud
            var cylinder = CreateCylindricalShroud(radius, parabolicBackDepth, depth);
            MergeMesh(mesh, cylinder, attachmentPoint, frontDirection);
            
            // Build radome (conical cap)
            double radomeZStart = parabolicBackDepth + depth;
            var radome = CreateRadome(radius, radomeZStart, radomeDepth);
            MergeMesh(mesh, radome, attachmentPoint, frontDirection);
        }

        /// <summary>
        /// Builds a cone in local space whose ring radius falls linearly from the full radius at
        /// zStart to the apex at zStart + depth. When called from BuildSTDRAntenna, the base ring
        /// has the same radius and Z as the shroud's front edge, and no base cap is added.
        /// </summary>
        private MeshGeometry3D CreateRadome(double radius, double zStart, double depth)
        {
            var mesh = new MeshGeometry3D();
            
            // Create rings from base (largest) to tip (smallest)
            for (int i = RingSegments; i >= 1; i--)
            {
                // The loop runs i from 12 down to 1, so stored ring 0 is the base (ratio 1, z =
                // zStart) and stored ring 11 is the smallest (ratio 1/12, z = zStart + depth *
                // 11/12). The connection loops below depend on this base-first order.
                double ratio = i / (double)RingSegments;
                double ringRadius = ratio * radius;
                double z = zStart + depth * (1.0 - ratio);
                
                for (int j = 0; j < RadialSegments; j++)
                {
                    double angle = (j / (double)RadialSegments) * 2 * Math.PI;
                    double x = ringRadius * Math.Cos(angle);
                    double y = ringRadius * Math.Sin(angle);
                    mesh.Positions.Add(new Point3D(x, y, z));
                }
            }
            
            // Add apex point at top
            mesh.Positions.Add(new Point3D(0, 0, zStart + depth));
            // The apex is appended after all 12 * 32 ring vertices, so its index is 384.
            int apexIndex = mesh.Positions.Count - 1;
            
            // Connect rings
            for (int ring = 0; ring < RingSegments - 1; ring++)
            {
                // Ring k occupies indices k * 32 to k * 32 + 31; unlike CreateParabolicBack, there
                // is no center vertex ahead of the rings.
                int currentRingStart = ring * RadialSegments;
                int nextRingStart = (ring + 1) * RadialSegments;
                
                for (int j = 0; j < RadialSegments; j++)
                {
                    // Wraps the last segment back to vertex 0 of the ring, since these rings store
                    // no duplicate seam vertex.
                    int next = (j + 1) % RadialSegments;
                    
                    // Two triangles per segment
                    mesh.TriangleIndices.Add(currentRingStart + j);
                    mesh.TriangleIndices.Add(currentRingStart + next);
                    mesh.TriangleIndices.Add(nextRingStart + j);
                    
                    mesh.TriangleIndices.Add(nextRingStart + j);
                    mesh.TriangleIndices.Add(currentRingStart + next);
                    mesh.TriangleIndices.Add(nextRingStart + next);
                }
            }
            
            // Connect last ring to apex
            int lastRingStart = (RingSegments - 1) * RadialSegments;
            // lastRingStart is 11 * 32 = 352, the smallest ring; each of its 32 edges forms one
            // triangle with the apex.
            for (int j = 0; j < RadialSegments; j++)
            {
                int next = (j + 1) % RadialSegments;
                mesh.TriangleIndices.Add(lastRingStart + j);
                mesh.TriangleIndices.Add(lastRingStart + next);
                mesh.TriangleIndices.Add(apexIndex);
            }
            
            return mesh;
        }

        /// <summary>
        /// STD is only a parabolic back, with no shroud or cover. Its depth is 35% of the diameter
        /// rather than the shroud formula, so Units does not affect it; a 6 ft dish gives radius 3
        /// and depth 2.1.
        /// </summary>
        private void BuildSTDAntenna(MeshGeometry3D mesh, MicrowaveAntenna antenna,
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            // Diameter is already in display units
            double diameter = antenna.Size;
            double radius = diameter / 2.0;
            double depth = diameter * 0.35;
            
            // STD: solid parabolic back (use 35% of diameter as depth, NO shroud)
            var parabolicBack = CreateParabolicBack(radius, depth);
            MergeMesh(mesh, parabolicBack, attachmentPoint, frontDirection);
        }

        /// <summary>
        /// GRID is built from three kinds of tube: a rim at the dish edge, two families of tubes
        /// following the paraboloid z = depth * (r / radius)^2 across the dish, and a feed tube on
        /// the axis. Tube radius is 1.5% of the diameter, so a 6 ft dish gives radius 3, depth 2.1
        /// and tube radius 0.09.
        /// </summary>
        private void BuildGridAntenna(MeshGeometry3D mesh, MicrowaveAntenna antenna,
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            // Diameter is already in display units
            double diameter = antenna.Size;
            double radius = diameter / 2.0;
            double depth = diameter * 0.35;
            double tubeRadius = diameter * 0.015; // Thinner tubes for solid/grid appearance
            
            // GRID: parabolic mesh with tubes
            // Build as parabolic rim with internal parabolic reflector
            
            // 1. Build the outer parabolic rim
            var rim = CreateParabolicRim(radius, depth, tubeRadius);
            MergeMesh(mesh, rim, attachmentPoint, frontDirection);
            
            // 2. Add internal grid - create parabolic grid lines
            int gridLines = 16;
            // i runs 1 to 15, placing lines at (i / 16 * 2 - 1) * radius, from -7/8 to +7/8 of the
            // radius; the offsets at exactly ±radius, where the chord length is zero, are not
            // generated. halfSpan is half the circle's chord at that offset, and Max(0, ...) keeps
            // the square root from going NaN under rounding.
            for (int i = 1; i < gridLines; i++)
            {
                // Horizontal lines
                double x = (((double)i / gridLines) * 2 - 1) * radius;
                double halfSpan = Math.Sqrt(Math.Max(0, radius*radius - x*x));
                
                // Skips chords shorter than four tube radii. At the outermost offset of 7/8 the
                // half chord is about 0.48 * radius, while 2 * tubeRadius is 0.06 * radius, so
                // with these ratios no line is dropped for a positive diameter.
                if (halfSpan > tubeRadius * 2)
                {
                    var hLine = CreateParabolicGridLine(x, halfSpan, depth, radius, tubeRadius, isHorizontal: true);
                    MergeMesh(mesh, hLine, attachmentPoint, frontDirection);
                }
            }
            
            // Uses the same offsets as the horizontal pass, with the fixed coordinate on X and the
            // line running along Y, giving a 15 by 15 crossing grid.
            for (int i = 1; i < gridLines; i++)
            {
                // Vertical lines
                double y = (((double)i / gridLines) * 2 - 1) * radius;
                double halfSpan = Math.Sqrt(Math.Max(0, radius*radius - y*y));
                
                if (halfSpan > tubeRadius * 2)
                {
                    var vLine = CreateParabolicGridLine(y, halfSpan, depth, radius, tubeRadius, isHorizontal: false);
                    MergeMesh(mesh, vLine, attachmentPoint, frontDirection);
                }
            }
            
            // 3. Add feed tube at focus point
            var feedTube = CreateTube(new Point3D(0, 0, 0), new Point3D(0, 0, depth * 2), tubeRadius * 1.5);
            // The feed tube runs from the local origin (the dish vertex) to twice the dish depth
            // along +Z, which is 4.2 for a 6 ft dish, with a radius of 1.5 tube radii. It is
            // appended untransformed, then transformed in place on the next line, which gives the
            // same result as MergeMesh. If depth is so small that the tube comes back empty, the
            // count is 0 and nothing changes.
            MergeMeshDirect(mesh, feedTube);
            // The start index is the total count minus the tube's count. It points at the first
            // feed tube vertex only because the tube was the last thing appended.
            TransformMeshInPlace(mesh, mesh.Positions.Count - feedTube.Positions.Count, feedTube.Positions.Count,
                attachmentPoint, frontDirection);
        }

        /// <summary>
        /// Sweeps a circular tube of radius tubeRadius around the dish edge at height
        /// parabolicDepth, where the paraboloid meets the full radius. Each cross-section lies in
        /// the plane of the radial direction and +Z, so its offset is cos along the radius and sin
        /// along Z.
        /// </summary>
        private MeshGeometry3D CreateParabolicRim(double radius, double parabolicDepth, double tubeRadius)
        {
            var mesh = new MeshGeometry3D();
            
            int rimSegments = RadialSegments; // Match antenna resolution
            int tubeSegments = 8;
            
            double z = parabolicDepth; // Parabolic depth is constant for circular rim
            
            // Inclusive bounds (0..32 and 0..8) duplicate the first ring and the first
            // cross-section vertex at the seams. That gives 33 * 9 = 297 positions and lets the
            // triangle loop index neighbours without modulo.
            for (int i = 0; i <= rimSegments; i++)
            {
                double ringAngle = (i / (double)rimSegments) * 2 * Math.PI;
                
                // Position on parabolic rim
                double x = radius * Math.Cos(ringAngle);
                double y = radius * Math.Sin(ringAngle);
                
                // Radial vector for tube cross-section
                double perpX = Math.Cos(ringAngle);
                double perpY = Math.Sin(ringAngle);
                
                for (int j = 0; j <= tubeSegments; j++)
                {
                    double tubeAngle = (j / (double)tubeSegments) * 2 * Math.PI;
                    
                    // Offset from center of tube
                    double offsetX = tubeRadius * Math.Cos(tubeAngle) * perpX;
                    double offsetY = tubeRadius * Math.Cos(tubeAngle) * perpY;
                    double offsetZ = tubeRadius * Math.Sin(tubeAngle);
                    
                    mesh.Positions.Add(new Point3D(x + offsetX, y + offsetY, z + offsetZ));
                }
            }
            
            // Create triangles
            for (int i = 0; i < rimSegments; i++)
            {
                for (int j = 0; j < tubeSegments; j++)
                {
                    // Vertex (i, j) sits at i * 9 + j, and next is the same j on the following
                    // cross-section; j + 1 stays in range because each cross-section holds 9
                    // vertices.
                    int current = i * (tubeSegments + 1) + j;
                    int next = current + (tubeSegments + 1);
                    
                    mesh.TriangleIndices.Add(current);
                    mesh.TriangleIndices.Add(next);
                    mesh.TriangleIndices.Add(current + 1);
                    
                    mesh.TriangleIndices.Add(current + 1);
                    mesh.TriangleIndices.Add(next);
                    mesh.TriangleIndices.Add(next + 1);
                }
            }
            
            return mesh;
        }

        /// <summary>
        /// Sweeps a thin tube along one chord of the dish, following the same paraboloid as
        /// CreateParabolicBack so the grid lies on the reflector surface. fixedCoord is the chord's
        /// offset and halfSpan its half length. isHorizontal chooses whether the chord runs along X
        /// with Y fixed, or along Y with X fixed.
        /// </summary>
        private MeshGeometry3D CreateParabolicGridLine(double fixedCoord, double halfSpan, 
            double parabolicDepth, double radius, double tubeRadius, bool isHorizontal)
        {
            var mesh = new MeshGeometry3D();
            
            int segments = 16;
            int tubeSegments = 6;
            
            // Create parabolic line points
            var linePoints = new List<Point3D>();
            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                double varCoord = (t * 2 - 1) * halfSpan;
                
                // Calculate position
                double x, y;
                if (isHorizontal)
                {
                    x = varCoord;
                    y = fixedCoord;
                }
                else
                {
                    x = fixedCoord;
                    y = varCoord;
                }
                
                // Parabolic z based on distance from center
                double distanceFromCenter = Math.Sqrt(x*x + y*y);
                // This is the same curve as the back, z = depth * (d / radius)^2: a point on the
                // rim gives z = depth, the center gives 0, and d = radius / 2 gives depth / 4.
                double z = parabolicDepth * (distanceFromCenter / radius) * (distanceFromCenter / radius);
                
                linePoints.Add(new Point3D(x, y, z));
            }
            
            // Create tube around each point along the parabolic curve
            for (int i = 0; i <= segments; i++)
            {
                Point3D point = linePoints[i];
                
                // Calculate tangent direction
                Vector3D tangent;
                // The tangent uses a one-sided difference at the two ends and a central difference
                // inside, so every sample has a direction along the chord; with halfSpan above
                // zero, neighbouring points never coincide.
                if (i == 0)
                {
                    tangent = linePoints[1] - linePoints[0];
                }
                else if (i == segments)
                {
                    tangent = linePoints[segments] - linePoints[segments - 1];
                }
                else
                {
                    tangent = linePoints[i + 1] - linePoints[i - 1];
                }
                tangent.Normalize();
                
                // Find perpendicular vectors
                Vector3D perp1 = GetPerpendicular(tangent);
                // perp1 is perpendicular to the tangent and perp2 to both, so after normalising
                // they frame the circular cross-section. perp2 is taken before perp1 is
                // normalised, which only changes its length.
                Vector3D perp2 = Vector3D.CrossProduct(tangent, perp1);
                perp1.Normalize();
                perp2.Normalize();
                
                // Create tube cross-section
                for (int j = 0; j <= tubeSegments; j++)
                {
                    double angle = (j / (double)tubeSegments) * 2 * Math.PI;
                    Vector3D offset = perp1 * Math.Cos(angle) * tubeRadius + 
                                     perp2 * Math.Sin(angle) * tubeRadius;
                    
                    mesh.Positions.Add(point + offset);
                }
            }
            
            // Create triangles
            for (int i = 0; i < segments; i++)
            {
                for (int j = 0; j < tubeSegments; j++)
                {
                    // Seven vertices per cross-section (j = 0..6 inclusive, seam duplicated) over
                    // 17 samples gives 119 positions; indexing follows the same scheme as the rim.
                    int current = i * (tubeSegments + 1) + j;
                    int next = current + (tubeSegments + 1);
                    
                    mesh.TriangleIndices.Add(current);
                    mesh.TriangleIndices.Add(next);
                    mesh.TriangleIndices.Add(current + 1);
                    
                    mesh.TriangleIndices.Add(current + 1);
                    mesh.TriangleIndices.Add(next);
                    mesh.TriangleIndices.Add(next + 1);
                }
            }
            
            return mesh;
        }

        /// <summary>
        /// Builds an open straight tube with 8 sides and no end caps. Positions interleave the two
        /// ends: index 2i is on the start circle and 2i + 1 on the end circle, with i = 0..8, so
        /// the seam is duplicated and 18 positions are stored. A start and end closer than 0.0001
        /// return an empty mesh.
        /// </summary>
        private MeshGeometry3D CreateTube(Point3D start, Point3D end, double radius)
        {
            var mesh = new MeshGeometry3D();
            int segments = 8;
            
            Vector3D direction = end - start;
            if (direction.Length < 0.0001) return mesh;
            
            direction.Normalize();
            
            // Find perpendicular vector
            Vector3D perp1 = GetPerpendicular(direction);
            Vector3D perp2 = Vector3D.CrossProduct(direction, perp1);
            perp1.Normalize();
            perp2.Normalize();
            
            // Create circles at start and end
            for (int i = 0; i <= segments; i++)
            {
                double angle = (i / (double)segments) * 2 * Math.PI;
                Vector3D offset = perp1 * Math.Cos(angle) * radius + perp2 * Math.Sin(angle) * radius;
                
                mesh.Positions.Add(start + offset);
                mesh.Positions.Add(end + offset);
            }
            
            // Create triangles
            for (int i = 0; i < segments; i++)
            {
                int current = i * 2;
                int next = (i + 1) * 2;
                
                mesh.TriangleIndices.Add(current);
                mesh.TriangleIndices.Add(next);
                mesh.TriangleIndices.Add(current + 1);
                
                mesh.TriangleIndices.Add(current + 1);
                mesh.TriangleIndices.Add(next);
                mesh.TriangleIndices.Add(next + 1);
            }
            
            return mesh;
        }

        /// <summary>
        /// Appends source to target without any transform. Each source index is shifted by target's
        /// earlier position count so it still refers to its own vertices; GRID uses this together
        /// with TransformMeshInPlace.
        /// </summary>
        private void MergeMeshDirect(MeshGeometry3D target, MeshGeometry3D source)
        {
            int offset = target.Positions.Count;
            
            foreach (var pos in source.Positions)
            {
                target.Positions.Add(pos);
            }
            
            foreach (var index in source.TriangleIndices)
            {
                target.TriangleIndices.Add(index + offset);
            }
        }

        /// <summary>
        /// Rotates and then translates the positions in [startIndex, startIndex + count) the same
        /// way TransformPoint does. The extra bound on Positions.Count stops the loop at the end of
        /// the collection instead of throwing. Each point is replaced by a new value, since Point3D
        /// is a value type.
        /// </summary>
        private void TransformMeshInPlace(MeshGeometry3D mesh, int startIndex, int count, 
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            var alignmentTransform = CreateAlignmentTransform(frontDirection);
            
            for (int i = startIndex; i < startIndex + count && i < mesh.Positions.Count; i++)
            {
                var point = mesh.Positions[i];
                var transformed = alignmentTransform.Transform(point);
                mesh.Positions[i] = new Point3D(
                    transformed.X + attachmentPoint.X,
                    transformed.Y + attachmentPoint.Y,
                    transformed.Z + attachmentPoint.Z
                );
            }
        }

        /// <summary>
        /// Returns a vector perpendicular to v by crossing it with the X or Y axis, picking X when
        /// v leans more toward Y. For any nonzero v the chosen axis is never parallel to v, so the
        /// result is nonzero; for example, v = (0, 0, 1) takes the Y branch and gives (-1, 0, 0).
        /// The result is not normalised.
        /// </summary>
        private Vector3D GetPerpendicular(Vector3D v)
        {
            if (Math.Abs(v.X) < Math.Abs(v.Y))
            {
                return Vector3D.CrossProduct(v, new Vector3D(1, 0, 0));
            }
            else
            {
                return Vector3D.CrossProduct(v, new Vector3D(0, 1, 0));
            }
        }

        /// <summary>
        /// Builds a solid paraboloid cap opening toward +Z, starting with a center vertex at index
        /// 0. Then come 12 rings whose radius grows linearly and whose z grows with the ratio
        /// squared, ending at the full radius and z = depth. Ring r (1-based) starts at index 1 +
        /// (r - 1) * 32, for 385 positions in all.
        /// </summary>
        private MeshGeometry3D CreateParabolicBack(double radius, double depth)
        {
            var mesh = new MeshGeometry3D();
            
            // Create center vertex
            mesh.Positions.Add(new Point3D(0, 0, 0));
            
            // Create vertices in rings, going outward
            for (int ring = 1; ring <= RingSegments; ring++)
            {
                double ringRatio = ring / (double)RingSegments;
                double ringRadius = ringRatio * radius;
                // Worked: with depth 1.32, ring 6 (ratio 0.5) sits at z 0.33 and ring 12 at 1.32,
                // so the rim lands exactly where the HP shroud starts.
                double z = depth * ringRatio * ringRatio; // Parabolic curve
                
                for (int seg = 0; seg < RadialSegments; seg++)
                {
                    double angle = (seg / (double)RadialSegments) * 2 * Math.PI;
                    double x = ringRadius * Math.Cos(angle);
                    double y = ringRadius * Math.Sin(angle);
                    
                    mesh.Positions.Add(new Point3D(x, y, z));
                }
            }
            
            // Create triangles from center to first ring
            for (int seg = 0; seg < RadialSegments; seg++)
            {
                // The center fan makes 32 triangles from vertex 0 to the first ring, wrapping with
                // modulo because the rings have no duplicate seam vertex.
                int next = (seg + 1) % RadialSegments;
                
                mesh.TriangleIndices.Add(0); // center
                mesh.TriangleIndices.Add(1 + seg);
                mesh.TriangleIndices.Add(1 + next);
            }
            
            // Create triangles between rings
            for (int ring = 0; ring < RingSegments - 1; ring++)
            {
                // Offsets start at 1 because index 0 is the center vertex; ring 0 here is the
                // first stored ring, at indices 1 to 32.
                int currentRingStart = 1 + ring * RadialSegments;
                int nextRingStart = 1 + (ring + 1) * RadialSegments;
                
                for (int seg = 0; seg < RadialSegments; seg++)
                {
                    int next = (seg + 1) % RadialSegments;
                    
                    // Two triangles per quad
                    mesh.TriangleIndices.Add(currentRingStart + seg);
                    mesh.TriangleIndices.Add(nextRingStart + seg);
                    mesh.TriangleIndices.Add(currentRingStart + next);
                    
                    mesh.TriangleIndices.Add(currentRingStart + next);
                    mesh.TriangleIndices.Add(nextRingStart + seg);
                    mesh.TriangleIndices.Add(nextRingStart + next);
                }
            }
            
            return mesh;
        }

        /// <summary>
        /// Open cylinder from zStart to zStart + length, with no caps. Vertices come in pairs per
        /// angle, bottom at even index and top at odd, for seg 0..32 inclusive, so the seam is
        /// duplicated and 66 positions are stored.
        /// </summary>
        private MeshGeometry3D CreateCylindricalShroud(double radius, double zStart, double length)
        {
            var mesh = new MeshGeometry3D();
            
            double zEnd = zStart + length;
            
            // Create vertices around the cylinder
            for (int seg = 0; seg <= RadialSegments; seg++)
            {
                double angle = (seg / (double)RadialSegments) * 2 * Math.PI;
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                
                mesh.Positions.Add(new Point3D(x, y, zStart));
                mesh.Positions.Add(new Point3D(x, y, zEnd));
            }
            
            // Create triangles
            for (int seg = 0; seg < RadialSegments; seg++)
            {
                int bottomLeft = seg * 2;
                int topLeft = seg * 2 + 1;
                int bottomRight = (seg + 1) * 2;
                int topRight = (seg + 1) * 2 + 1;
                
                mesh.TriangleIndices.Add(bottomLeft);
                mesh.TriangleIndices.Add(bottomRight);
                mesh.TriangleIndices.Add(topLeft);
                
                mesh.TriangleIndices.Add(topLeft);
                mesh.TriangleIndices.Add(bottomRight);
                mesh.TriangleIndices.Add(topRight);
            }
            
            return mesh;
        }

        /// <summary>
        /// Flat fan at zPosition with the center at index 0 plus 33 rim vertices (seam duplicated),
        /// so the last triangle's 1 + seg + 1 reaches index 33 without wrapping.
        /// </summary>
        private MeshGeometry3D CreateFrontDisk(double radius, double zPosition)
        {
            var mesh = new MeshGeometry3D();
            
            // Center vertex
            mesh.Positions.Add(new Point3D(0, 0, zPosition));
            
            // Perimeter vertices
            for (int seg = 0; seg <= RadialSegments; seg++)
            {
                double angle = (seg / (double)RadialSegments) * 2 * Math.PI;
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                
                mesh.Positions.Add(new Point3D(x, y, zPosition));
            }
            
            // Create triangles fanning out from center
            for (int seg = 0; seg < RadialSegments; seg++)
            {
                mesh.TriangleIndices.Add(0); // center
                mesh.TriangleIndices.Add(1 + seg);
                mesh.TriangleIndices.Add(1 + seg + 1);
            }
            
            return mesh;
        }

        /// <summary>
        /// Appends source to target after moving each vertex into world space, and shifts the
        /// source indices by target's earlier count. In HP, for example, the 385-position back is
        /// appended first at offset 0, so the shroud's indices that follow start at 385.
        /// </summary>
        private void MergeMesh(MeshGeometry3D target, MeshGeometry3D source, 
            Point3D attachmentPoint, Vector3D frontDirection)
        {
            int offset = target.Positions.Count;
            
            // Add positions (transformed to world space)
            foreach (var pos in source.Positions)
            {
                // Transform local mesh orientation to match antenna direction
                var transformed = TransformPoint(pos, attachmentPoint, frontDirection);
                target.Positions.Add(transformed);
            }
            
            // Add triangle indices (offset by current vertex count)
            foreach (var index in source.TriangleIndices)
            {
                target.TriangleIndices.Add(index + offset);
            }
        }

        /// <summary>
        /// Applies the rotation that turns local +Z into frontDirection, then adds the attachment
        /// point, so the local origin (0, 0, 0) lands exactly on the attachment point.
        /// </summary>
        private Point3D TransformPoint(Point3D localPoint, Point3D attachmentPoint, Vector3D frontDirection)
        {
            // Create rotation matrix to align Z-axis (local front) with frontDirection (horizontal)
            var rotation = CreateAlignmentTransform(frontDirection);
            var rotatedPoint = rotation.Transform(localPoint);
            
            // Translate to attachment point
            return new Point3D(
                rotatedPoint.X + attachmentPoint.X,
                rotatedPoint.Y + attachmentPoint.Y,
                rotatedPoint.Z + attachmentPoint.Z
            );
        }

        /// <summary>
        /// Builds the rotation that takes local +Z onto targetDirection, about the axis +Z ×
        /// target, by the angle between them. For target (0, 1, 0) the axis is (-1, 0, 0) and the
        /// angle 90 degrees, which maps +Z to +Y. Normalising here works on a copy because Vector3D
        /// is a value type.
        /// </summary>
        private Matrix3D CreateAlignmentTransform(Vector3D targetDirection)
        {
            // Normalize target
            targetDirection.Normalize();
            
            // Original local front is +Z (0, 0, 1)
            Vector3D localFront = new Vector3D(0, 0, 1);
            
            // Cross product gives rotation axis
            Vector3D axis = Vector3D.CrossProduct(localFront, targetDirection);
            
            // If vectors are parallel, use identity or inversion
            if (axis.Length < 0.0001)
            {
                // In the parallel case this returns identity when the target already points along
                // +Z, and otherwise a matrix that negates all three axes. The facing vectors built
                // in this class have Z = 0 and unit length, so they never reach this branch.
                if (Vector3D.DotProduct(localFront, targetDirection) > 0)
                    return Matrix3D.Identity;
                else
                {
                    // Opposite direction: invert all axes
                    return new Matrix3D(-1, 0, 0, 0,
                                       0, -1, 0, 0,
                                       0, 0, -1, 0,
                                       0, 0, 0, 1);
                }
            }
            
            axis.Normalize();
            
            // Calculate angle
            double dot = Vector3D.DotProduct(localFront, targetDirection);
            // Clamp keeps the dot product inside [-1, 1] so rounding cannot make Acos return NaN.
            double angle = Math.Acos(Math.Clamp(dot, -1.0, 1.0));
            
            // Create rotation transform
            var rotation = new AxisAngleRotation3D(axis, angle * 180.0 / Math.PI);
            // AxisAngleRotation3D takes degrees, hence the radian-to-degree conversion; Value
            // returns the rotation as a Matrix3D.
            return new RotateTransform3D(rotation).Value;
        }
    }

    /// <summary>
    /// Per-antenna output of BuildAntennas: the combined world-space mesh, its member segments and
    /// the placement values used to build it.
    /// </summary>
    public class ParabolicMeshData
    {
        /// <summary>
        /// 0-based index of the antenna in the list passed to BuildAntennas.
        /// </summary>
        public int GroupID { get; set; }
        public AntennaType Type { get; set; }
        public MeshGeometry3D Mesh { get; set; }
        /// <summary>
        /// Created empty and cannot be replaced, so callers add to it; BuildAntennas adds one
        /// MicrowaveAntenna member per record, and AllMembers returns this same list.
        /// </summary>
        public List<MemberData> Members { get; } = new List<MemberData>();
        
        // Alias for consistency
        public IEnumerable<MemberData> AllMembers => Members;
        
        // Original dimensions for reference
        public double Diameter { get; set; }
        /// <summary>
        /// World point that the mesh's local origin was moved to, and the unit horizontal vector
        /// that local +Z was turned toward.
        /// </summary>
        public Point3D AttachmentPoint { get; set; }
        public Vector3D FacingDirection { get; set; }
    }
}
