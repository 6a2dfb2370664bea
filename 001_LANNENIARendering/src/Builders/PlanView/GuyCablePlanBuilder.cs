using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.PlanView.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;

namespace LANNENIA.Rendering.Builders.PlanView;

/// <summary>
/// Builds plan view shapes for guy cables and outriggers.
/// </summary>
public class GuyCablePlanBuilder
{
    private readonly Core.Enums.UnitSystem _units;

    public GuyCablePlanBuilder(Core.Enums.UnitSystem units)
    {
        _units = units;
    }

    /// <summary>
    /// Build simple schematic lines (Attach → GuyPoint) for guy cables.
    /// Used for preliminary/placeholder guy cables without a target model.
    /// Shows the radial direction line from tower to guy anchor point.
    /// </summary>
    public List<IPlanViewShape> BuildCableSchematic(
        List<Core.Models.GuyCable> cables,
        double faceWidth,
        Color cableColor)
    {
        var shapes = new List<IPlanViewShape>();

        if (cables == null || cables.Count == 0 || faceWidth <= 0)
            return shapes;

        foreach (var cable in cables)
        {
            var shape = BuildSingleCableSchematic(cable, faceWidth, cableColor);
            if (shape != null)
            {
                shapes.Add(shape);
            }
        }

        return shapes;
    }

    /// <summary>
    /// Build a single schematic line for one guy cable.
    /// Rotates the attachment azimuth by GuyAzimuth to get the guy anchor direction,
    /// then creates a line from Attach to GuyPoint.
    /// </summary>
    private IPlanViewShape BuildSingleCableSchematic(Core.Models.GuyCable cable, double faceWidth, Color cableColor)
    {
        // Convert azimuths to radians
        double faceAzimuth = cable.AttachAzimuth * Math.PI / 180.0;
        // The guy direction is an absolute plan azimuth and is not added to the attach azimuth.
        double guyDirection = cable.GuyAzimuth * Math.PI / 180.0;

        // Calculate attachment point (at specified radius from center)
        double attachX = cable.AttachRadius * Math.Sin(faceAzimuth);
        double attachY = cable.AttachRadius * Math.Cos(faceAzimuth);

        // Calculate guy anchor point in absolute coordinates (face offset + guy angle)
        double guyX = attachX + faceWidth * Math.Sin(guyDirection);
        double guyY = attachY + faceWidth * Math.Cos(guyDirection);

        // Create schematic line from Attach to GuyPoint
        var cableStart = new Point(attachX, attachY);
        var cableEnd = new Point(guyX, guyY);

        var cableGeometry = new GeometryGroup();
        cableGeometry.Children.Add(new LineGeometry(cableStart, cableEnd));

        // The geometry is already in plan coordinates, so the shape stays at the origin with no
        // rotation.
        var cableShape = new ProfileShape
        {
            Position = new Point(0, 0),
            Rotation = 0,
            ProfileGeometry = cableGeometry,
            Material = null,
            FillColor = Colors.Transparent,
            StrokeColor = cableColor,
            StrokeThickness = 0.015,
            IsHighlighted = true,
            SourceObject = cable
        };
        cableShape.SetCategory(PlanViewCategory.Appurtenance);

        return cableShape;
    }

    /// <summary>
    /// Project outrigger mesh data to plan view using TrueProjector.
    /// Outriggers are rendered with VisibleProfile method (full cross-section, not just dimensions).
    /// </summary>
    public List<IPlanViewShape> BuildOutriggerProjection(
        List<DiscreteAppMeshData> outriggerMeshData,
        Color outriggerColor)
    {
        var shapes = new List<IPlanViewShape>();

        if (outriggerMeshData == null || outriggerMeshData.Count == 0)
            return shapes;

        // One projector is shared by all outriggers.
        var projector = new TrueProjector(_units);

        foreach (var member in outriggerMeshData)
        {
            var outriggerShapes = projector.ProjectMembers(
                member.Members,
                outriggerColor,
                isHighlighted: true);

            shapes.AddRange(outriggerShapes);
        }

        return shapes;
    }
}
