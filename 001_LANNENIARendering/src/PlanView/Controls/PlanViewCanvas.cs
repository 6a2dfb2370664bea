using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.PlanView.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;
using LANNENIA.Rendering.PlanView.ViewModels;
using LANNENIA.Rendering.Services;

namespace LANNENIA.Rendering.PlanView.Controls
{
    /// <summary>
    /// Draws the shapes of its PlanViewCanvasViewModel (the DataContext). Shape visuals are in world
    /// units (X east, Y north), so they sit in an inner canvas whose MatrixTransform applies the
    /// CoordinateTransform's scale, Y flip and offset. Middle or right drag pans, the wheel zooms,
    /// hovering an appurtenance highlights it, and a left drag moves it: on drop the model location
    /// (or, in offset mode, the offset source row) is updated and ObjectPropertiesChanged and
    /// AutoApplyRequested are raised.
    /// </summary>
    public class PlanViewCanvas : Canvas
    {
        public class ObjectPropertiesChangedEventArgs : EventArgs
        {
            public ObjectPropertiesChangedEventArgs(object changedObject) => ChangedObject = changedObject;

            /// <summary>
            /// The model object whose properties were changed: the polar object, or its offset
            /// source row in offset mode.
            /// </summary>
            public object ChangedObject { get; }
        }

        public class AutoApplyEventArgs : EventArgs
        {
            public AutoApplyEventArgs(object changedObject) => ChangedObject = changedObject;

            /// <summary>
            /// Same object as in ObjectPropertiesChanged.
            /// </summary>
            public object ChangedObject { get; }
        }

        /// <summary>
        /// Raised after a drag has changed an object's location.
        /// </summary>
        public event EventHandler<ObjectPropertiesChangedEventArgs> ObjectPropertiesChanged;

        /// <summary>
        /// Raised after ObjectPropertiesChanged, asking the host to apply and rebuild.
        /// </summary>
        public event EventHandler<AutoApplyEventArgs> AutoApplyRequested;

        private const double ZoomStep = 1.2;
        private const double HitTolerancePixels = 4;

        private readonly CoordinateTransform _transform = new CoordinateTransform();
        private readonly MatrixTransform _worldMatrix = new MatrixTransform();
        private readonly TranslateTransform _ghostOffset = new TranslateTransform();
        private readonly Canvas _worldLayer = new Canvas();
        private readonly Canvas _ghostLayer = new Canvas { Opacity = 0.5, IsHitTestVisible = false };
        private readonly Polyline _guide = new Polyline
        {
            Stroke = Brushes.DarkOrange,
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 4, 2 },
            IsHitTestVisible = false
        };
        private readonly TextBlock _titleText = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly TextBlock _elevationText = new TextBlock();
        private readonly TextBlock _statusText = new TextBlock { Foreground = Brushes.DarkOrange, IsHitTestVisible = false };

        private PlanViewCanvasViewModel _viewModel;
        // Shapes the builders drew highlighted (the selection); restored when the hover ends.
        private List<IPlanViewShape> _builtHighlights = new List<IPlanViewShape>();
        private object _hoverSource;
        private bool _fitPending = true;
        private MouseButton? _panButton;
        private Point _lastPanPoint;
        private object _dragSource;
        private Point _dragStart;
        // The grab point in world units, so zooming during a drag keeps the delta right.
        private Point _dragStartWorld;
        private bool _isDragging;

