/*
 * Draws a rectangle of Width by Height, centred on Center and turned Rotation degrees, in world
 * units. GetRotatedCorners supplies the four turned corners to both the outline path and the
 * bounding box. HitTest instead turns the point the opposite way and compares it with the unturned
 * half sizes, widened by tolerance.
 */
namespace LANNENIA.Rendering.PlanView.Shapes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class RectangleShape : PlanViewShapeBase
    {
        private PlanViewCategory _category = PlanViewCategory.Appurtenance;

        public Point Center { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }

        public override PlanViewCategory Category => _category;

        public void SetCategory(PlanViewCategory category) => _category = category;

        public override Rect Bounds
        {
            get
            {
                // Calculate axis-aligned bounding box of rotated rectangle
                var corners = GetRotatedCorners();
                // Starting from the extreme double values lets the first corner set every limit.
                var minX = double.MaxValue;
                var minY = double.MaxValue;
                var maxX = double.MinValue;
                var maxY = double.MinValue;

                foreach (var corner in corners)
                {
                    minX = Math.Min(minX, corner.X);
                    minY = Math.Min(minY, corner.Y);
                    maxX = Math.Max(maxX, corner.X);
                    maxY = Math.Max(maxY, corner.Y);
                }

                // Worked case: Width 2, Height 1 and Rotation 90 turn the corners to (±0.5, ±1)
                // around Center, so the box is 1 wide and 2 high.
                return new Rect(minX, minY, maxX - minX, maxY - minY);
            }
        }

        private Point[] GetRotatedCorners()
        {
            var halfW = Width / 2;
            var halfH = Height / 2;

            // Corners relative to center (before rotation)
            var corners = new[]
            {
                new Point(-halfW, -halfH),
                new Point(halfW, -halfH),
                new Point(halfW, halfH),
                new Point(-halfW, halfH)
            };

            // Apply rotation around origin, then translate to Center
            var rotationRad = Rotation * Math.PI / 180.0;
            // This is a rotation by +Rotation, with x' = x cos - y sin and y' = x sin + y cos.
            // Positive angles turn from +X towards +Y, the same sense as the atan2 angle that
            // MemberProjector assigns.
            var cos = Math.Cos(rotationRad);
            var sin = Math.Sin(rotationRad);

            var rotatedCorners = new Point[4];
            for (int i = 0; i < 4; i++)
            {
                var x = corners[i].X * cos - corners[i].Y * sin;
                var y = corners[i].X * sin + corners[i].Y * cos;
                rotatedCorners[i] = new Point(Center.X + x, Center.Y + y);
            }

            return rotatedCorners;
        }

        protected override UIElement CreateVisualCore()
        {
            // For proper rotation, use Path with rotated geometry
            return CreateRectanglePath();
        }

        private UIElement CreateRectanglePath()
        {
            var corners = GetRotatedCorners();

            // Create path from corners
            var figure = new PathFigure
            {
                StartPoint = new Point(corners[0].X, corners[0].Y),
                IsClosed = true,
                IsFilled = true
            };

            for (int i = 1; i < corners.Length; i++)
            {
                // Each corner is joined to the next, and IsClosed adds the edge from the last
                // corner back to the first, giving all four sides.
                figure.Segments.Add(new LineSegment(new Point(corners[i].X, corners[i].Y), true));
            }

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);

            var path = new Path
            {
                Data = geometry,
                Fill = CreateBrush(FillColor),
                Stroke = CreateBrush(EffectiveStrokeColor),
                StrokeThickness = EffectiveStrokeThickness
            };

            return path;
        }

        public override bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            // Transform point to rectangle's local coordinate system
            var dx = worldPoint.X - Center.X;
            var dy = worldPoint.Y - Center.Y;

            // Rotate point by -Rotation to align with axis-aligned rectangle
            var rotationRad = -Rotation * Math.PI / 180.0;
            var cos = Math.Cos(rotationRad);
            var sin = Math.Sin(rotationRad);

            // Turning by -Rotation undoes the corner rotation, so the rectangle becomes
            // axis-aligned around the origin and a plain range check works.
            var localX = dx * cos - dy * sin;
            var localY = dx * sin + dy * cos;

            // Check if within axis-aligned rectangle bounds (with tolerance)
            var halfW = Width / 2 + tolerance;
            var halfH = Height / 2 + tolerance;

            // Worked case: Width 2, Height 1 and tolerance 0.1 accept local points with |x| up to
            // 1.1 and |y| up to 0.6, so the hit area extends tolerance beyond every side.
            return Math.Abs(localX) <= halfW && Math.Abs(localY) <= halfH;
        }
    }
}
