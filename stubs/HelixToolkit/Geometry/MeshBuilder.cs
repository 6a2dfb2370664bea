// Stand-in for HelixToolkit.Geometry's MeshBuilder and MeshGeometry3D, written from LANNENIA's
// callers (CrossSections/CrossSectionProfileBase.cs, Profiles/HSSProfile.cs, PipeProfile.cs,
// SolidRoundProfile.cs). Vectors are System.Numerics. Sections are swept along a path in the frame
// x = sectionXAxis (made perpendicular to the path), y = forward x x, so a section that is CCW in
// (x, y) gets outward-facing walls; that frame matches the callers' own caps. Normals, when asked
// for, are computed per vertex from the triangles in ToMesh. Texture coordinates are not built.
using System.Numerics;

namespace HelixToolkit.Geometry
{
    /// <summary>The mesh produced by <see cref="MeshBuilder.ToMesh"/>.</summary>
    public class MeshGeometry3D
    {
        public List<Vector3> Positions { get; set; } = new();
        public List<int> TriangleIndices { get; set; } = new();
        public List<Vector3>? Normals { get; set; }
    }

    public class MeshBuilder
    {
        private readonly bool _generateNormals;

        public MeshBuilder() : this(true, true, false) { }

        public MeshBuilder(bool generateNormals = true, bool generateTexCoords = true, bool tangentSpace = false)
        {
            _generateNormals = generateNormals;
            if (generateNormals) Normals = new List<Vector3>();
        }

        public List<Vector3> Positions { get; } = new();
        public List<int> TriangleIndices { get; } = new();
        /// <summary>Null unless built with generateNormals; filled by <see cref="ToMesh"/>.</summary>
        public List<Vector3>? Normals { get; }

        /// <summary>Sweeps <paramref name="section"/> along <paramref name="path"/> (texture values ignored).</summary>
        public void AddTube(IList<Vector3> path, IList<float>? values, IList<float>? sectionScales,
            IList<Vector2> section, Vector3? sectionXAxis, bool isTubeClosed, bool isSectionClosed,
            bool frontCap = false, bool backCap = false)
        {
            int np = path.Count, ns = section.Count;
            if (np < 2 || ns < 2) return;
            int first = Positions.Count;
            Vector3 prevX = Vector3.Zero;
            var frames = new (Vector3 X, Vector3 Y, Vector3 F)[np];
            for (int i = 0; i < np; i++)
            {
                Vector3 fwd = isTubeClosed
                    ? path[(i + 1) % np] - path[(i - 1 + np) % np]
                    : path[Math.Min(i + 1, np - 1)] - path[Math.Max(i - 1, 0)];
                fwd = SafeNormalize(fwd, i > 0 ? frames[i - 1].F : Vector3.UnitZ);
                Vector3 x = sectionXAxis ?? (i > 0 ? prevX : AnyPerpendicular(fwd));
                x -= fwd * Vector3.Dot(x, fwd);
                x = x.LengthSquared() > 1e-12f ? Vector3.Normalize(x) : (i > 0 ? prevX : AnyPerpendicular(fwd));
                prevX = x;
                frames[i] = (x, Vector3.Cross(fwd, x), fwd);
                float s = sectionScales != null && sectionScales.Count > i ? sectionScales[i] : 1f;
                foreach (var p in section)
                    Positions.Add(path[i] + (x * p.X + frames[i].Y * p.Y) * s);
            }

            int segs = isTubeClosed ? np : np - 1, sides = isSectionClosed ? ns : ns - 1;
            for (int i = 0; i < segs; i++)
            {
                int r0 = first + i * ns, r1 = first + ((i + 1) % np) * ns;
                for (int j = 0; j < sides; j++)
                {
                    int j1 = (j + 1) % ns;
                    AddTriangle(r0 + j, r0 + j1, r1 + j);
                    AddTriangle(r0 + j1, r1 + j1, r1 + j);
                }
            }

            if (frontCap) AddCap(section, frames[0], path[0], FirstScale(sectionScales, 0), reverse: true);
            if (backCap) AddCap(section, frames[np - 1], path[np - 1], FirstScale(sectionScales, np - 1), reverse: false);
        }

        /// <summary>A circular tube of the given diameter with <paramref name="thetaDiv"/> sides.</summary>
        public void AddTube(IList<Vector3> path, float diameter, int thetaDiv, bool isTubeClosed,
            bool frontCap = false, bool backCap = false)
        {
            AddTube(path, null, null, Circle(diameter / 2, thetaDiv), null, isTubeClosed, true, frontCap, backCap);
        }

        public void AddCylinder(Vector3 p1, Vector3 p2, float radius, int thetaDiv, bool cap1, bool cap2)
        {
            AddTube(new[] { p1, p2 }, null, null, Circle(radius, thetaDiv), null, false, true, cap1, cap2);
        }