        public PlanViewCanvas()
        {
            Background = Brushes.White;
            ClipToBounds = true;

            _worldLayer.RenderTransform = _worldMatrix;
            _ghostLayer.RenderTransform = new TransformGroup { Children = { _ghostOffset, _worldMatrix } };
            var labels = new StackPanel { Margin = new Thickness(6), IsHitTestVisible = false, Children = { _titleText, _elevationText } };
            SetLeft(_statusText, 6);
            SetBottom(_statusText, 6);
            Children.Add(_worldLayer);
            Children.Add(_ghostLayer);
            Children.Add(_guide);
            Children.Add(labels);
            Children.Add(_statusText);

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Redraws the shapes and fits their bounds into the canvas. Deferred until the canvas
        /// has a size, e.g. while it sits in a zero-width column.
        /// </summary>
        public void ZoomToFit()
        {
            RenderShapes();
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                _fitPending = true;
                return;
            }

            _fitPending = false;
            _transform.CanvasSize = new Size(ActualWidth, ActualHeight);
            var bounds = _viewModel?.ContentBounds ?? Rect.Empty;
            if (bounds.IsEmpty)
            {
                _transform.Offset = new Vector(0, 0);
            }
            else
            {
                // CalculateFitScale ignores degenerate bounds, so a point or a line gets some extent.
                bounds.Inflate(bounds.Width > 0 ? 0 : 0.5, bounds.Height > 0 ? 0 : 0.5);
                _transform.FitToContent(bounds);
            }
            UpdateWorldMatrix();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EndInteraction();
            // The hover highlight is taken off the old view model's shapes before it is released.
            UpdateHover(null);
            if (_viewModel != null)
                _viewModel.ShapesChanged -= OnShapesChanged;

            _viewModel = e.NewValue as PlanViewCanvasViewModel;
            if (_viewModel != null)
            {
                _viewModel.ShapesChanged += OnShapesChanged;
                _titleText.SetBinding(TextBlock.TextProperty, new Binding(nameof(PlanViewCanvasViewModel.Title)) { Source = _viewModel });
                _elevationText.SetBinding(TextBlock.TextProperty, new Binding(nameof(PlanViewCanvasViewModel.ElevationText)) { Source = _viewModel });
            }
            else
            {
                BindingOperations.ClearBinding(_titleText, TextBlock.TextProperty);
                BindingOperations.ClearBinding(_elevationText, TextBlock.TextProperty);
                _titleText.Text = _elevationText.Text = string.Empty;
            }
            OnShapesChanged(this, EventArgs.Empty);
        }

        private void OnShapesChanged(object sender, EventArgs e)
        {
            EndInteraction();
            // A hover highlight is undone first so it is not taken for a built one.
            if (_hoverSource != null)
                UpdateHover(null);
            _builtHighlights = _viewModel?.Shapes.Where(s => s.IsHighlighted).ToList() ?? new List<IPlanViewShape>();
            ZoomToFit();
        }

        private void RenderShapes()
        {
            _worldLayer.Children.Clear();
            if (_viewModel == null) return;
            foreach (var shape in _viewModel.Shapes)
                _worldLayer.Children.Add(BuildVisual(shape, false));
        }

        /// <summary>
        /// Composite shapes are assembled here from their children, with the composite's highlight
        /// pushed down, because CompositeShape's own visual reuses the children's cached visuals,
        /// which may still sit in an earlier canvas.
        /// </summary>
        private static UIElement BuildVisual(IPlanViewShape shape, bool ghost)
        {
            if (shape is CompositeShape composite)
            {
                var canvas = new Canvas();
                foreach (var child in composite.Children)
                {
                    child.IsHighlighted = composite.IsHighlighted;
                    canvas.Children.Add(BuildVisual(child, ghost));
                }
                return canvas;
            }

            if (ghost)
                return shape.CreateGhost();

            // CreateVisual returns the cached element while the shape is unchanged.
            var visual = shape.CreateVisual();
            if (VisualTreeHelper.GetParent(visual) is Panel parent)
                parent.Children.Remove(visual);
            return visual;
        }

        private void UpdateWorldMatrix()
        {
            var origin = _transform.WorldToCanvas(new Point(0, 0));
            _worldMatrix.Matrix = new Matrix(_transform.Scale, 0, 0, -_transform.Scale, origin.X, origin.Y);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (_fitPending)
            {
                ZoomToFit();
                return;
            }
            // Offset is relative to the canvas centre, so the view stays centred.
            _transform.CanvasSize = sizeInfo.NewSize;
            UpdateWorldMatrix();
        }

