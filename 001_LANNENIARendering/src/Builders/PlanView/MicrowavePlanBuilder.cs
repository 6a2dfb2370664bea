/*
 * Turns a microwave antenna into two plan-view shapes: a filled circle for the dish at its
 * location, and a darkened bar running from the dish center along its pointing azimuth. Both
 * shapes carry the antenna as their source object and are in the appurtenance category.
 */
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.PlanView.Shapes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LANNENIA.Rendering.Builders.PlanView;

/// <summary>
/// Builds IPlanViewShape list for a Microwave dish.
/// </summary>
public class MicrowavePlanBuilder
{
    private readonly UnitSystem _units;

    public MicrowavePlanBuilder(UnitSystem units)
    {
        _units = units;
    }

    /// <summary>
    /// Build the parabolic dish circle and direction indicator.
    /// </summary>
    public List<IPlanViewShape> Build(MicrowaveAntenna? microwave, Color color)
    {
        var shapes = new List<IPlanViewShape>();

        // A null antenna yields an empty list rather than an exception, so callers can add the
        // result without checking.
        if (microwave == null)
        {
            return shapes;
        }

        // Location
        var rad = microwave.LocationAzimuth * Math.PI / 180.0;
        // Azimuth is measured from +Y toward +X: at 90° and distance 10 the center is (10, 0), and
        // at 0° it is (0, 10).
        double centerX = microwave.LocationDistance * Math.Sin(rad);
        double centerY = microwave.LocationDistance * Math.Cos(rad);
        var center = new Point(centerX, centerY);
        // Size is treated as the dish diameter, and an InnerRadius of 0 below draws a solid disc.
        double radius = microwave.Size / 2.0;

        // Parabolic dish circle
        var body = new CircleShape
        {
            Center = center,
            Radius = radius,
            InnerRadius = 0.0,
            FillColor = color,
            StrokeColor = Colors.Black,
            StrokeThickness = 0.001,
            IsHighlighted = true,
            SourceObject = microwave
        };
        body.SetCategory(PlanViewCategory.Appurtenance);
        shapes.Add(body);

        // Direction indicator showing pointing direction
        var directionLine = BuildDirectionIndicator(center, radius, microwave.Azimuth, color, microwave);
        if (directionLine != null)
        {
            shapes.Add(directionLine);
        }

        return shapes;
    }

    private IPlanViewShape? BuildDirectionIndicator(Point center, double dishRadius, float pointingAzimuth, Color color, MicrowaveAntenna microwave)
    {
        var rad = pointingAzimuth * Math.PI / 180.0;
        // The bar reaches 30% past the dish edge, so for a radius of 1 the tip lies 1.3 from the
        // center.
        double dirLen = dishRadius * 1.3;
        double tipX = center.X + dirLen * Math.Sin(rad);
        double tipY = center.Y + dirLen * Math.Cos(rad);
        // The rectangle is centered at this midpoint, so its length dirLen spans exactly from the
        // dish center to the tip.
        var mid = new Point((center.X + tipX) / 2, (center.Y + tipY) / 2);

        // Use a rectangle shape as the direction arrow
        var arrowColor = Color.FromArgb(color.A, (byte)(color.R * 0.7), (byte)(color.G * 0.7), (byte)(color.B * 0.7));
        // Each color channel is scaled to 70% and alpha is kept, so red 200 becomes 140; the bar
        // is 0.15 of the dish radius thick and is rotated by the pointing azimuth.
        var shape = new RectangleShape
        {
            Center = mid,
            Width = dirLen,
            Height = dishRadius * 0.15,
            Rotation = pointingAzimuth,
            FillColor = arrowColor,
            StrokeColor = Colors.Black,
            StrokeThickness = 0.002,
            IsHighlighted = true,
            SourceObject = microwave
        };
        shape.SetCategory(PlanViewCategory.Appurtenance);
        return shape;
    }
}
