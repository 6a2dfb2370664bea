/*
 * Shared base for plan-view shapes that caches each shape's WPF visual. The style setters mark the
 * shape dirty only when the value actually changes. CreateVisual rebuilds through the subclass's
 * CreateVisualCore only when no visual exists yet or the shape is dirty, and otherwise returns the
 * same element. Highlighting is applied when the visual is built, as a red stroke at double
 * thickness; for example, 0.001 becomes 0.002.
 */
namespace LANNENIA.Rendering.PlanView.Shapes
{
    using System.Windows;
    using System.Windows.Media;

    public abstract class PlanViewShapeBase : IPlanViewShape
    {
        public virtual Color FillColor
        {
            get => _fillColor;
            set
            {
                if (_fillColor != value)
                {
                    _fillColor = value;
                    _isDirty = true;
                }
            }
        }

        public virtual Color StrokeColor
        {
            get => _strokeColor;
            set
            {
                if (_strokeColor != value)
                {
                    _strokeColor = value;
                    _isDirty = true;
                }
            }
        }

        public virtual double StrokeThickness
        {
            get => _strokeThickness;
            set
            {
                if (_strokeThickness != value)
                {
                    _strokeThickness = value;
                    _isDirty = true;
                }
            }
        }

        public virtual bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Setting SourceObject does not mark the shape dirty, since none of the drawing code reads
        /// it.
        /// </summary>
        public virtual object? SourceObject { get; set; }
        protected UIElement? _visual;

        /// <summary>
        /// Starts true so the first CreateVisual always builds; subclasses such as CompositeShape
        /// also set it when their own changes affect the drawing.
        /// </summary>
        protected bool _isDirty = true;
        private Color _fillColor = Colors.Gray;
        private Color _strokeColor = Colors.Black;
        private double _strokeThickness = 0.001;  // Thinner line
        private bool _isHighlighted;

        public abstract Rect Bounds { get; }
        public abstract PlanViewCategory Category { get; }

        protected abstract UIElement CreateVisualCore();
        public abstract bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1);

        /// <summary>
        /// Gets the effective stroke color accounting for highlight state.
        /// </summary>
        protected Color EffectiveStrokeColor => IsHighlighted ? Colors.Red : StrokeColor;

        /// <summary>
        /// Gets the effective stroke thickness accounting for highlight state.
        /// </summary>
        protected double EffectiveStrokeThickness => IsHighlighted ? StrokeThickness * 2 : StrokeThickness;

        public UIElement CreateVisual()
        {
            if (_visual == null || _isDirty)
            {
                _visual = CreateVisualCore();
                _isDirty = false;
            }
            return _visual;
        }

        /// <summary>
        /// Builds a separate element on each call without touching the cache, so a ghost and the
        /// cached visual can be shown at the same time.
        /// </summary>
        public UIElement CreateGhost()
        {
            // Ghost always creates fresh visual
            return CreateVisualCore();
        }

        /// <summary>
        /// Rebuilds at once only when a visual has already been made; otherwise it just leaves the
        /// shape dirty so the next CreateVisual builds it.
        /// </summary>
        public void UpdateVisual()
        {
            _isDirty = true;
            if (_visual != null)
            {
                _visual = CreateVisualCore();
                _isDirty = false;
            }
        }

        protected static SolidColorBrush CreateBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            // A frozen brush can no longer be changed, which lets WPF share it across threads and
            // skip change tracking.
            brush.Freeze();
            return brush;
        }
    }
}