        #region Mouse

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (_viewModel == null || IsMouseCaptured) return;

            var position = e.GetPosition(this);
            if (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Right)
            {
                _panButton = e.ChangedButton;
                _lastPanPoint = position;
                Cursor = Cursors.ScrollAll;
                CaptureMouse();
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                var source = HitMovableSource(position);
                UpdateHover(source);
                if (source != null)
                {
                    // The drag starts once the mouse has moved past the system drag distance.
                    _dragSource = source;
                    _dragStart = position;
                    _dragStartWorld = _transform.CanvasToWorld(position);
                    CaptureMouse();
                    e.Handled = true;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var position = e.GetPosition(this);
            if (_panButton != null)
            {
                _transform.Pan(position - _lastPanPoint);
                _lastPanPoint = position;
                UpdateWorldMatrix();
            }
            else if (_dragSource != null)
            {
                var moved = position - _dragStart;
                if (!_isDragging && (Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance
                                     || Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance))
                {
                    BeginDrag();
                }
                if (_isDragging)
                    UpdateDrag(position);
            }
            else
            {
                var source = HitMovableSource(position);
                UpdateHover(source);
                Cursor = source != null ? Cursors.Hand : null;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (_panButton == e.ChangedButton)
            {
                EndInteraction();
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Left && _dragSource != null)
            {
                var source = _dragSource;
                bool dragged = _isDragging;
                var delta = WorldDelta(e.GetPosition(this));
                // Interaction state is cleared before the events, whose handlers rebuild the shapes.
                EndInteraction();
                if (dragged)
                    MoveObject(source, delta);
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_viewModel == null) return;
            var position = e.GetPosition(this);
            _transform.ZoomAt(e.Delta > 0 ? ZoomStep : 1 / ZoomStep, position);
            UpdateWorldMatrix();
            if (_isDragging)
                UpdateDrag(position);
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (!IsMouseCaptured)
                UpdateHover(null);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            EndInteraction();
        }

        private void EndInteraction()
        {
            _panButton = null;
            _dragSource = null;
            _isDragging = false;
            _ghostLayer.Children.Clear();
            _guide.Points.Clear();
            _statusText.Text = string.Empty;
            Cursor = null;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        #endregion

        #region Hover and drag

        private object HitMovableSource(Point canvasPoint)
        {
            if (_viewModel == null) return null;
            var shape = _viewModel.HitTest(_transform.CanvasToWorld(canvasPoint), _transform.Scale,
                HitTolerancePixels / _transform.Scale);
            return shape != null && IsMovable(shape.SourceObject) ? shape.SourceObject : null;
        }

        private bool IsMovable(object source) => ResolveEditTarget(source) != null;

        /// <summary>
        /// The object a drag of this source edits: the appurtenance itself, or in offset mode its
        /// offset source row. Ladders and transmission lines map to their lowest row only, so in
        /// offset mode they can be moved only in the view at that row's elevation.
        /// </summary>
        private object ResolveEditTarget(object source)
        {
            if (_viewModel == null || source is not (DiscreteApp or Ladder or TxLine or Antenna or AntennaMount or MicrowaveAntenna))
                return null;
            if (!_viewModel.IsOffsetMode)
                return source;

            var offsetSource = _viewModel.PolarToOffsetLookup?.Invoke(source);
            float? rowElevation = offsetSource switch
            {
                LadderOffset o => o.Elevation,
                TxLineOffset o => o.Elevation,
                _ => null
            };
            return rowElevation == null || Math.Abs(rowElevation.Value - _viewModel.Elevation) < 1e-3 ? offsetSource : null;
        }

        /// <summary>
        /// Highlights only the hovered object; with nothing hovered, the builders' highlights
        /// come back.
        /// </summary>
        private void UpdateHover(object source)
        {
            if (_viewModel == null || ReferenceEquals(source, _hoverSource)) return;
            _hoverSource = source;
            _viewModel.ClearHighlights();
            if (source != null)
                _viewModel.SetHighlight(source, true);
            else
                _builtHighlights.ForEach(s => s.IsHighlighted = true);
            RenderShapes();
        }

        private void BeginDrag()
        {
            _isDragging = true;
            Cursor = Cursors.SizeAll;
            foreach (var shape in _viewModel.Shapes.Where(s => ReferenceEquals(s.SourceObject, _dragSource)))
                _ghostLayer.Children.Add(BuildVisual(shape, true));
        }

        private Vector WorldDelta(Point canvasPoint) =>
            _transform.CanvasToWorld(canvasPoint) - _dragStartWorld;

        /// <summary>
        /// Moves the ghost and shows where the object would go: the polar distance and azimuth,
        /// or the face and leg offsets with a line to the face and along it to the leg.
        /// </summary>
        private void UpdateDrag(Point canvasPoint)
        {
            var delta = WorldDelta(canvasPoint);
            _ghostOffset.X = delta.X;
            _ghostOffset.Y = delta.Y;
            _guide.Points.Clear();
            if (!TryGetLocation(_dragSource, out var location)) return;

            var target = location + delta;
            var geometry = _viewModel.OffsetGeometry;
            if (_viewModel.IsOffsetMode && geometry != null)
            {
                var near = geometry.FindNearestFaceAndLeg(target);
                _statusText.Text = $"Face {near.faceAzDeg:F1}°  offset {near.distToFace:F3}    " +
                                   $"Leg {near.legAzDeg:F1}°  offset {near.distToLeg:F3}";
                foreach (var p in new[] { target, near.projectedWorldPos, near.legWorldPos })
                    _guide.Points.Add(_transform.WorldToCanvas(p));
            }
            else
            {
                var (distance, azimuth) = ToPolar(target);
                _statusText.Text = $"Distance {distance:F3}    Azimuth {azimuth:F2}°";
                _guide.Points.Add(_transform.WorldToCanvas(new Point(0, 0)));
                _guide.Points.Add(_transform.WorldToCanvas(target));
            }
        }

        #endregion

        #region Model update

        /// <summary>
        /// True when this canvas shows the top end of a ladder or transmission line.
        /// </summary>
        private bool IsTopView(object source)
        {
            double elevation = _viewModel.Elevation;
            return source switch
            {
                Ladder l => Math.Abs(elevation - l.ElevationTop) < Math.Abs(elevation - l.ElevationBottom),
                TxLine t => Math.Abs(elevation - t.ElevationTop) < Math.Abs(elevation - t.ElevationBottom),
                _ => false
            };
        }

        /// <summary>
        /// Plan position of the object at this canvas's elevation. Azimuths are clockwise from
        /// north, so X = d sin(az) and Y = d cos(az), as the plan builders place objects. A ladder
        /// is where its two rails are drawn, halfway between them, since its geometry builder
        /// turns a negative DistanceBottom to the opposite side and rebuilds a top distance of 0
        /// from the face.
        /// </summary>
        private bool TryGetLocation(object source, out Point location)
        {
            var rails = source is Ladder ? _viewModel.Shapes.OfType<ProfileShape>().Where(s => ReferenceEquals(s.SourceObject, source)).Take(2).ToList() : null;
            if (rails?.Count == 2)
            {
                location = rails[0].Position + (rails[1].Position - rails[0].Position) / 2;
                return true;
            }
            bool top = IsTopView(source);
            (double Distance, double Azimuth)? polar = source switch
            {
                DiscreteApp d => (d.LocationDistance, d.LocationAzimuth),
                Ladder l => top ? (l.DistanceTop, l.AzimuthTop) : (l.DistanceBottom, l.AzimuthBottom),
                TxLine t => top ? (t.DistanceTop, t.AzimuthTop) : (t.DistanceBottom, t.AzimuthBottom),
                Antenna a => (a.Distance, a.Azimuth),
                AntennaMount m => (m.Distance, m.Azimuth),
                MicrowaveAntenna w => (w.LocationDistance, w.LocationAzimuth),
                _ => null
            };

            location = default;
            if (polar == null) return false;
            double radians = polar.Value.Azimuth * Math.PI / 180.0;
            location = new Point(polar.Value.Distance * Math.Sin(radians), polar.Value.Distance * Math.Cos(radians));
            return true;
        }

        private static (float Distance, float Azimuth) ToPolar(Point p)
        {
            double distance = Math.Sqrt(p.X * p.X + p.Y * p.Y);
            double azimuth = distance < 1e-4 ? 0 : Math.Atan2(p.X, p.Y) * 180.0 / Math.PI;
            return ((float)Math.Round(distance, 3), ComponentDistributionService.NormalizeAzimuth((float)Math.Round(azimuth, 2)));
        }

        /// <summary>
        /// Moves the object's location at this elevation by the dragged world distance.
        /// </summary>
        private void MoveObject(object source, Vector delta)
        {
            if (_viewModel == null || delta.Length < 1e-9 || !TryGetLocation(source, out var location)) return;

            var changed = ResolveEditTarget(source);
            if (changed == null) return;
            var target = location + delta;
            if (_viewModel.IsOffsetMode)
            {
                if (!SetOffsetLocation(changed, target)) return;
            }
            else
            {
                SetPolarLocation(changed, target);
            }

            ObjectPropertiesChanged?.Invoke(this, new ObjectPropertiesChangedEventArgs(changed));
            AutoApplyRequested?.Invoke(this, new AutoApplyEventArgs(changed));
        }

        private void SetPolarLocation(object source, Point target)
        {
            var (distance, azimuth) = ToPolar(target);
            bool top = IsTopView(source);
            switch (source)
            {
                case DiscreteApp d: (d.LocationDistance, d.LocationAzimuth) = (distance, azimuth); break;
                case Ladder l when top: (l.DistanceTop, l.AzimuthTop) = (distance, azimuth); break;
                case Ladder l: (l.DistanceBottom, l.AzimuthBottom) = (distance, azimuth); break;
                case TxLine t when top: (t.DistanceTop, t.AzimuthTop) = (distance, azimuth); break;
                case TxLine t: (t.DistanceBottom, t.AzimuthBottom) = (distance, azimuth); break;
                case Antenna a: (a.Distance, a.Azimuth) = (distance, azimuth); break;
                case AntennaMount m: (m.Distance, m.Azimuth) = (distance, azimuth); break;
                case MicrowaveAntenna w: (w.LocationDistance, w.LocationAzimuth) = (distance, azimuth); break;
            }
        }

        /// <summary>
        /// Sets the face and leg offsets of an offset source row from the face and leg nearest to
        /// the target (OffsetPlanGeometry gives them as OffsetPolarConverter stores them).
        /// </summary>
        private bool SetOffsetLocation(object offsetSource, Point target)
        {
            var geometry = _viewModel.OffsetGeometry;
            if (geometry == null) return false;

            var near = geometry.FindNearestFaceAndLeg(target);
            var values = ((float)near.faceAzDeg, (float)Math.Round(near.distToFace, 3),
                          (float)near.legAzDeg, (float)Math.Round(near.distToLeg, 3));
            switch (offsetSource)
            {
                case DiscreteAppOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                case LadderOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                case TxLineOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                case AntennaOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                case AntennaMountOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                case MicrowaveAntennaOffset o: (o.FaceAzimuth, o.FaceOffset, o.LegAzimuth, o.LegOffset) = values; return true;
                default: return false;
            }
        }

        #endregion
    }
}
