using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Common;
using LANNENIA.Rendering.PlanView.Shapes;
using LANNENIA.Rendering.ViewModels;

namespace LANNENIA.Rendering.PlanView.Builders
{
    /// <summary>
    /// Builds tower cross-section shapes at a specific elevation.
    /// </summary>
    public class TowerCrossSectionBuilder
    {
        private readonly Tower _tower;
        private readonly Tower3DViewModel _viewModel;
        private readonly UnitSystem _units;
        private readonly float _towerAzimuth;

        /// <summary>
        /// Initializes a new instance of the <see cref="TowerCrossSectionBuilder"/> class.
        /// </summary>
        public TowerCrossSectionBuilder(Tower tower, Tower3DViewModel viewModel, UnitSystem units, float towerAzimuth = 0.0f)
        {
            _tower = tower ?? throw new ArgumentNullException(nameof(tower));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _units = units;
            _towerAzimuth = towerAzimuth;
        }

        /// <summary>
        /// Builds tower cross-section at specified elevation.
        /// </summary>
        /// <param name="elevation">Elevation in model units.</param>
        /// <returns>List of plan view shapes.</returns>
        public List<IPlanViewShape> BuildAtElevation(double elevation)
        {
            var shapes = new List<IPlanViewShape>();

            // Get panel geometry at this elevation
            var panelGeometry = FindPanelAtElevation(elevation);
            if (panelGeometry == null)
            {
                return shapes;
            }

            // Get mast material at this elevation
            var mastMaterial = FindMastMaterialAtElevation(elevation);

            // Calculate face width at this elevation (interpolate if needed)
            double faceWidthAtElevation = InterpolateFaceWidth(panelGeometry, elevation);
            
            // Generate leg positions around circle
            int numLegs = panelGeometry.NumberLegs;
            // Positions are indexed 0..numLegs-1 in GetLegAngle order, and the leg and bracing
            // loops depend on that same order.
            var legPositions = GetLegPositions(numLegs, faceWidthAtElevation, elevation);

            // Get materials
            var legMaterial = GetMaterial(mastMaterial?.MaterialLegsID);
            var horzMaterial = GetMaterial(mastMaterial?.MaterialHorizontalID);
            var diagMaterial = GetMaterial(mastMaterial?.MaterialDiagonalID);

            // Create leg shapes
            if (legMaterial != null)
            {
                shapes.AddRange(BuildLegShapes(numLegs, legPositions, legMaterial));
            }

            // Create bracing shapes (horizontal and diagonal)
            if (horzMaterial != null || diagMaterial != null)
            {
                // legMaterial may be null here; in that case GetBracingEndpoints gives zero
                // reduction and no angle offset.
                shapes.AddRange(BuildBracingShapes(numLegs, legPositions, legMaterial, horzMaterial, diagMaterial));
            }

            return shapes;
        }

        /// <summary>
        /// Builds leg shapes.
        /// </summary>
        private List<IPlanViewShape> BuildLegShapes(int numLegs, Point[] legPositions, Material legMaterial)
        {
            var shapes = new List<IPlanViewShape>();
            var legColor = _viewModel.LegColor;

            for (int i = 0; i < numLegs; i++)
            {
                var position = legPositions[i];
                double legAngle = GetLegAngle(numLegs, i);
                
                // Add 180 degrees to original leg rotation, or set to 0 for 4-leg towers
                double legRotation = (legAngle * 180.0 / Math.PI) + 180.0;
                // Four-leg towers override the radial rotation, so each leg sits at a multiple of
                // 90 degrees offset by the tower azimuth.
                if (numLegs == 4)
                {
                    legRotation = i * 90.0 + _towerAzimuth; // face flat to center: 0, 90, 180, 270 plus azimuth
                }

                // Create geometry for this leg based on profile
                var memberData = new MemberData
                {
                    Material = legMaterial,
                    NumberOfLegs = numLegs,
                    MemberType = MemberType.Leg,
                    Rotation = 0.0 // We'll rotate the geometry itself
                };

                // Rotation is baked into the geometry here, so the member and the shape both keep
                // a rotation of 0 to avoid rotating twice.
                var profileGeometry = Helpers.ProfileToGeometryConverter.GetRotatedProfileGeometry(
                    memberData, _units, legRotation);

                var shape = new ProfileShape
                {
                    Position = position,
                    Rotation = 0.0, // Geometry is already rotated
                    ProfileGeometry = profileGeometry,
                    Material = legMaterial,
                    FillColor = legColor,
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.001,
                    SourceObject = null
                };
                shape.SetCategory(PlanViewCategory.TowerLeg);
                shapes.Add(shape);
            }

            return shapes;
        }

