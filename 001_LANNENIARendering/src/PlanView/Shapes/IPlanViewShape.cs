using System.Windows;
using System.Windows.Media;

namespace LANNENIA.Rendering.PlanView.Shapes;

/// <summary>
/// Interface for plan view shapes representing 2D plan geometry.
/// Contains ONLY basic visual properties and methods.
/// Specific shape types (Line, Circle, etc.) have their own unique properties.
/// </summary>
public interface IPlanViewShape
{
    /// <summary>
    /// Bounding box in world coordinates (for hit testing and framing).
    /// This is geometry-agnostic and calculated by each specific shape type.
    /// </summary>
    Rect Bounds { get; }

    /// <summary>
    /// Fill color for visualization.
    /// </summary>
    Color FillColor { get; set; }

    /// <summary>
    /// Stroke (outline) color for visualization.
    /// </summary>
    Color StrokeColor { get; set; }

    /// <summary>
    /// Stroke thickness for visualization.
    /// </summary>
    double StrokeThickness { get; set; }

    /// <summary>
    /// Whether this shape is currently highlighted (e.g., mouse hover).
    /// </summary>
    bool IsHighlighted { get; set; }

    /// <summary>
    /// Source object this shape represents.
    /// </summary>
    object? SourceObject { get; set; }

    /// <summary>
    /// Category for grouping and layer visibility control.
    /// </summary>
    PlanViewCategory Category { get; }

    /// <summary>
    /// Creates the WPF visual representation of this shape.
    /// Each shape type creates its own specific visual element.
    /// </summary>
    /// <returns>WPF UIElement for rendering.</returns>
    UIElement CreateVisual();

    /// <summary>
    /// Creates a transparent "ghost" visual for improved hit testing.
    /// </summary>
    /// <returns>WPF UIElement that only responds to mouse events.</returns>
    UIElement CreateGhost();

    /// <summary>
    /// Updates an existing visual to reflect changes in this shape.
    /// Called when shape properties change.
    /// </summary>
    void UpdateVisual();

    /// <summary>
    /// Determines if a point in world coordinates intersects this shape.
    /// </summary>
    /// <param name="worldPoint">Point to test in world coordinates.</param>
    /// <param name="zoomScale">Current zoom scale for tolerance calculation.</param>
    /// <param name="tolerance">Additional tolerance (in world units).</param>
    /// <returns>True if point is within shape bounds.</returns>
    bool HitTest(Point worldPoint, double zoomScale, double tolerance = 0.1);
}

/// <summary>
/// Categories for plan view shapes, used for organization and visibility control.
/// </summary>
public enum PlanViewCategory
{
    /// <summary>
    /// Tower leg members.
    /// </summary>
    TowerLeg,

    /// <summary>
    /// Tower bracing members.
    /// </summary>
    TowerBracing,

    /// <summary>
    /// Appurtenance items.
    /// </summary>
    Appurtenance,

    /// <summary>
    /// Annotations.
    /// </summary>
    Annotation
}
