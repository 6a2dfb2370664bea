// Stand-in for HelixToolkit.Wpf's Viewport3DHelper (FindHits, GetRay) and Ray3D, written from
// LANNENIA's callers (Views/Tower3DView.xaml.cs GetHitMember/GetHitTag, Common/OptimizedHitTester.cs).
// FindHits uses WPF's own VisualTreeHelper.HitTest; GetRay unprojects a screen point through a
// perspective or orthographic camera.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>A ray with an origin and a (not necessarily unit) direction.</summary>
    public class Ray3D
    {
        public Ray3D(Point3D origin, Vector3D direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Point3D Origin { get; set; }
        public Vector3D Direction { get; set; }
    }

    public static class Viewport3DHelper
    {
        /// <summary>One mesh hit, as returned by <see cref="FindHits"/>.</summary>
        public class HitResult
        {
            public Model3D Model { get; init; }
            public double Distance { get; init; }
        }

        /// <summary>All mesh hits under the position, nearest first.</summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            if (viewport == null) return hits;
            VisualTreeHelper.HitTest(viewport, null, r =>
            {
                if (r is RayMeshGeometry3DHitTestResult m)
                    hits.Add(new HitResult { Model = m.ModelHit, Distance = m.DistanceToRayOrigin });
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            hits.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            return hits;
        }

        /// <summary>The world-space ray through a viewport position, or null if it cannot be formed.</summary>
        public static Ray3D GetRay(Viewport3D viewport, Point position)
        {
            if (viewport?.Camera is not ProjectionCamera cam) return null;
            double w = viewport.ActualWidth, h = viewport.ActualHeight;
            if (w <= 0 || h <= 0) return null;

            Vector3D look = cam.LookDirection, right = Vector3D.CrossProduct(look, cam.UpDirection);
            if (look.LengthSquared < 1e-18 || right.LengthSquared < 1e-18) return null;
            look.Normalize(); right.Normalize();
            Vector3D up = Vector3D.CrossProduct(right, look);

            double x = 2 * position.X / w - 1, y = 1 - 2 * position.Y / h; // -1..1, y up
            Point3D origin;
            Vector3D dir;
            if (cam is PerspectiveCamera pc)
            {
                double t = Math.Tan(pc.FieldOfView * Math.PI / 360); // WPF's FieldOfView is horizontal
                origin = cam.Position;
                dir = look + right * (x * t) + up * (y * t * h / w);
            }
            else if (cam is OrthographicCamera oc)
            {
                double half = oc.Width / 2;
                origin = cam.Position + right * (x * half) + up * (y * half * h / w);
                // A negative near plane draws content behind the camera, so the ray starts there.
                if (oc.NearPlaneDistance < 0 && !double.IsInfinity(oc.NearPlaneDistance)) origin += look * oc.NearPlaneDistance;
                dir = look;
            }
            else return null;

            if (cam.Transform != null && !cam.Transform.Value.IsIdentity)
            {
                var m = cam.Transform.Value;
                origin = m.Transform(origin);
                dir = m.Transform(dir);
            }
            dir.Normalize();
            return new Ray3D(origin, dir);
        }
    }
}