        /// <summary>
        /// Builds bracing shapes (horizontal and diagonal).
        /// </summary>
        private List<IPlanViewShape> BuildBracingShapes(
            int numLegs,
            Point[] legPositions,
            Material legMaterial,
            Material? horzMaterial,
            Material? diagMaterial)
        {
            var shapes = new List<IPlanViewShape>();
            var bracingColor = _viewModel.LegColor;

            // Check if leg material is angle type
            bool isAngleLeg = legMaterial != null && IsAngleMaterial(legMaterial);

            // Create bracing between each pair of adjacent legs
            for (int i = 0; i < numLegs; i++)
            {
                // The modulo wraps the last leg back to leg 0, so N legs give N bracing members
                // that close the ring.
                int nextIndex = (i + 1) % numLegs;
                var leg1 = legPositions[i];
                var leg2 = legPositions[nextIndex];

                // Create horizontal bracing (square/tube)
                if (horzMaterial != null)
                {
                    // Horizontal material takes precedence; when it exists, diagonal material is
                    // never drawn in plan.
                    var (pt1, pt2, lengthReduction) = GetBracingEndpoints(numLegs, leg1, leg2, legMaterial, horzMaterial, isAngleLeg);

                    // For plan view: the bracing width is shown as the thickness
                    // and the span between leg centerlines as the rectangle length
                    
                    var bracingShape = BuildBracingRectangle(pt1, pt2, horzMaterial, bracingColor, lengthReduction);
                    shapes.Add(bracingShape);
                }
                // Create diagonal bracing (angle) - only if no horizontal material
                else if (diagMaterial != null)
                {
                    var (pt1, pt2, lengthReduction) = GetBracingEndpoints(numLegs, leg1, leg2, legMaterial, diagMaterial, isAngleLeg);
                    var bracingShape = BuildBracingRectangle(pt1, pt2, diagMaterial, bracingColor, lengthReduction);
                    shapes.Add(bracingShape);
                }
            }

            return shapes;
        }

        /// <summary>
        /// Gets bracing endpoints with proper offset and length calculations for angle legs.
        /// </summary>
        private (Point pt1, Point pt2, double lengthReduction) GetBracingEndpoints(
            int numLegs,
            Point leg1,
            Point leg2,
            Material? legMaterial,
            Material bracingMaterial,
            bool isAngleLeg)
        {
            double lengthReduction = 0.0;
            
            // Default: use standard leg dimensions
            double legDim = legMaterial != null 
                ? UnitConverter.ToModelUnits(legMaterial.Height > 0F ? legMaterial.Height : legMaterial.Width, _units)
                : 0.0;

            // Without an angle leg the reduction equals one full leg dimension, which is half a
            // leg at each end.
            if (!isAngleLeg || legMaterial == null)
            {
                // Tube or round leg - no offset, reduce by the leg dimension
                lengthReduction = legDim;
                return (leg1, leg2, lengthReduction);
            }

            // Angle leg logic
            double legLength = Math.Sqrt(Math.Pow(leg2.X - leg1.X, 2.0) + Math.Pow(leg2.Y - leg1.Y, 2.0));
            // Height is used when it is positive; otherwise Width stands in, the same fallback as
            // the leg dimension.
            double bracingDim = UnitConverter.ToModelUnits(bracingMaterial.Height > 0F ? bracingMaterial.Height : bracingMaterial.Width, _units);

            // For 3-legged Schiffler towers
            double fAdjRon;
            if (numLegs == 3)
            {
                double vertOffset2 = CalculateSchifflerOuterEdgeShift(legMaterial);
                // For three legs the shift is 45-degree corner offset plus half the bracing; for
                // example width 0.1 gives 0.1*sin45 ≈ 0.0707, plus half the bracing.
                fAdjRon = vertOffset2 + bracingDim / 2.0;
            }
            else
            {
                // For other tower types
                double legDim1 = UnitConverter.ToModelUnits(legMaterial.Height > 0F ? legMaterial.Height : legMaterial.Width, _units);
                fAdjRon = legDim1 / 2.0 + bracingDim / 2.0;
            }

            // Calculate new bracing points
            var (pt1, pt2) = GetNewPointsWithPerpendicularShift(leg1, leg2, fAdjRon);

            // Calculate bracing length
            double bracingLength = Math.Sqrt(
                Math.Pow(pt2.X - pt1.X, 2.0) + 
                Math.Pow(pt2.Y - pt1.Y, 2.0));

            // Length reduction relative to the original leg span
            lengthReduction = bracingLength - legLength;

            // Both points move by the same vector, so bracingLength equals legLength and this
            // reduction comes out as zero apart from rounding.
            return (pt1, pt2, lengthReduction);
        }

