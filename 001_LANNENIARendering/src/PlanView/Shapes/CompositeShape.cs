/*
 * Groups several plan-view shapes so they are drawn, bounded, hit-tested and styled as one. Fill,
 * stroke, highlight and source values set on the group are pushed to every child at the moment
 * they are set, and AddChild copies the group's current values onto each new child. The group's
 * visual is a Canvas holding each child's visual. Its bounds are the union of the children's
 * bounds, and it counts as hit when any child is hit.
 */
namespace LANNENIA.Rendering.PlanView.Shapes
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class CompositeShape : PlanViewShapeBase
    {
        /// <summary>
        /// Adding through this list directly skips AddChild, so the child keeps its own styling and
        /// the group's cached visual is not marked for rebuild.
        /// </summary>
        public List<IPlanViewShape> Children { get; } = new();
        private PlanViewCategory _category = PlanViewCategory.Appurtenance;

        public override PlanViewCategory Category => _category;

        public void SetCategory(PlanViewCategory category)
        {
            _category = category;
            // Propagate to children
            foreach (var child in Children)
            {
                // Only children deriving from PlanViewShapeBase are passed on, and
                // SetChildCategory changes only the four shape types it names, so any other child
                // keeps its category. Nested composites recurse through their own SetCategory.
                if (child is PlanViewShapeBase)
                {
                    SetChildCategory(child, category);
                }
            }
        }

        private void SetChildCategory(IPlanViewShape child, PlanViewCategory category)
        {
            switch (child)
            {
                case CircleShape circle:
                    circle.SetCategory(category);
                    break;
                case RectangleShape rect:
                    rect.SetCategory(category);
                    break;
                case ProfileShape profile:
                    profile.SetCategory(category);
                    break;
                case CompositeShape composite:
                    composite.SetCategory(category);
                    break;
            }
        }

        public override Rect Bounds
        {
            get
            {
                // An empty group reports Rect.Empty rather than a zero-size box at the origin.
                if (Children.Count == 0)
                    return Rect.Empty;

                var bounds = Children[0].Bounds;
                for (int i = 1; i < Children.Count; i++)
                {
                    // Union grows the box to cover each child in turn, giving the smallest
                    // axis-aligned box around all children.
                    bounds.Union(Children[i].Bounds);
                }
                return bounds;
            }
        }

        /// <summary>
        /// These members override the base members, so setting them through any reference,
        /// including IPlanViewShape and a parent composite, also sets every child.
        /// </summary>
        public override Color FillColor
        {
            get => base.FillColor;
            set
            {
                base.FillColor = value;
                // Propagate to all children
                foreach (var child in Children)
                {
                    // Children are set on every call, even when the group's own value is
                    // unchanged, so a child restyled on its own is brought back into line with the
                    // group.
                    child.FillColor = value;
                }
            }
        }

        public override Color StrokeColor
        {
            get => base.StrokeColor;
            set
            {
                base.StrokeColor = value;
                foreach (var child in Children)
                {
                    child.StrokeColor = value;
                }
            }
        }

        public override double StrokeThickness
        {
            get => base.StrokeThickness;
            set
            {
                base.StrokeThickness = value;
                foreach (var child in Children)
                {
                    child.StrokeThickness = value;
                }
            }
        }

        public override bool IsHighlighted
        {
            get => base.IsHighlighted;
            set
            {
                base.IsHighlighted = value;
                foreach (var child in Children)
                {
                    child.IsHighlighted = value;
                }
            }
        }

        public override object? SourceObject
        {
            get => base.SourceObject;
            set
            {
                base.SourceObject = value;
                foreach (var child in Children)
                {
                    child.SourceObject = value;
                }
            }
        }

        public void AddChild(IPlanViewShape child)
        {
            Children.Add(child);
            // Inherit properties from parent
            child.FillColor = FillColor;
            child.StrokeColor = StrokeColor;
            child.StrokeThickness = StrokeThickness;
            child.IsHighlighted = IsHighlighted;
            child.SourceObject = SourceObject;
            // The group's visual contains the children's visuals, so it is marked dirty to be
            // rebuilt with the new child on the next CreateVisual.
            _isDirty = true;
        }

        public void AddChildren(IEnumerable<IPlanViewShape> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        public void Clear()
        {
            Children.Clear();
            // Marking the group dirty makes the next CreateVisual build an empty canvas instead of
            // returning the cached children.
            _isDirty = true;
        }

        protected override UIElement CreateVisualCore()
        {
            var canvas = new Canvas();
            foreach (var child in Children)
            {
                // Each child returns its own cached visual unless that child is dirty.
                var visual = child.CreateVisual();
                canvas.Children.Add(visual);
            }
            return canvas;
        }

        /// <summary>
        /// Any child hit counts as a hit on the group; an empty group never hits.
        /// </summary>
        public override bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            // Check any child hits
            return Children.Any(child => child.HitTest(worldPoint, zoomScale, tolerance));
        }

        /// <summary>
        /// Gets the child shape that was hit, for debugging or detailed selection.
        /// </summary>
        public IPlanViewShape? HitTestChild(Point worldPoint, double zoomScale, double tolerance = 0.1)
        {
            // Return topmost child that was hit
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                // Children are scanned from last to first because later children are added to the
                // canvas later and so are drawn over earlier ones.
                if (Children[i].HitTest(worldPoint, zoomScale, tolerance))
                {
                    return Children[i];
                }
            }
            return null;
        }
    }
}
