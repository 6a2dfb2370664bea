namespace LANNENIA.Rendering.PlanView.Helpers
{
    using System;
    using System.Windows;

    /// <summary>
    /// Handles coordinate transformations between world space and canvas space.
    /// World coordinates: X=East, Y=North (plan view standard)
    /// Canvas coordinates: X=Screen-X (right), Y=Screen-Y (down)
    /// </summary>
    public class CoordinateTransform
    {
        /// <summary>
        /// Scale factor: screen pixels per world unit.
        /// </summary>
        public double Scale { get; set; } = 100;

        /// <summary>
        /// Translation offset in canvas coordinates.
        /// </summary>
        public Vector Offset { get; set; } = new Vector(0, 0);

        /// <summary>
        /// Canvas/viewport size for centering calculations.
        /// </summary>
        public Size CanvasSize { get; set; } = new Size(400, 400);

        /// <summary>
        /// Converts world coordinates to canvas screen coordinates.
        /// World Y-up convention: world Y increases upward, but canvas Y increases downward.
        /// </summary>
        public Point WorldToCanvas(Point worldPoint)
        {
            double canvasX = worldPoint.X * Scale + CanvasSize.Width / 2 + Offset.X;
            // The Y axis is negated because world Y points north while canvas Y points down.
            double canvasY = -worldPoint.Y * Scale + CanvasSize.Height / 2 + Offset.Y;
            return new Point(canvasX, canvasY);
        }

        /// <summary>
        /// Converts canvas screen coordinates to world coordinates.
        /// </summary>
        public Point CanvasToWorld(Point canvasPoint)
        {
            double worldX = (canvasPoint.X - CanvasSize.Width / 2 - Offset.X) / Scale;
            // Exact inverse of WorldToCanvas. Scale must be non-zero.
            double worldY = -(canvasPoint.Y - CanvasSize.Height / 2 - Offset.Y) / Scale;
            return new Point(worldX, worldY);
        }

        /// <summary>
        /// Converts a world distance to canvas distance.
        /// </summary>
        public double WorldToCanvasDistance(double worldDistance) => worldDistance * Scale;

        /// <summary>
        /// Converts a canvas distance to world distance.
        /// </summary>
        public double CanvasToWorldDistance(double canvasDistance) => canvasDistance / Scale;

        /// <summary>
        /// Converts a world rectangle to canvas rectangle.
        /// </summary>
        public Rect WorldToCanvas(Rect worldRect)
        {
            // After the Y flip the world Top corner maps below Bottom, so Min and Abs are used to
            // re-normalise the rectangle.
            var topLeft = WorldToCanvas(new Point(worldRect.Left, worldRect.Top));
            var bottomRight = WorldToCanvas(new Point(worldRect.Right, worldRect.Bottom));
            return new Rect(
                Math.Min(topLeft.X, bottomRight.X),
                Math.Min(topLeft.Y, bottomRight.Y),
                Math.Abs(bottomRight.X - topLeft.X),
                Math.Abs(bottomRight.Y - topLeft.Y));
        }

        /// <summary>
        /// Converts a canvas rectangle to world rectangle.
        /// </summary>
        public Rect CanvasToWorld(Rect canvasRect)
        {
            var topLeft = CanvasToWorld(new Point(canvasRect.Left, canvasRect.Top));
            var bottomRight = CanvasToWorld(new Point(canvasRect.Right, canvasRect.Bottom));
            return new Rect(
                Math.Min(topLeft.X, bottomRight.X),
                Math.Min(topLeft.Y, bottomRight.Y),
                Math.Abs(bottomRight.X - topLeft.X),
                Math.Abs(bottomRight.Y - topLeft.Y));
        }

        /// <summary>
        /// Calculates scale needed to fit a bounding box within the canvas with given margin.
        /// </summary>
        public double CalculateFitScale(Rect contentBounds, double marginPercent = 0.1)
        {
            // Empty or degenerate content leaves the scale unchanged instead of dividing by zero.
            // A straight line with zero width is therefore never fitted.
            if (contentBounds.IsEmpty || contentBounds.Width <= 0 || contentBounds.Height <= 0)
                return Scale;

            if (CanvasSize.Width <= 0 || CanvasSize.Height <= 0)
                return Scale;

            // The margin is a fraction of the smaller canvas side and is applied to both axes.
            // Example: a 400 by 300 canvas at 0.1 gives a 30 px margin and a 340 by 240 usable
            // area.
            double margin = Math.Min(CanvasSize.Width, CanvasSize.Height) * marginPercent;
            double availableWidth = CanvasSize.Width - 2 * margin;
            double availableHeight = CanvasSize.Height - 2 * margin;

            if (availableWidth <= 0 || availableHeight <= 0)
                return Scale;

            double scaleX = availableWidth / contentBounds.Width;
            double scaleY = availableHeight / contentBounds.Height;
            // The smaller ratio keeps both dimensions inside the canvas.
            return Math.Min(scaleX, scaleY);
        }

        /// <summary>
        /// Calculates offset to center content in the canvas.
        /// </summary>
        public Vector CalculateCenterOffset(Rect contentBounds)
        {
            if (contentBounds.IsEmpty)
                return new Vector(0, 0);

            double contentCenterX = contentBounds.X + contentBounds.Width / 2;
            double contentCenterY = contentBounds.Y + contentBounds.Height / 2;

            // Calculate offset needed to center content
            // We want: canvasCenter + offset*Scale = worldCenter
            // So: offset = -worldCenter * Scale
            return new Vector(
                -contentCenterX * Scale,
                contentCenterY * Scale);  // Note: Y is inverted
        }

        /// <summary>
        /// Fits content to canvas by setting Scale and Offset.
        /// </summary>
        public void FitToContent(Rect contentBounds, double marginPercent = 0.1)
        {
            // The scale must be set first, because the centre offset is computed from the new
            // Scale.
            Scale = CalculateFitScale(contentBounds, marginPercent);
            Offset = CalculateCenterOffset(contentBounds);
        }

        /// <summary>
        /// Zooms around a specific canvas point.
        /// </summary>
        public void ZoomAt(double zoomFactor, Point centerCanvasPoint)
        {
            // Get world point at the zoom center before zoom
            Point beforeWorld = CanvasToWorld(centerCanvasPoint);

            // Apply zoom
            double previousScale = Scale;
            Scale *= zoomFactor;

            // Clamp scale to reasonable range, widened to include the scale before this zoom
            Scale = Math.Max(Math.Min(1, previousScale), Math.Min(Math.Max(10000, previousScale), Scale));

            // Calculate where the world point should be after zoom
            double canvasXAfter = beforeWorld.X * Scale + CanvasSize.Width / 2 + Offset.X;
            double canvasYAfter = -beforeWorld.Y * Scale + CanvasSize.Height / 2 + Offset.Y;

            // Adjust offset to keep the zoom center fixed
            double offsetAdjustX = centerCanvasPoint.X - canvasXAfter;
            double offsetAdjustY = centerCanvasPoint.Y - canvasYAfter;

            Offset = new Vector(Offset.X + offsetAdjustX, Offset.Y + offsetAdjustY);
        }

        /// <summary>
        /// Pans by a canvas delta.
        /// </summary>
        public void Pan(Vector deltaCanvas)
        {
            // Offset is in canvas pixels, so the pan speed does not depend on zoom.
            Offset += deltaCanvas;
        }

        /// <summary>
        /// Creates a copy of this transform.
        /// </summary>
        public CoordinateTransform Clone()
        {
            // Vector, Size and double are value types, so the clone is fully independent of this
            // transform.
            return new CoordinateTransform
            {
                Scale = Scale,
                Offset = Offset,
                CanvasSize = CanvasSize
            };
        }
    }
}