        /// <summary>
        /// Gets new points with perpendicular shift for angle legs.
        /// </summary>
        private (Point pt1, Point pt2) GetNewPointsWithPerpendicularShift(Point leg1, Point leg2, double shift)
        {
            // Calculate perpendicular direction (normalized)
            double dx = leg2.X - leg1.X;
            double dy = leg2.Y - leg1.Y;
            
            // Perpendicular vector (rotate 90 degrees: (-dy, dx) normalized)
            double perpX = -dy;
            double perpY = dx;
            double len = Math.Sqrt(perpX * perpX + perpY * perpY);
            
            Point newPt1, newPt2;
            // A near-zero span has no usable normal, so the points come back unshifted.
            if (len > 0.001)
            {
                perpX /= len;
                perpY /= len;
                
                // Shift both points along perpendicular (positive direction = outward)
                newPt1 = new Point(
                    leg1.X + perpX * shift,
                    leg1.Y + perpY * shift
                );
                newPt2 = new Point(
                    leg2.X + perpX * shift,
                    leg2.Y + perpY * shift
                );
            }
            else
            {
                // Fallback to original points if length is too small
                newPt1 = leg1;
                newPt2 = leg2;
            }

            return (newPt1, newPt2);
        }

        /// <summary>
        /// Checks if material is angle type (L or LS).
        /// </summary>
        private bool IsAngleMaterial(Material material)
        {
            string? code = material.MaterialTypeCode?.ToUpperInvariant();
            if (!string.IsNullOrEmpty(code))
            {
                // A non-empty type code decides the result on its own; MaterialType is only
                // consulted when the code is missing.
                return code == "L" || code == "LS";
            }
            return material.MaterialType == MaterialType.Angle;
        }

        /// <summary>
        /// Calculates the perpendicular shift needed for Schiffler towers (3-legged).
        /// </summary>
        private double CalculateSchifflerOuterEdgeShift(Material legMaterial)
        {
            double tWidth = UnitConverter.ToModelUnits(legMaterial.Width, _units);
            
            // Tower angle for leg 1
            double tAngle1 = 45.0 * (Math.PI / 180.0);
            
            // Center point for the corner
            Point pCenter = new Point(0, 0);
            
            // Calculate corner point for the outer corner
            Point pCornTemp = new Point(
                pCenter.X - (tWidth * Math.Cos(tAngle1)),
                pCenter.Y + (tWidth * Math.Sin(tAngle1))
            );
            
            // The Y component of the corner point determines the offset
            return pCornTemp.Y;
        }

        /// <summary>
        /// Builds a rectangle shape for bracing member centerlines (plan view).
        /// </summary>
        /// <param name="pt1">Start point of centerline.</param>
        /// <param name="pt2">End point of centerline.</param>
        /// <param name="material">Bracing material (for dimensions).</param>
        /// <param name="color">Fill color for the bracing.</param>
        /// <param name="lengthReduction">Length reduction to prevent overlap.</param>
        /// <returns>Rectangle shape representing the bracing member centerline in plan view.</returns>
        private RectangleShape BuildBracingRectangle(Point pt1, Point pt2, Material material, System.Windows.Media.Color color, double lengthReduction)
        {
            // Calculate center point
            var center = new Point(
                (pt1.X + pt2.X) / 2.0,
                (pt1.Y + pt2.Y) / 2.0
            );

            // Calculate distance and angle
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            double distance = Math.Sqrt(dx * dx + dy * dy);
            double angle = Math.Atan2(dy, dx) * (180.0 / Math.PI);

            // Apply length reduction
            distance = distance - lengthReduction;
            // Clamping keeps the rectangle width positive when the reduction is as large as or
            // larger than the span.
            if (distance < 0.01) distance = 0.01;

            // Width = distance between leg centerlines (with reduction)
            double width = distance;
            
            // Height = bracing width (perpendicular to span)
            // Use Height if available, otherwise Width
            double height = UnitConverter.ToModelUnits(
                material.Height > 0F ? material.Height : material.Width, _units);
            
            var shape = new RectangleShape
            {
                Center = center,
                Width = width,
                Height = height,
                Rotation = angle,
                FillColor = color,
                StrokeColor = System.Windows.Media.Colors.Black,
                StrokeThickness = 0.001,
                SourceObject = null
            };
            shape.SetCategory(PlanViewCategory.TowerBracing);
            return shape;
        }

