/*
 * Draws a circle or ring in world units and tests points against it. CreateVisualCore builds a
 * ring only when InnerRadius lies strictly between zero and Radius, and otherwise builds a filled
 * ellipse. HitTest treats any positive InnerRadius as a ring.
 */
namespace LANNENIA.Rendering.PlanView.Shapes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class CircleShape : PlanViewShapeBase
    {
        private PlanViewCategory _category = PlanViewCategory.Appurtenance;

        public Point Center { get; set; }
        public double Radius { get; set; }
        public double InnerRadius { get; set; } // For hollow circles

        public override PlanViewCategory Category => _category;

        public void SetCategory(PlanViewCategory category) => _category = category;

        /// <summary>
        /// The bounds are a square of side 2 x Radius around Center, so a ring has the same bounds
        /// as a disc.
        /// </summary>
        public override Rect Bounds => new Rect(
            Center.X - Radius,
            Center.Y - Radius,
            Radius * 2,
            Radius * 2);

        protected override UIElement CreateVisualCore()
        {
            // If inner radius is defined, create a hollow circle (ring)
            if (InnerRadius > 0 && InnerRadius < Radius)
            {
                return CreateHollowCircle();
            }

            return CreateSolidCircle();
        }

        private UIElement CreateSolidCircle()
        {
            var ellipse = new Ellipse
            {
                Width = Radius * 2,
                Height = Radius * 2,
                Fill = CreateBrush(FillColor),
                Stroke = CreateBrush(EffectiveStrokeColor),
                StrokeThickness = EffectiveStrokeThickness
            };

            // An Ellipse has no centre property, so its top-left corner is placed at Center minus
            // Radius on each axis.
            Canvas.SetLeft(ellipse, Center.X - Radius);
            Canvas.SetTop(ellipse, Center.Y - Radius);

            return ellipse;
        }

        private UIElement CreateHollowCircle()
        {
            // Create outer circle
            var outerGeometry = new EllipseGeometry(new Point(0, 0), Radius, Radius);

            // Create inner circle and cut it out
            var innerGeometry = new EllipseGeometry(new Point(0, 0), InnerRadius, InnerRadius);
            // Exclude subtracts the inner disc from the outer one, leaving fill only between the
            // two radii.
            var combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, outerGeometry, innerGeometry);

            var path = new Path
            {
                Data = combinedGeometry,
                Fill = CreateBrush(FillColor),
                Stroke = CreateBrush(EffectiveStrokeColor),
                StrokeThickness = EffectiveStrokeThickness
            };

            // The ring geometry is built around the origin and moved to Center by this transform,
            // whereas the solid circle is placed with Canvas.SetLeft and SetTop.
            path.RenderTransform = new TranslateTransform(Center.X, Center.Y);
            return path;
        }

        public override bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            var dx = worldPoint.X - Center.X;
            var dy = worldPoint.Y - Center.Y;
            // Squared distances are compared, so no square root is needed.
            var distSq = dx * dx + dy * dy;
            var outerDist = Radius + tolerance;

            if (InnerRadius > 0)
            {
                // Hollow circle - point must be between inner and outer radius
                var innerDist = Math.Max(0, InnerRadius - tolerance);
                // Worked case: Radius 1, InnerRadius 0.5 and tolerance 0.1 give a hit band from
                // 0.4 to 1.1, so a point 0.45 from Center hits and one 0.3 away does not. The
                // inner limit is held at zero or above.
                return distSq <= outerDist * outerDist && distSq >= innerDist * innerDist;
            }

            return distSq <= outerDist * outerDist;
        }
    }
}
