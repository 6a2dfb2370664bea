using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.PlanView.Shapes;
using LANNENIA.Rendering.Helpers;

namespace LANNENIA.Rendering.PlanView.ViewModels
{
    /// <summary>
    /// ViewModel for the Plan View canvas.
    /// Manages the collection of plan view shapes and provides bounds calculation.
    /// </summary>
    public class PlanViewCanvasViewModel : INotifyPropertyChanged
    {
        private string _title = "Plan View";
        private double _elevation;
        private UnitSystem _units;
        private Rect _contentBounds = Rect.Empty;
        private Rect _appurtenanceBounds = Rect.Empty;
        private OffsetPlanGeometry? _offsetGeometry;

        /// <summary>
        /// Collection of plan view shapes to render.
        /// </summary>
        public ObservableCollection<IPlanViewShape> Shapes { get; } = new();

        /// <summary>
        /// Offset-mode geometry. Null when not in offset mode.
        /// </summary>
        public OffsetPlanGeometry? OffsetGeometry
        {
            get => _offsetGeometry;
            set
            {
                _offsetGeometry = value;
                OnPropertyChanged();
                // IsOffsetMode is derived from this field, so its notification must accompany
                // every assignment. There is no equality check, so every set raises both
                // notifications, even when the value is unchanged.
                OnPropertyChanged(nameof(IsOffsetMode));
            }
        }

        /// <summary>
        /// Optional lookup that maps a source object to its offset-view counterpart.
        /// </summary>
        public Func<object, object?>? PolarToOffsetLookup { get; set; }

        /// <summary>
        /// True when offset geometry is set.
        /// </summary>
        public bool IsOffsetMode => _offsetGeometry != null;

        /// <summary>
        /// Elevation (height) of this plan view.
        /// </summary>
        public double Elevation
        {
            get => _elevation;
            set
            {
                if (_elevation != value)
                {
                    _elevation = value;
                    OnPropertyChanged();
                    // ElevationText is built from Elevation, so bindings to it need this
                    // notification.
                    OnPropertyChanged(nameof(ElevationText));
                }
            }
        }

        /// <summary>
        /// Unit system for display.
        /// </summary>
        public UnitSystem Units
        {
            get => _units;
            set
            {
                if (_units != value)
                {
                    _units = value;
                    OnPropertyChanged();
                    // ElevationText and UnitLabel both depend on Units, so both are notified.
                    OnPropertyChanged(nameof(ElevationText));
                    OnPropertyChanged(nameof(UnitLabel));
                }
            }
        }

        /// <summary>
        /// Formatted elevation text for display.
        /// </summary>
        public string ElevationText => $"{Elevation:F2} {UnitLabel}";

        /// <summary>
        /// Unit label for display.
        /// </summary>
        public string UnitLabel => Units == UnitSystem.Metric ? "m" : "ft";

