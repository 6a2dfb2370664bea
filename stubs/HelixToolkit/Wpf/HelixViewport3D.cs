// Stand-in for HelixToolkit.Wpf's HelixViewport3D and CameraController: a ContentControl hosting
// a plain WPF Viewport3D with a camera, written from LANNENIA's callers (Views/Tower3DView.xaml(.cs)).
// XAML children (Visual3D) go straight into the inner Viewport3D. The mouse gives a minimal camera
// control (wheel zooms, right-drag orbits around CameraTarget, middle-drag pans); ZoomExtents frames
// the content without animation.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// The stub derives from ContentControl, not from ItemsControl as HelixToolkit's
    /// HelixViewport3D does. Its Content is the Border that wraps the inner Viewport3D, so
    /// assigning Content replaces the whole 3D view.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : ContentControl
    {
        private Point? _lastDrag;

        public HelixViewport3D()
        {
            Viewport = new Viewport3D { ClipToBounds = true };
            Viewport.Camera = CreateDefaultPerspective();
            CameraController = new CameraController(this);
            // A transparent background makes the whole area hit-testable for the routed mouse events.
            Content = new Border { Background = Brushes.Transparent, Child = Viewport };
            Focusable = true;
        }

        /// <summary>The inner WPF viewport (used for hit testing).</summary>
        public Viewport3D Viewport { get; }

        /// <summary>XAML content: Visual3D children of the inner viewport.</summary>
        public Visual3DCollection Children => Viewport.Children;

        public CameraController CameraController { get; }

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set => Viewport.Camera = value;
        }

        /// <summary>True while the camera is orthographic; setting it swaps the camera type.</summary>
        public bool Orthographic
        {
            get => Viewport.Camera is OrthographicCamera;
            set
            {
                if (value == Orthographic) return;
                var old = Camera;
                ProjectionCamera cam = value
                    ? new OrthographicCamera { Width = Math.Max(1, old?.LookDirection.Length ?? 50) }
                    : CreateDefaultPerspective();
                if (old != null)
                {
                    cam.Position = old.Position; cam.LookDirection = old.LookDirection; cam.UpDirection = old.UpDirection;
                }
                Camera = cam;
            }
        }

        private static PerspectiveCamera CreateDefaultPerspective() => new PerspectiveCamera
        {
            Position = new Point3D(30, -30, 20),
            LookDirection = new Vector3D(-30, 30, -20),
            UpDirection = new Vector3D(0, 0, 1),
            FieldOfView = 45,
            NearPlaneDistance = 0.01,
            FarPlaneDistance = 1e6
        };

        /// <summary>
        /// Frames the bounds of the viewport's children (the ground grid only if nothing else has
        /// size) by moving the camera back along its look direction. The animation time is ignored.
        /// </summary>
        public void ZoomExtents(double animationTime)
        {
            var camera = Camera;
            if (camera == null) return;
            Rect3D bounds = GetBounds(v => v is not GridLinesVisual3D);
            if (bounds.IsEmpty || bounds.SizeX + bounds.SizeY + bounds.SizeZ <= 0) bounds = GetBounds(v => true);
            if (bounds.IsEmpty) return;

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = Math.Max(new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2, 1e-3);
            var dir = camera.LookDirection;
            if (dir.LengthSquared < 1e-12) dir = new Vector3D(-1, 1, -1);
            dir.Normalize();

            double distance;
            if (camera is PerspectiveCamera pc)
            {
                double aspect = ActualHeight > 0 ? ActualWidth / ActualHeight : 1;
                double hHalf = pc.FieldOfView * Math.PI / 360;                 // horizontal half-angle
                double vHalf = Math.Atan(Math.Tan(hHalf) / Math.Max(aspect, 1e-6));
                distance = radius / Math.Sin(Math.Min(hHalf, vHalf));
            }
            else
            {
                distance = radius * 2;
                if (camera is OrthographicCamera oc)
                {
                    double aspect = ActualHeight > 0 ? ActualWidth / ActualHeight : 1;
                    oc.Width = 2 * radius * Math.Max(1, aspect);
                }
            }
            camera.Position = center - dir * distance;
            camera.LookDirection = dir * distance;
            CameraController.CameraTarget = center;
        }

        private Rect3D GetBounds(Func<Visual3D, bool> include)
        {
            Rect3D bounds = Rect3D.Empty;
            foreach (Visual3D v in Viewport.Children)
            {
                if (!include(v)) continue;
                Rect3D b = VisualTreeHelper.GetContentBounds(v);
                b.Union(VisualTreeHelper.GetDescendantBounds(v));
                var t = (v as ModelVisual3D)?.Transform;
                if (t != null && !b.IsEmpty) b = t.TransformBounds(b);
                bounds.Union(b);
            }
            return bounds;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event zooms toward CameraTarget by a fixed 15% step, whatever the size of
            // e.Delta. Unlike HelixToolkit's controller, the stub has no ZoomSensitivity setting.
            CameraController.Zoom(e.Delta > 0 ? 0.85 : 1 / 0.85);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            // Only right-drag orbit and middle-drag pan are handled. HelixToolkit's modifier-key
            // gestures, keyboard control and camera inertia are not handled.
            bool orbit = e.RightButton == MouseButtonState.Pressed, pan = e.MiddleButton == MouseButtonState.Pressed;
            if ((orbit || pan) && _lastDrag is Point last)
            {
                Vector d = p - last;
                if (orbit) CameraController.Orbit(d.X * 0.5, d.Y * 0.5);
                else CameraController.Pan(d.X, d.Y, ActualHeight);
            }
            _lastDrag = orbit || pan ? p : null;
        }
    }

    /// <summary>Stand-in camera controller: holds the orbit target and moves the host's camera.</summary>
    public class CameraController
    {
        private readonly HelixViewport3D _host;

        internal CameraController(HelixViewport3D host) => _host = host;

        public Point3D CameraTarget { get; set; }

        internal void Zoom(double factor)
        {
            var cam = _host.Camera;
            if (cam == null) return;
            if (cam is OrthographicCamera oc) { oc.Width *= factor; return; }
            Vector3D toCam = cam.Position - CameraTarget;
            if (toCam.LengthSquared < 1e-12) toCam = -cam.LookDirection;
            cam.Position = CameraTarget + toCam * factor;
            cam.LookDirection = CameraTarget - cam.Position;
        }

        internal void Orbit(double dxDegrees, double dyDegrees)
        {
            var cam = _host.Camera;
            if (cam == null) return;
            Vector3D up = cam.UpDirection.LengthSquared > 0 ? cam.UpDirection : new Vector3D(0, 0, 1);
            Vector3D right = Vector3D.CrossProduct(cam.LookDirection, up);
            var m = Matrix3D.Identity;
            m.Rotate(new Quaternion(up, -dxDegrees));
            if (right.LengthSquared > 1e-12) m.Rotate(new Quaternion(right, -dyDegrees));
            Vector3D toCam = m.Transform(cam.Position - CameraTarget);
            cam.Position = CameraTarget + toCam;
            cam.LookDirection = -toCam;
        }

        internal void Pan(double dx, double dy, double viewHeight)
        {
            var cam = _host.Camera;
            if (cam == null || viewHeight <= 0) return;
            Vector3D look = cam.LookDirection, right = Vector3D.CrossProduct(look, cam.UpDirection);
            if (right.LengthSquared < 1e-12) return;
            right.Normalize();
            Vector3D up = Vector3D.CrossProduct(right, look); up.Normalize();
            double scale = (cam is OrthographicCamera oc ? oc.Width : (cam.Position - CameraTarget).Length) / viewHeight;
            Vector3D move = (-right * dx + up * dy) * scale;
            cam.Position += move;
            CameraTarget += move;
        }
    }
}
