using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace LANNENIA.Rendering.Helpers;

/// <summary>
/// Generates wireframe line geometry by operating directly on 3D model geometry,
/// using edge adjacency to identify faces that meet at sharp connections.
/// </summary>
public static class WireframeHelper
{
    /// <summary>Feature angle threshold in degrees. Edges where adjacent face angle
    /// deviates beyond this are rendered. Runtime mutable.</summary>
    public static double FeatureAngleThreshold { get; set; } = 15;

    /// <summary>
    /// Extracts wireframe line segment points from a 3D model group.
    /// Only boundary edges, non-manifold edges, and edges where the angle between
    /// adjacent face normals exceeds <see cref="FeatureAngleThreshold"/> are returned.
    /// </summary>
    public static Point3DCollection ExtractEdges(Model3DGroup? modelGroup)
    {
        var points = new Point3DCollection();
        if (modelGroup == null)
            return points;

        // Only direct children are scanned; nested Model3DGroups and non-mesh geometry are
        // skipped.
        foreach (var model in modelGroup.Children)
        {
            if (model is GeometryModel3D geomModel)
            {
                var mesh = geomModel.Geometry as MeshGeometry3D;
                if (mesh == null)
                    continue;

                ExtractEdgesFromMesh(mesh, points);
            }
        }

        return points;
    }

    /// <summary>
    /// Extracts wireframe edges from a MeshGeometry3D, deduplicating shared edges.
    /// </summary>
    public static Point3DCollection ExtractEdges(MeshGeometry3D? mesh)
    {
        var points = new Point3DCollection();
        if (mesh == null)
            return points;

        ExtractEdgesFromMesh(mesh, points);
        return points;
    }

    /// <summary>
    /// Appends pairs of points, one pair per kept edge, to the caller's collection, so it can
    /// accumulate several meshes.
    /// </summary>
    private static void ExtractEdgesFromMesh(MeshGeometry3D mesh, Point3DCollection points)
    {
        if (mesh.Positions == null || mesh.Positions.Count == 0)
            return;
        if (mesh.TriangleIndices == null || mesh.TriangleIndices.Count < 3)
            return;

        var positions = mesh.Positions;
        var indices = mesh.TriangleIndices;
        // Trailing indices beyond a multiple of three are ignored.
        int triangleCount = indices.Count / 3;

        // ---- Phase 1: Compute face normals ----
        var faceNormals = new Vector3D[triangleCount];
        for (int t = 0; t < triangleCount; t++)
        {
            int i0 = indices[t * 3];
            int i1 = indices[t * 3 + 1];
            int i2 = indices[t * 3 + 2];

            Point3D p0 = positions[i0];
            Point3D p1 = positions[i1];
            Point3D p2 = positions[i2];

            Vector3D e1 = p1 - p0;
            Vector3D e2 = p2 - p0;
            Vector3D normal = Vector3D.CrossProduct(e1, e2);
            // A zero normal gives dot 0 with any neighbour, so edges next to degenerate triangles
            // pass the threshold test.
            if (normal.Length > 1e-10)
                normal.Normalize();
            // Zero-area triangles keep a zero normal
            faceNormals[t] = normal;
        }

        // ---- Phase 2: Build edge adjacency (quantized positions) ----
        // Quantize positions to remove floating-point noise in shared geometry
        var edgeFaces = new Dictionary<long, List<int>>();
        var keyToCanonical = new Dictionary<(int, int, int), int>();
        var uniquePositions = new List<Point3D>();
        // Vertices duplicated for separate normals or UVs merge here, so seams on a smooth surface
        // do not read as boundaries.
        var posToCanonical = new int[positions.Count];

        // First pass: build canonical position map
        for (int i = 0; i < positions.Count; i++)
        {
            // Coordinates are rounded to 1e-4 units before keying. Points closer than that can
            // still fall on opposite sides of a rounding step and stay separate. Coordinates
            // beyond about 214748 units overflow the int cast. Positions with equal rounded
            // coordinates are merged into the first one seen.
            var key = QuantizedPosition(positions[i]);
            if (!keyToCanonical.TryGetValue(key, out int canonical))
            {
                canonical = uniquePositions.Count;
                keyToCanonical[key] = canonical;
                uniquePositions.Add(positions[i]);
            }
            posToCanonical[i] = canonical;
        }

        // Second pass: build edge-to-faces using canonical indices
        for (int t = 0; t < triangleCount; t++)
        {
            // Canonical indices, not raw ones, so a shared edge gets the same key from both
            // triangles.
            int v0 = posToCanonical[ indices[t * 3]     ];
            int v1 = posToCanonical[ indices[t * 3 + 1] ];
            int v2 = posToCanonical[ indices[t * 3 + 2] ];

            AddEdgeFace(edgeFaces, v0, v1, t);
            AddEdgeFace(edgeFaces, v1, v2, t);
            AddEdgeFace(edgeFaces, v2, v0, t);
        }

        // ---- Phase 3: Filter by angle + border detection ----
        double cosThreshold = Math.Cos(FeatureAngleThreshold * Math.PI / 180.0);

        // Dictionary order decides output order; each unique edge is emitted once.
        foreach (var kvp in edgeFaces)
        {
            var faces = kvp.Value;
            bool isKeep = false;

            if (faces.Count == 1)
            {
                // Boundary edge — only one adjacent face
                isKeep = true;
            }
            else if (faces.Count == 2)
            {
                Vector3D n0 = faceNormals[faces[0]];
                Vector3D n1 = faceNormals[faces[1]];

                double dot = Vector3D.DotProduct(n0, n1);

                // Keep edges where normals deviate beyond threshold
                if (dot < cosThreshold)
                    isKeep = true;
            }
            else
            {
                // Non-manifold edge (3+ faces) — keep for safety
                isKeep = true;
            }

            if (isKeep)
            {
                // Recovers the (min, max) pair packed by EdgeKey.
                int idx0 = (int)(kvp.Key >> 32);
                int idx1 = (int)(kvp.Key & 0xFFFFFFFFL);
                points.Add(uniquePositions[idx0]);
                points.Add(uniquePositions[idx1]);
            }
        }
    }

    // ---- Helpers ----

    private static long EdgeKey(int a, int b)
    {
        int min = Math.Min(a, b);
        int max = Math.Max(a, b);
        // Min and max make the key independent of direction. The uint cast stops sign extension
        // from overwriting the high half.
        return ((long)min << 32) | (uint)max;
    }

    private static void AddEdgeFace(
        Dictionary<long, List<int>> edgeFaces,
        int v0, int v1, int faceIndex)
    {
        // Skips edges collapsed by quantization, which would otherwise produce zero-length lines.
        if (v0 == v1)
            return;

        long key = EdgeKey(v0, v1);
        if (!edgeFaces.TryGetValue(key, out var faces))
        {
            faces = new List<int>(2);
            edgeFaces[key] = faces;
        }
        faces.Add(faceIndex);
    }

    private static (int, int, int) QuantizedPosition(Point3D p)
    {
        return ((int)Math.Round(p.X * 10000),
                (int)Math.Round(p.Y * 10000),
                (int)Math.Round(p.Z * 10000));
    }
}
