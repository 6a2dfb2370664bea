/*
 * Speeds up picking in a WPF 3D scene by indexing mesh models in an octree of world-space bounding
 * boxes. Build walks the model tree, accumulates group transforms and inserts each mesh's
 * transformed bounds. HitTest turns a screen point into a ray, collects only the boxes that ray
 * passes through, and tests triangles box by box in order of distance along the ray. Build must
 * run before HitTest, and again whenever the scene changes, because the tree keeps the bounds and
 * transforms captured at build time; until then HitTest returns an empty list. CalculateStatistics
 * reports the tree's shape on demand.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace LANNENIA.Rendering.Common
{
    public class OptimizedHitTester
    {
        /// <summary>
        /// Null before the first Build and after any Build that found no indexable meshes.
        /// </summary>
        private OctreeNode? _root;
        private const int MAX_DEPTH = 8;
        /// <summary>
        /// A leaf splits when an insert brings it to 11 items, unless it is already at depth 8.
        /// </summary>
        private const int MAX_ITEMS_PER_NODE = 10;
        /// <summary>
        /// World-space bounds per model from the latest Build; cleared at the start of each Build.
        /// </summary>
        private readonly Dictionary<GeometryModel3D, Rect3D> _boundsCache = new Dictionary<GeometryModel3D, Rect3D>();

        /// <summary>
        /// Bounds is in world space. Transform is the model's own transform followed by every
        /// enclosing group transform, mapping mesh positions to world space.
        /// </summary>
        public class HitTestItem
        {
            public GeometryModel3D Model { get; set; } = null!;
            public object? Tag { get; set; }
            public Rect3D Bounds { get; set; }
            public Transform3D? Transform { get; set; }
        }

        public class HitTestResult
        {
            public GeometryModel3D Model { get; set; } = null!;
            public object? Tag { get; set; }
            /// <summary>
            /// Ray parameter of the hit, in multiples of the ray's direction vector; it equals
            /// world distance only when that vector has unit length.
            /// </summary>
            public double Distance { get; set; }
            public Point3D HitPoint { get; set; }
        }

        public void Build(Model3D rootModel)
        {
            _boundsCache.Clear();

            // ToList runs the lazy collection once, which also fills the bounds cache.
            var items = CollectHitTestItems(rootModel).ToList();
            if (items.Count == 0)
            {
                _root = null;
                return;
            }

            // Calculate overall bounds for the octree
            Rect3D totalBounds = items[0].Bounds;
            foreach (var item in items.Skip(1))
            {
                totalBounds.Union(item.Bounds);
            }

            // Expand slightly to avoid boundary issues
            double expansionFactor = Math.Max(totalBounds.SizeX, Math.Max(totalBounds.SizeY, totalBounds.SizeZ)) * 0.1;
            totalBounds = new Rect3D(
                totalBounds.X - expansionFactor,
                totalBounds.Y - expansionFactor,
                totalBounds.Z - expansionFactor,
                totalBounds.SizeX + 2 * expansionFactor,
                totalBounds.SizeY + 2 * expansionFactor,
                totalBounds.SizeZ + 2 * expansionFactor);

            _root = new OctreeNode { Bounds = totalBounds };

            foreach (var item in items)
            {
                // Each item starts at the root at depth 0 and sinks to the deepest node whose box
                // fully contains it.
                Insert(_root, item, 0);
            }
        }

        private IEnumerable<HitTestItem> CollectHitTestItems(Model3D model)
        {
            return CollectHitTestItems(model, Matrix3D.Identity);
        }

        private IEnumerable<HitTestItem> CollectHitTestItems(Model3D model, Matrix3D parent)
        {
            // Only MeshGeometry3D models are collected. The transforms of enclosing Model3DGroup
            // objects are accumulated and applied to each model's bounds and transform.
            if (model is GeometryModel3D geometryModel && geometryModel.Geometry is MeshGeometry3D)
            {
                // Calculate and cache bounds
                var bounds = new MatrixTransform3D(parent).TransformBounds(geometryModel.Bounds);
                // Models with empty bounds, such as meshes without positions, are never indexed,
                // so HitTest cannot return them.
                if (!bounds.IsEmpty)
                {
                    _boundsCache[geometryModel] = bounds;
                    // Tag is whatever value the model's Tag dependency property holds, which is
                    // null when it was never set.
                    yield return new HitTestItem
                    {
                        Model = geometryModel,
                        Tag = geometryModel.GetValue(FrameworkContentElement.TagProperty),
                        Bounds = bounds,
                        Transform = new MatrixTransform3D((geometryModel.Transform ?? Transform3D.Identity).Value * parent)
                    };
                }
            }
            else if (model is Model3DGroup group)
            {
                // WPF multiplies row vectors, so the group's own transform applies first and the
                // parent's after it; children inherit the combined matrix.
                Matrix3D groupMatrix = (group.Transform ?? Transform3D.Identity).Value * parent;
                foreach (var child in group.Children)
                {
                    foreach (var item in CollectHitTestItems(child, groupMatrix))
                    {
                        yield return item;
                    }
                }
            }
        }

        private void Insert(OctreeNode node, HitTestItem item, int depth)
        {
            if (node.IsLeaf)
            {
                node.Items.Add(item);

                // Check if we need to subdivide
                if (node.Items.Count > MAX_ITEMS_PER_NODE && depth < MAX_DEPTH)
                {
                    // After the split, every item of this leaf is pushed down again. Items that
                    // fit no single child stay in this node, which is no longer a leaf but keeps
                    // its own Items list.
                    Subdivide(node);

                    // Redistribute items
                    var nodeItems = node.Items.ToList();
                    node.Items.Clear();
                    foreach (var nodeItem in nodeItems)
                    {
                        InsertIntoChildren(node, nodeItem, depth);
                    }
                }
            }
            else
            {
                InsertIntoChildren(node, item, depth);
            }
        }

        /// <summary>
        /// Children are tried in index order, and the first whose box fully contains the item's box
        /// wins. An item crossing a child boundary stays in the parent, so inner nodes can hold
        /// items too.
        /// </summary>
        private void InsertIntoChildren(OctreeNode node, HitTestItem item, int depth)
        {
            bool inserted = false;
            foreach (var child in node.Children!)
            {
                if (child.Bounds.Contains(item.Bounds))
                {
                    Insert(child, item, depth + 1);
                    inserted = true;
                    break;
                }
            }

            if (!inserted)
            {
                // Item spans multiple children, keep in parent
                node.Items.Add(item);
            }
        }

        private void Subdivide(OctreeNode node)
        {
            var bounds = node.Bounds;
            double halfX = bounds.SizeX / 2;
            double halfY = bounds.SizeY / 2;
            double halfZ = bounds.SizeZ / 2;

            // The index bits choose the half on each axis: bit 0 for X, bit 1 for Y, bit 2 for Z.
            // Example: child 5 (binary 101) takes the upper half in X and Z and the lower half in
            // Y.
            node.Children = new OctreeNode[8];
            for (int i = 0; i < 8; i++)
            {
                double offsetX = (i & 1) == 0 ? 0 : halfX;
                double offsetY = (i & 2) == 0 ? 0 : halfY;
                double offsetZ = (i & 4) == 0 ? 0 : halfZ;

                node.Children[i] = new OctreeNode
                {
                    Bounds = new Rect3D(
                        bounds.X + offsetX,
                        bounds.Y + offsetY,
                        bounds.Z + offsetZ,
                        halfX, halfY, halfZ)
                };
            }
        }

        public List<HitTestResult> HitTest(Viewport3D viewport, Point mousePosition)
        {
            var ray = Viewport3DHelper.GetRay(viewport, mousePosition);
            // An empty list comes back when no ray can be built or when no tree exists yet.
            if (ray == null || _root == null)
                return new List<HitTestResult>();

            // Query octree for potential hits
            var potentialHits = new List<HitTestItem>();
            // Candidates are later sorted by where the ray meets their box, so the loop can stop
            // at the first box that starts beyond the closest triangle hit found so far.
            QueryNode(_root, ray, potentialHits);

            // Sort by distance and perform precise hit testing
            var sortedHits = potentialHits
                .Select(item => (Item: item, Distance: GetBoundsDistance(ray, item.Bounds)))
                .OrderBy(x => x.Distance)
                .ToList();

            var results = new List<HitTestResult>();
            double minDistance = double.MaxValue;

            foreach (var hit in sortedHits)
            {
                var item = hit.Item;

                // Skip if this bounding box is farther than our closest hit
                if (hit.Distance > minDistance)
                    break;

                // Perform precise triangle intersection
                if (item.Model.Geometry is MeshGeometry3D mesh)
                {
                    if (TryHitTestTriangles(ray, mesh, item.Transform, out double distance, out Point3D hitPoint))
                    {
                        // Only hits closer than every earlier one are kept, so results are added
                        // with falling distances; the final sort puts the closest first.
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            results.Add(new HitTestResult
                            {
                                Model = item.Model,
                                Tag = item.Tag,
                                Distance = distance,
                                HitPoint = hitPoint
                            });
                        }
                    }
                }
            }

            return results.OrderBy(r => r.Distance).ToList();
        }

        private void QueryNode(OctreeNode node, Ray3D ray, List<HitTestItem> results)
        {
            // A missed node box prunes the whole subtree, including items held in inner nodes.
            if (!RayIntersectsBounds(ray, node.Bounds, out double _))
                return;

            // Check items in this node
            foreach (var item in node.Items)
            {
                // Each item is also tested against its own box, so only items whose box the ray
                // crosses become candidates.
                if (RayIntersectsBounds(ray, item.Bounds, out double _))
                {
                    results.Add(item);
                }
            }

            // Check children if not a leaf
            if (!node.IsLeaf)
            {
                foreach (var child in node.Children!)
                {
                    QueryNode(child, ray, results);
                }
            }
        }

        /// <summary>
        /// Clips the ray's parameter range against the three pairs of planes that bound the box. An
        /// axis the ray runs parallel to passes only if the origin lies between that axis's planes.
        /// Distance is the entry point when it is ahead of the origin, otherwise the exit point,
        /// which happens when the origin is inside the box. A box wholly behind the origin counts
        /// as a miss.
        /// </summary>
        private bool RayIntersectsBounds(Ray3D ray, Rect3D bounds, out double distance)
        {
            distance = double.MaxValue;

            if (bounds.IsEmpty)
                return false;

            // Ray-box intersection test
            Point3D min = new Point3D(bounds.X, bounds.Y, bounds.Z);
            Point3D max = new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ);

            // Calculate intersection distances for each axis
            double tMin = double.MinValue;
            double tMax = double.MaxValue;

            // X axis
            if (Math.Abs(ray.Direction.X) < 1e-10)
            {
                if (ray.Origin.X < min.X || ray.Origin.X > max.X)
                    return false;
            }
            else
            {
                double t1 = (min.X - ray.Origin.X) / ray.Direction.X;
                double t2 = (max.X - ray.Origin.X) / ray.Direction.X;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }

            // Y axis
            if (Math.Abs(ray.Direction.Y) < 1e-10)
            {
                if (ray.Origin.Y < min.Y || ray.Origin.Y > max.Y)
                    return false;
            }
            else
            {
                double t1 = (min.Y - ray.Origin.Y) / ray.Direction.Y;
                double t2 = (max.Y - ray.Origin.Y) / ray.Direction.Y;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }

            // Z axis
            if (Math.Abs(ray.Direction.Z) < 1e-10)
            {
                if (ray.Origin.Z < min.Z || ray.Origin.Z > max.Z)
                    return false;
            }
            else
            {
                double t1 = (min.Z - ray.Origin.Z) / ray.Direction.Z;
                double t2 = (max.Z - ray.Origin.Z) / ray.Direction.Z;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }

            // Example: origin (0,0,0), direction (1,0,0), box X 2..4 with Y and Z −1..1 gives a
            // range of 2..4 and distance 2. With the origin at X = 3 the range is −1..1 and the
            // distance is 1.
            distance = tMin > 0 ? tMin : tMax;
            return distance > 0;
        }

        private double GetBoundsDistance(Ray3D ray, Rect3D bounds)
        {
            // Yields double.MaxValue on a miss. QueryNode passes only boxes the ray meets, so
            // every candidate gets a finite value.
            RayIntersectsBounds(ray, bounds, out double distance);
            return distance;
        }

        private bool TryHitTestTriangles(Ray3D ray, MeshGeometry3D mesh, Transform3D? transform,
                                        out double distance, out Point3D hitPoint)
        {
            distance = double.MaxValue;
            hitPoint = default;

            var positions = mesh.Positions;
            var indices = mesh.TriangleIndices;

            if (positions == null || indices == null || indices.Count == 0)
                return false;

            // Transform ray to local space if needed
            Ray3D localRay = ray;
            // The ray is moved into the mesh's own space with the inverse transform, so triangles
            // can be tested on raw positions, and the direction is transformed as a vector without
            // translation. Because the map is affine, a local parameter t marks the same point on
            // the world ray, so distances stay comparable across models.
            if (transform != null && transform != Transform3D.Identity)
            {
                Matrix3D inverseTransform = transform.Value;
                inverseTransform.Invert();
                localRay = new Ray3D(
                    inverseTransform.Transform(ray.Origin),
                    inverseTransform.Transform(ray.Direction));
            }

            bool hit = false;

            // Test each triangle
            for (int i = 0; i < indices.Count; i += 3)
            {
                // Indices are read three at a time, each group forming one triangle.
                Point3D p0 = positions[indices[i]];
                Point3D p1 = positions[indices[i + 1]];
                Point3D p2 = positions[indices[i + 2]];

                if (RayTriangleIntersect(localRay, p0, p1, p2, out double t, out Point3D point))
                {
                    if (t > 0 && t < distance)
                    {
                        distance = t;
                        // The hit point is mapped back to world space with the forward transform.
                        hitPoint = transform != null ? transform.Transform(point) : point;
                        hit = true;
                    }
                }
            }

            return hit;
        }

        private bool RayTriangleIntersect(Ray3D ray, Point3D v0, Point3D v1, Point3D v2,
                                         out double t, out Point3D hitPoint)
        {
            t = 0;
            hitPoint = default;

            // Möller-Trumbore algorithm
            Vector3D edge1 = v1 - v0;
            Vector3D edge2 = v2 - v0;

            Vector3D h = Vector3D.CrossProduct(ray.Direction, edge2);
            double a = Vector3D.DotProduct(edge1, h);

            // A near zero means the ray lies in or runs parallel to the triangle's plane.
            if (a > -1e-10 && a < 1e-10)
                return false; // Ray is parallel to triangle

            double f = 1.0 / a;
            Vector3D s = ray.Origin - v0;
            double u = f * Vector3D.DotProduct(s, h);

            // u and v are barycentric coordinates. The hit is inside the triangle only when both
            // are non-negative and their sum is at most 1.
            if (u < 0.0 || u > 1.0)
                return false;

            Vector3D q = Vector3D.CrossProduct(s, edge1);
            double v = f * Vector3D.DotProduct(ray.Direction, q);

            if (v < 0.0 || u + v > 1.0)
                return false;

            t = f * Vector3D.DotProduct(edge2, q);

            // Hits at or behind the origin, with t no greater than 1e-10, are rejected.
            if (t > 1e-10)
            {
                hitPoint = ray.Origin + ray.Direction * t;
                return true;
            }

            return false;
        }

        // Utility method to get tree statistics for debugging
        public int NodeCount { get; private set; }
        /// <summary>
        /// Set by CalculateStatistics. ItemCount sums the items of all nodes, inner ones included,
        /// and MaxDepth is the depth of the deepest node, counting the root as 0.
        /// </summary>
        public int ItemCount { get; private set; }
        public int MaxDepth { get; private set; }

        public void CalculateStatistics()
        {
            NodeCount = 0;
            ItemCount = 0;
            MaxDepth = 0;

            if (_root != null)
            {
                CalculateStats(_root, 0);
            }
        }

        private void CalculateStats(OctreeNode node, int depth)
        {
            NodeCount++;
            ItemCount += node.Items.Count;
            MaxDepth = Math.Max(MaxDepth, depth);

            if (!node.IsLeaf)
            {
                foreach (var child in node.Children!)
                {
                    CalculateStats(child, depth + 1);
                }
            }
        }

        #region OctreeNode Class

        /// <summary>
        /// A node is a leaf while Children is null. After Subdivide it has eight children and may
        /// still hold items in its own list.
        /// </summary>
        private class OctreeNode
        {
            public Rect3D Bounds { get; set; }
            public List<HitTestItem> Items { get; } = new List<HitTestItem>();
            public OctreeNode[]? Children { get; set; }
            public bool IsLeaf => Children == null;
        }

        #endregion
    }
}