        /// <summary>
        /// A flat polygon at origin + axisX * p.X + axisY * p.Y, triangulated by ear clipping. A last
        /// point that repeats the first is dropped; the triangles keep the winding of the input.
        /// </summary>
        public void AddPolygon(IList<Vector2> points, Vector3 axisX, Vector3 axisY, Vector3 origin)
        {
            var pts = new List<Vector2>(points);
            if (pts.Count > 1 && pts[0] == pts[^1]) pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3) return;
            int first = Positions.Count;
            foreach (var p in pts) Positions.Add(origin + axisX * p.X + axisY * p.Y);
            foreach (var (a, b, c) in Triangulate(pts)) AddTriangle(first + a, first + b, first + c);
        }

        public MeshGeometry3D ToMesh()
        {
            List<Vector3>? normals = null;
            if (_generateNormals)
            {
                var acc = new Vector3[Positions.Count];
                for (int t = 0; t + 2 < TriangleIndices.Count; t += 3)
                {
                    int a = TriangleIndices[t], b = TriangleIndices[t + 1], c = TriangleIndices[t + 2];
                    Vector3 n = Vector3.Cross(Positions[b] - Positions[a], Positions[c] - Positions[a]); // area-weighted
                    acc[a] += n; acc[b] += n; acc[c] += n;
                }
                Normals!.Clear();
                foreach (var n in acc) Normals.Add(n.LengthSquared() > 0 ? Vector3.Normalize(n) : Vector3.UnitZ);
                normals = new List<Vector3>(Normals);
            }
            return new MeshGeometry3D
            {
                Positions = new List<Vector3>(Positions),
                TriangleIndices = new List<int>(TriangleIndices),
                Normals = normals
            };
        }

        private void AddTriangle(int a, int b, int c)
        {
            TriangleIndices.Add(a); TriangleIndices.Add(b); TriangleIndices.Add(c);
        }

        private void AddCap(IList<Vector2> section, (Vector3 X, Vector3 Y, Vector3 F) frame, Vector3 center, float scale, bool reverse)
        {
            // Ear clipping keeps the section's winding, which faces +F for a CCW section.
            var pts = section.Select(p => p * scale).ToList();
            if (pts.Count > 1 && pts[0] == pts[^1]) pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3) return;
            bool ccw = SignedArea(pts) > 0;
            int first = Positions.Count;
            foreach (var p in pts) Positions.Add(center + frame.X * p.X + frame.Y * p.Y);
            foreach (var (a, b, c) in Triangulate(pts))
            {
                // Front cap must face -F, back cap +F, whatever the section's winding.
                if (reverse == ccw) AddTriangle(first + a, first + c, first + b);
                else AddTriangle(first + a, first + b, first + c);
            }
        }

        private static float FirstScale(IList<float>? scales, int i) => scales != null && scales.Count > i ? scales[i] : 1f;

        private static List<Vector2> Circle(float radius, int thetaDiv)
        {
            int n = Math.Max(thetaDiv, 3);
            var pts = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
            {
                double a = 2 * Math.PI * i / n;
                pts.Add(new Vector2((float)(radius * Math.Cos(a)), (float)(radius * Math.Sin(a))));
            }
            return pts;
        }

        private static Vector3 SafeNormalize(Vector3 v, Vector3 fallback) =>
            v.LengthSquared() > 1e-20f ? Vector3.Normalize(v) : fallback;

        private static Vector3 AnyPerpendicular(Vector3 n) =>
            Vector3.Normalize(Vector3.Cross(n, Math.Abs(n.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY));

        private static float SignedArea(IList<Vector2> p)
        {
            float a = 0;
            for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; }
            return a / 2;
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        /// <summary>Ear clipping of a simple polygon; triangles follow the input winding.</summary>
        private static IEnumerable<(int, int, int)> Triangulate(IList<Vector2> p)
        {
            bool ccw = SignedArea(p) >= 0;
            var idx = Enumerable.Range(0, p.Count).ToList();
            if (!ccw) idx.Reverse(); // work in CCW order
            Vector2 min = p[0], max = p[0];
            foreach (var q in p) { min = Vector2.Min(min, q); max = Vector2.Max(max, q); }
            float eps = 1e-7f * (max - min).LengthSquared();
            var tris = new List<(int, int, int)>();
            while (idx.Count > 3)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count && !clipped; i++)
                {
                    int ia = idx[(i - 1 + idx.Count) % idx.Count], ib = idx[i], ic = idx[(i + 1) % idx.Count];
                    float turn = Cross(p[ia], p[ib], p[ic]);
                    if (Math.Abs(turn) <= eps) { idx.RemoveAt(i); clipped = true; break; } // collinear: drop
                    if (turn < 0) continue;                                                  // reflex
                    bool inside = idx.Any(k => k != ia && k != ib && k != ic &&
                        Cross(p[ia], p[ib], p[k]) > eps && Cross(p[ib], p[ic], p[k]) > eps && Cross(p[ic], p[ia], p[k]) > eps);
                    if (inside) continue;
                    tris.Add((ia, ib, ic));
                    idx.RemoveAt(i);
                    clipped = true;
                }
                if (!clipped) break; // not simple: fan the remainder below
            }
            for (int i = 1; i + 1 < idx.Count; i++) tris.Add((idx[0], idx[i], idx[i + 1]));
            return ccw ? tris : tris.Select(t => (t.Item1, t.Item3, t.Item2));
        }
    }
}