        /// <summary>
        /// Title displayed on the canvas.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Bounding box of all shape content.
        /// </summary>
        public Rect ContentBounds
        {
            get => _contentBounds;
            private set
            {
                if (_contentBounds != value)
                {
                    _contentBounds = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Bounding box of appurtenance shapes only.
        /// Union of bounds from shapes with Category == Appurtenance.
        /// </summary>
        public Rect AppurtenanceBounds
        {
            get => _appurtenanceBounds;
            private set
            {
                if (_appurtenanceBounds != value)
                {
                    _appurtenanceBounds = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the canvas has any content.
        /// </summary>
        public bool HasContent => Shapes.Count > 0;

        /// <summary>
        /// Clears all shapes from the canvas.
        /// </summary>
        public void Clear()
        {
            Shapes.Clear();
            // Bounds are reset to Empty so the next added shape seeds them, rather than being
            // unioned with the extents of shapes already removed.
            ContentBounds = Rect.Empty;
            AppurtenanceBounds = Rect.Empty;
            OnPropertyChanged(nameof(HasContent));
            ShapesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds a shape to the canvas and updates bounds.
        /// </summary>
        public void AddShape(IPlanViewShape shape)
        {
            Shapes.Add(shape);
            // Bounds only grow here. Hiding shapes or changing their geometry needs
            // RecalculateBounds to shrink the extents.
            UpdateBounds(shape.Bounds);

            // Update appurtenance bounds if shape is an appurtenance
            if (shape.Category == PlanViewCategory.Appurtenance)
            {
                UpdateAppurtenanceBounds(shape.Bounds);
            }

            // Only HasContent is raised here. ShapesChanged is raised by AddShapes and Clear.
            OnPropertyChanged(nameof(HasContent));
        }

        /// <summary>
        /// Adds multiple shapes to the canvas and updates bounds.
        /// </summary>
        public void AddShapes(IEnumerable<IPlanViewShape> shapes)
        {
            foreach (var shape in shapes)
            {
                Shapes.Add(shape);
                UpdateBounds(shape.Bounds);

                // Update appurtenance bounds if shape is an appurtenance
                if (shape.Category == PlanViewCategory.Appurtenance)
                {
                    UpdateAppurtenanceBounds(shape.Bounds);
                }
            }
            OnPropertyChanged(nameof(HasContent));
            // This is raised once, after the whole batch, rather than once per shape.
            ShapesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateBounds(Rect newBounds)
        {
            // Shapes with empty bounds are skipped, so they never affect the extents.
            if (newBounds.IsEmpty) return;

            // An Empty rect is seeded directly with the first non-empty bounds.
            if (ContentBounds.IsEmpty)
            {
                ContentBounds = newBounds;
            }
            else
            {
                ContentBounds = Rect.Union(ContentBounds, newBounds);
            }
        }

        private void UpdateAppurtenanceBounds(Rect newBounds)
        {
            if (newBounds.IsEmpty) return;

            if (AppurtenanceBounds.IsEmpty)
            {
                AppurtenanceBounds = newBounds;
            }
            else
            {
                AppurtenanceBounds = Rect.Union(AppurtenanceBounds, newBounds);
            }
        }

        /// <summary>
        /// Recalculates bounds for all shapes (useful after visibility changes).
        /// </summary>
        public void RecalculateBounds()
        {
            // Rect is a struct, so the instance Union calls below update these locals in place. A
            // union with an empty rect leaves the result unchanged.
            var totalBounds = Rect.Empty;
            var appBounds = Rect.Empty;

            foreach (var shape in Shapes)
            {
                // Include all shapes in total content bounds
                if (totalBounds.IsEmpty)
                    totalBounds = shape.Bounds;
                else
                    totalBounds.Union(shape.Bounds);

                // Include only appurtenance shapes in appurtenance bounds
                if (shape.Category == PlanViewCategory.Appurtenance)
                {
                    if (appBounds.IsEmpty)
                        appBounds = shape.Bounds;
                    else
                        appBounds.Union(shape.Bounds);
                }
            }

            // The setters raise PropertyChanged only when a value differs. With no shapes, both
            // bounds become Empty.
            ContentBounds = totalBounds;
            AppurtenanceBounds = appBounds;
        }

        /// <summary>
        /// Finds shapes that hit test at the given world point.
        /// </summary>
        public IPlanViewShape? HitTest(System.Windows.Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            // Hit test in reverse order (top-most shapes first)
            for (int i = Shapes.Count - 1; i >= 0; i--)
            {
                // Later shapes are drawn on top, so scanning from the end returns the topmost
                // match. The first hit wins, and null means nothing was hit.
                if (Shapes[i].HitTest(worldPoint, zoomScale, tolerance))
                {
                    return Shapes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Sets highlight state for shapes linked to a source object.
        /// </summary>
        public void SetHighlight(object sourceObject, bool isHighlighted)
        {
            foreach (var shape in Shapes)
            {
                // Shapes are matched by reference identity, not Equals. Every shape that shares
                // the source object is updated.
                if (ReferenceEquals(shape.SourceObject, sourceObject))
                {
                    shape.IsHighlighted = isHighlighted;
                }
            }
        }

        /// <summary>
        /// Clears all highlights.
        /// </summary>
        public void ClearHighlights()
        {
            foreach (var shape in Shapes)
            {
                // Only the shape state is changed, not the collection, so iterating with foreach
                // here does not invalidate the enumerator.
                shape.IsHighlighted = false;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised when shapes are added to or cleared from the canvas.
        /// </summary>
        public event EventHandler? ShapesChanged;
    }
}
