/*
 * Draws a member's cross-section outline at a plan position, turned by Rotation degrees, and tests
 * points against the filled outline. Drawing, bounds and hit testing all use one placement: the
 * outline is turned about its own origin by -Rotation and then moved to Position. When no outline
 * is set, the shape draws a small red cross and uses a plain distance test instead.
 */
namespace LANNENIA.Rendering.PlanView.Shapes
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using LANNENIA.Core.Models;
    using System.Windows.Shapes;
    using System.Windows.Controls;

    public class ProfileShape : PlanViewShapeBase
    {
        /// <summary>
        /// Unlike the other shapes, this one starts at default(PlanViewCategory) until SetCategory
        /// is called.
        /// </summary>
        private PlanViewCategory _category;

        public Point Position { get; set; }
        public double Rotation { get; set; }
        public Geometry? ProfileGeometry { get; set; }
        public Material? Material { get; set; }

        public override PlanViewCategory Category => _category;
        public void SetCategory(PlanViewCategory category) => _category = category;

        public override Rect Bounds
        {
            get
            {
                // With no outline, the bounds collapse to a zero-size box at Position.
                if (ProfileGeometry == null)
                    return new Rect(Position.X, Position.Y, 0, 0);

                var local = ProfileGeometry.Bounds;
                // The bounds rotate by -Rotation, the same angle used for drawing and hit
                // testing.
                var rotatedBounds = new RotateTransform(-Rotation).TransformBounds(local);

                // TransformBounds gives the axis-aligned box around the turned outline, which is
                // then shifted by Position; once the outline is turned, this box can be larger
                // than the outline.
                return new Rect(
                    Position.X + rotatedBounds.X,
                    Position.Y + rotatedBounds.Y,
                    rotatedBounds.Width,
                    rotatedBounds.Height);
            }
        }

        protected override UIElement CreateVisualCore()
        {
            if (ProfileGeometry == null)
            {
                // Fallback: create a small X marker
                return CreateFallbackVisual();
            }

            // The Path receives its own copy, so the ProfileGeometry instance itself is not
            // attached to this visual.
            var cloned = ProfileGeometry.Clone();

            // Children of a TransformGroup apply in order, so the outline turns about its local
            // origin before it is moved; in the reverse order it would swing around the world
            // origin.
            var transform = new TransformGroup();
            transform.Children.Add(new RotateTransform(-Rotation));
            transform.Children.Add(new TranslateTransform(Position.X, Position.Y));

            var path = new Path
            {
                Data = cloned,
                Fill = CreateBrush(FillColor),
                Stroke = CreateBrush(EffectiveStrokeColor),
                StrokeThickness = EffectiveStrokeThickness,
                RenderTransform = transform
            };

            return path;
        }

        private UIElement CreateFallbackVisual()
        {
            var geometry = new GeometryGroup();
            // Each arm reaches 0.1 world units from Position along the diagonals, so the cross
            // covers 0.2 by 0.2.
            double size = 0.1;
            geometry.Children.Add(new LineGeometry(new Point(-size, -size), new Point(size, size)));
            geometry.Children.Add(new LineGeometry(new Point(-size, size), new Point(size, -size)));

            var path = new Path
            {
                Data = geometry,
                Stroke = CreateBrush(Colors.Red),
                StrokeThickness = EffectiveStrokeThickness * 2,
                RenderTransform = new TranslateTransform(Position.X, Position.Y)
            };
            return path;
        }

        public override bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            // Transform world point to shape's local coordinate system (accounting for rotation)
            if (ProfileGeometry == null)
            {
                // Fallback: simple distance check from position
                var dx = worldPoint.X - Position.X;
                var dy = worldPoint.Y - Position.Y;
                // Without an outline, the point hits when it lies within tolerance of Position.
                return Math.Sqrt(dx * dx + dy * dy) <= tolerance;
            }

            // Translate point to shape's local origin
            var translatedX = worldPoint.X - Position.X;
            var translatedY = worldPoint.Y - Position.Y;

            // Rotate by inverse of shape rotation, which is drawn as RotateTransform(-Rotation)
            var rotationRad = -Rotation * Math.PI / 180.0;
            // Worked case: with Rotation 90, a point 1 unit along +X from Position gives
            // rotationRad -pi/2, cos 0 and sin -1, so the local point is (0, 1). That is the
            // outline point that RotateTransform(-90) carries to (1, 0).
            var cos = Math.Cos(rotationRad);
            var sin = Math.Sin(rotationRad);

            // Inverse rotation: transpose of rotation matrix
            var localX = translatedX * cos + translatedY * sin;
            var localY = -translatedX * sin + translatedY * cos;

            // FillContains checks the filled interior, passing 1/zoomScale as its absolute
            // tolerance, for example 0.01 at a zoomScale of 100.
            var localPoint = new Point(localX, localY);

            // Check if point is inside the geometry
            bool isInside = ProfileGeometry.FillContains(localPoint, 1.0 / zoomScale, ToleranceType.Absolute);

            return isInside;
        }
    }
}
