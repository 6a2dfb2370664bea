// Stand-in for HelixToolkit.Wpf's DefaultLights, GridLinesVisual3D and LinesVisual3D, written from
// LANNENIA's callers (Views/Tower3DView.xaml): plain ModelVisual3Ds built from WPF's own 3D types.
// Lines are drawn as thin boxes whose width follows Thickness as screen pixels would at a view that
// frames them: Thickness x the lines' extent / 800.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>An ambient light plus three directional lights.</summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            Content = new Model3DGroup
            {
                Children =
                {
                    new AmbientLight(Color.FromRgb(60, 60, 60)),
                    new DirectionalLight(Color.FromRgb(180, 180, 180), new Vector3D(-1, -1, -2)),
                    new DirectionalLight(Color.FromRgb(120, 120, 120), new Vector3D(1, 2, -1)),
                    new DirectionalLight(Color.FromRgb(60, 60, 60), new Vector3D(0, -1, 2)),
                }
            };
        }
    }

    /// <summary>A grey grid in the XY plane (Z up), 100 x 100 with a line every 5 units.</summary>
    public class GridLinesVisual3D : ModelVisual3D
    {
        public GridLinesVisual3D()
        {
            const double half = 50, step = 5, w = 0.03;
            var mesh = new MeshGeometry3D();
            for (double t = -half; t <= half + 1e-9; t += step)
            {
                LineGeometry.AddFlatQuad(mesh, new Point3D(-half, t, 0), new Point3D(half, t, 0), new Vector3D(0, w, 0));
                LineGeometry.AddFlatQuad(mesh, new Point3D(t, -half, 0), new Point3D(t, half, 0), new Vector3D(w, 0, 0));
            }
            mesh.Freeze();
            var material = new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(150, 150, 150)));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }

    /// <summary>Line segments between consecutive point pairs (0-1, 2-3, ...).</summary>
    public class LinesVisual3D : ModelVisual3D
    {
        private const double PixelsAcrossFramedView = 800; // a framed view spans the lines' extent over about this many pixels

        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            nameof(Points), typeof(Point3DCollection), typeof(LinesVisual3D), new PropertyMetadata(null, Changed));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(LinesVisual3D), new PropertyMetadata(Colors.Black, Changed));
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            nameof(Thickness), typeof(double), typeof(LinesVisual3D), new PropertyMetadata(1.0, Changed));

        public Point3DCollection Points { get => (Point3DCollection)GetValue(PointsProperty); set => SetValue(PointsProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }

        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LinesVisual3D)d).Rebuild();

        private void Rebuild()
        {
            var pts = Points;
            if (pts == null || pts.Count < 2 || Thickness <= 0) { Content = null; return; }
            var mesh = new MeshGeometry3D();
            var bounds = Rect3D.Empty;
            foreach (var p in pts) bounds.Union(p);
            double w = Thickness * new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / PixelsAcrossFramedView;
            for (int i = 0; i + 1 < pts.Count; i += 2)
                LineGeometry.AddBox(mesh, pts[i], pts[i + 1], w);
            mesh.Freeze();
            var material = new EmissiveMaterial(new SolidColorBrush(Color));
            var group = new MaterialGroup { Children = { new DiffuseMaterial(Brushes.Black), material } };
            Content = new GeometryModel3D(mesh, group) { BackMaterial = group };
        }
    }

    internal static class LineGeometry
    {
        /// <summary>A flat quad from a to b, widened by ±side/2 (both triangles CCW from +normal).</summary>
        internal static void AddFlatQuad(MeshGeometry3D mesh, Point3D a, Point3D b, Vector3D side)
        {
            int n = mesh.Positions.Count;
            Vector3D h = side / 2;
            mesh.Positions.Add(a - h); mesh.Positions.Add(b - h); mesh.Positions.Add(b + h); mesh.Positions.Add(a + h);
            foreach (int k in new[] { 0, 1, 2, 0, 2, 3 }) mesh.TriangleIndices.Add(n + k);
        }

        /// <summary>A box of square cross-section w around the segment a-b (four side faces).</summary>
        internal static void AddBox(MeshGeometry3D mesh, Point3D a, Point3D b, double w)
        {
            Vector3D dir = b - a;
            if (dir.LengthSquared < 1e-18) return;
            dir.Normalize();
            Vector3D u = Vector3D.CrossProduct(dir, Math.Abs(dir.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
            u.Normalize();
            Vector3D v = Vector3D.CrossProduct(dir, u);
            u *= w / 2; v *= w / 2;
            Vector3D[] corners = { u + v, -u + v, -u - v, u - v };
            int n = mesh.Positions.Count;
            foreach (var c in corners) { mesh.Positions.Add(a + c); mesh.Positions.Add(b + c); }
            for (int i = 0; i < 4; i++)
            {
                int a0 = n + 2 * i, b0 = a0 + 1, a1 = n + 2 * ((i + 1) % 4), b1 = a1 + 1;
                foreach (int k in new[] { a0, a1, b0, b0, a1, b1 }) mesh.TriangleIndices.Add(k);
            }
        }
    }
}