        /// <summary>
        /// Gets leg positions around circle.
        /// </summary>
        private Point[] GetLegPositions(int numLegs, double faceWidth, double elevation)
        {
            var positions = new Point[numLegs];
            double radius = CalculateRadiusFromFaceWidth(numLegs, faceWidth);

            for (int i = 0; i < numLegs; i++)
            {
                double angle = GetLegAngle(numLegs, i);
                // Sin drives x and cos drives y, so angle 0 points along +Y and angles increase
                // clockwise in x–y.
                double x = radius * Math.Sin(angle);
                double y = radius * Math.Cos(angle);
                positions[i] = new Point(x, y);
            }

            return positions;
        }

        private double GetLegAngle(int numLegs, int legIndex)
        {
            double baseAngle = (2.0 * Math.PI * legIndex) / numLegs;
            // Three-leg towers start with a leg at angle 0; four-leg towers are offset by 45°, so
            // a face sits across +Y.
            double offsetAngle = numLegs == 3 ? 0.0 : Math.PI / 4.0; // 0° for 3-leg (vertex at front), 45° for 4-leg (face at front)
            double azimuthRad = _towerAzimuth * Math.PI / 180.0;
            return baseAngle + offsetAngle + azimuthRad;
        }

        /// <summary>
        /// Calculates radius from face width using: FaceWidth = 2 * R * sin(π/N).
        /// </summary>
        private double CalculateRadiusFromFaceWidth(int numLegs, double faceWidth)
        {
            double sinTerm = Math.Sin(Math.PI / numLegs);
            // numLegs must be at least 2; at 1 the sine is about zero and the radius blows up. For
            // example, 3 legs and face 1.0 give R ≈ 0.577.
            return faceWidth / (2.0 * sinTerm);
        }

        /// <summary>
        /// Interpolates face width at a specific elevation within a panel.
        /// </summary>
        private double InterpolateFaceWidth(PanelGeometry panel, double elevation)
        {
            // A panel with zero or inverted height has no valid range to interpolate across, so
            // the bottom width is used.
            if (panel.ElevationTop <= panel.ElevationBottom)
            {
                return panel.FaceWidthBottom;
            }

            double t = (elevation - panel.ElevationBottom) / (panel.ElevationTop - panel.ElevationBottom);
            // For example, bottom 0, top 10, width 2→1 at elevation 5 gives t = 0.5 and width 1.5.
            t = Math.Max(0.0, Math.Min(1.0, t)); // Clamp to [0, 1]

            return panel.FaceWidthBottom + t * (panel.FaceWidthTop - panel.FaceWidthBottom);
        }

        /// <summary>
        /// Finds panel geometry at specified elevation.
        /// </summary>
        private PanelGeometry? FindPanelAtElevation(double elevation)
        {
            if (_tower.PanelGeometries == null || !_tower.PanelGeometries.Any())
            {
                return null;
            }

            // The top bound is exclusive, so a shared boundary belongs to the panel above it; only
            // the very top falls through to the max check.
            var panel = _tower.PanelGeometries.FirstOrDefault(p => 
                elevation >= p.ElevationBottom && elevation < p.ElevationTop);

            if (panel != null)
            {
                return panel;
            }

            // At or above the top of the tower: use the topmost panel
            double maxElevation = _tower.PanelGeometries.Max(p => p.ElevationTop);
            if (elevation >= maxElevation)
            {
                // If panels leave a gap, an elevation inside the gap falls through and returns
                // null, so nothing is drawn.
                return _tower.PanelGeometries.OrderByDescending(p => p.ElevationTop).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Finds mast material at specified elevation.
        /// </summary>
        private MastMaterial? FindMastMaterialAtElevation(double elevation)
        {
            if (_tower.MastMaterials == null || !_tower.MastMaterials.Any())
            {
                return null;
            }

            // Unlike panels, both bounds are inclusive here, so at a shared boundary the first
            // match in list order is used.
            var mastMaterial = _tower.MastMaterials.FirstOrDefault(m =>
                elevation >= m.ElevationBottom && elevation <= m.ElevationTop);

            if (mastMaterial == null)
            {
                var maxElevation = _tower.MastMaterials.OrderByDescending(m => m.ElevationTop).First();
                // Elevations below every range, or inside a gap, return null, which means no legs
                // and no bracing.
                if (elevation > maxElevation.ElevationTop)
                {
                    return maxElevation;
                }
            }

            return mastMaterial;
        }

        private Material? GetMaterial(int? materialId)
        {
            // IDs of zero or less are treated as "no material".
            if (materialId == null || materialId <= 0 || _tower.Materials == null)
            {
                return null;
            }

            return _tower.Materials.FirstOrDefault(m => m.ID == materialId);
        }
    }
}
