/*
 * Produces plan-view cross-section shapes for a monopole at a given elevation, using mesh data
 * from the view model and materials and gussets from the tower. BuildCrossSectionAtElevation finds
 * the pole section for an elevation and draws only its shell. BuildSectionPlanView takes a section
 * directly and adds the top or bottom flange ring, its bolt holes and its gussets. Section
 * diameters are interpolated linearly between bottom and top by the elevation's fraction within
 * the section and then converted to model units. Polygon outlines and all azimuth placements are
 * rotated by the tower azimuth given at construction, and angles map to points as (r·sin, r·cos),
 * so 0° lies on +Y and 90° on +X.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.Monopole;
using LANNENIA.Rendering.Common;
using LANNENIA.Rendering.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;
using LANNENIA.Rendering.ViewModels;

namespace LANNENIA.Rendering.Builders.PlanView
{
    /// <summary>
    /// Builds IPlanViewShape collection for Monopole tower plan view.
    /// Shows cross-section at a specific elevation with pole shell, flanges, bolts, and gussets.
    /// Uses ProfileShape for polygonal cross-sections with correct wall thickness.
    /// </summary>
    public class MonopolePlanBuilder
    {
        /// <summary>
        /// Supplies the material and flange gusset lists that the wall thickness and gusset lookups
        /// search.
        /// </summary>
        private readonly Tower _tower;
        private readonly Tower3DViewModel _viewModel;
        private readonly UnitSystem _units;
        /// <summary>
        /// Tower azimuth in degrees, added to every polygon vertex, bolt hole and gusset angle;
        /// circles centered on the origin are not affected by it.
        /// </summary>
        private readonly float _towerAzimuth;

        public MonopolePlanBuilder(Tower tower, Tower3DViewModel viewModel, UnitSystem units, float towerAzimuth = 0)
        {
            // Tower and view model are required, while units is stored as given and only used by
            // ToModelUnits.
            _tower = tower ?? throw new ArgumentNullException(nameof(tower));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _units = units;
            _towerAzimuth = towerAzimuth;
        }

        /// <summary>
        /// Build plan view shapes for a specific elevation cut.
        /// </summary>
        /// <param name="elevation">Elevation in model (inches) where to cut the tower</param>
        /// <returns>List of plan view shapes showing cross-section</returns>
        public List<IPlanViewShape> BuildCrossSectionAtElevation(double elevation)
        {
            var shapes = new List<IPlanViewShape>();
            // Mesh data is fetched from the view model on each call, so the shapes follow its
            // current state; null means there is no monopole mesh and an empty list is returned.
            var monopoleData = _viewModel.GetMonopoleMeshData();

            if (monopoleData == null)
            {
                return shapes;
            }

            // Find the section containing this elevation
            var sectionData = FindSectionAtElevation(monopoleData, elevation);
            if (sectionData == null)
            {
                return shapes;
            }

            // Build pole cross-section at this elevation (polygonal ring)
            shapes.AddRange(BuildPoleShellShapes(sectionData, elevation));

            return shapes;
        }

        /// <summary>
        /// Build plan view for a specific section with flanges and gussets.
        /// </summary>
        public List<IPlanViewShape> BuildSectionPlanView(
            PoleSectionMeshData sectionData,
            double elevation,
            bool isTopElevation,
            Color shellColor,
            Color flangeColor,
            Color boltHoleColor)
        {
            var shapes = new List<IPlanViewShape>();

            if (sectionData == null)
            {
                return shapes;
            }

            // Build pole shell (polygon ring)
            shapes.AddRange(BuildPoleShellShapes(sectionData, elevation));

            // Build flange if present
            var flangeData = isTopElevation ? sectionData.TopFlange : sectionData.BottomFlange;
            // A top elevation uses the section's top flange and any other uses its bottom flange;
            // without a pole flange only the shell is drawn. Otherwise the flange ring, bolt holes
            // and gussets are appended in that order after the shell.
            if (flangeData?.PoleFlange != null)
            {
                shapes.AddRange(BuildFlangeShapes(flangeData, sectionData, elevation, flangeColor));
                shapes.AddRange(BuildBoltHoleShapes(flangeData, boltHoleColor));
                shapes.AddRange(BuildGussetShapes(flangeData, sectionData, elevation, isTopElevation, shellColor));
            }

            return shapes;
        }

        private List<IPlanViewShape> BuildPoleShellShapes(PoleSectionMeshData sectionData, double elevation)
        {
            var shapes = new List<IPlanViewShape>();
            var section = sectionData.PoleSection;
            if (section == null)
                return shapes;

            // Get the actual cross-section dimensions at this elevation
            double elevFraction = GetElevationFraction(sectionData, elevation);
            double actualDiameter = Lerp(section.DiameterBottom, section.DiameterTop, elevFraction);
            double actualOuterRadius = ToModelUnits(actualDiameter) / 2.0;

            // Get wall thickness from material
            double wallThickness = GetWallThickness(section);
            double wallThicknessModel = ToModelUnits(wallThickness);
            int crossSides = section.CrossSides;
            // The polygon is built from corner radii, so the wall thickness is divided by cos(π/n)
            // to get the radial step at the corners. For 12 sides and a wall of 0.25 this is
            // 0.25/0.966 ≈ 0.259, and with no sides the thickness is used unchanged.
            double apothem = crossSides > 0 ? wallThicknessModel / Math.Cos(Math.PI / crossSides) : wallThicknessModel;
            // The inner radius is kept at least 0.001. A missing material gives zero thickness,
            // which makes the inner radius equal to the outer radius and leaves a ring with no
            // width.
            double actualInnerRadius = Math.Max(actualOuterRadius - apothem, 0.001);

            // Zero or negative CrossSides means a round pole, drawn as a circle with a hole;
            // polygon building is only reached with a positive side count.
            if (crossSides <= 0)
            {
                // Circular cross-section — use simple CircleShape with InnerRadius for hole
                var shape = new CircleShape
                {
                    Center = new Point(0, 0),
                    Radius = actualOuterRadius,
                    InnerRadius = actualInnerRadius,
                    FillColor = Color.FromArgb(60, 180, 180, 180), // Gray with transparency
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.002,
                    SourceObject = sectionData
                };
                shape.SetCategory(PlanViewCategory.TowerLeg);
                shapes.Add(shape);
            }
            else
            {
                // Polygonal cross-section — use ProfileShape with polygon geometry
                // Build the shell as an annular polygon (outer - inner)
                var shellShape = BuildPolygonShellShape(actualOuterRadius, actualInnerRadius, crossSides);
                if (shellShape != null)
                    shapes.Add(shellShape);
            }

            return shapes;
        }

        private IPlanViewShape? BuildPolygonShellShape(double outerRadius, double innerRadius, int sides)
        {
            // Apply tower azimuth rotation
            double baseAzimuthOffset = _towerAzimuth * Math.PI / 180.0;

            // Build polygon geometries directly with tower orientation
            var outerGeometry = CreatePolygonGeometry(outerRadius, sides, baseAzimuthOffset);
            // The Exclude combination below subtracts this inner polygon from the outer one,
            // leaving only the wall as filled area.
            var innerGeometry = CreatePolygonGeometry(innerRadius, sides, baseAzimuthOffset);

            // Use CombinedGeometry with Exclude mode to create a ring (shell with hole)
            var shellGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, outerGeometry, innerGeometry);

            // Use ProfileShape with the combined geometry (already includes rotation)
            var shape = new ProfileShape
            {
                Position = new Point(0, 0),
                Rotation = 0,  // Rotation already applied to geometry
                ProfileGeometry = shellGeometry,
                FillColor = Color.FromArgb(60, 180, 180, 180), // Gray with transparency
                StrokeColor = Colors.Black,
                StrokeThickness = 0.002
            };
            shape.SetCategory(PlanViewCategory.TowerLeg);
            return shape;
        }

        private PathGeometry CreatePolygonGeometry(double radius, int sides, double azimuthOffset)
        {
            var figure = new PathFigure { IsClosed = true, IsFilled = true };

            // The loop runs to i == sides inclusive, so the last point repeats the first vertex.
            // Vertex 0 sits at the offset azimuth: with offset 0 and 4 sides the points are (0,r),
            // (r,0), (0,−r), (−r,0). Both callers pass only positive side counts.
            for (int i = 0; i <= sides; i++)
            {
                double angleRad = 2 * Math.PI * i / sides + azimuthOffset;
                double x = radius * Math.Sin(angleRad);
                double y = radius * Math.Cos(angleRad);
                var point = new Point(x, y);

                if (i == 0)
                {
                    figure.StartPoint = point;
                }
                else
                {
                    figure.Segments.Add(new LineSegment(point, true));
                }
            }

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private List<IPlanViewShape> BuildFlangeShapes(
            FlangeMeshData flangeData,
            PoleSectionMeshData sectionData,
            double elevation,
            Color flangeColor)
        {
            var shapes = new List<IPlanViewShape>();
            var flange = flangeData.PoleFlange;

            if (flange == null || sectionData.PoleSection == null)
                return shapes;

            var section = sectionData.PoleSection;
            int crossSides = section.CrossSides;

            // Get the actual cross-section dimensions at this elevation
            // The flangeData.Elevation is the flange center, not the cut point
            // Use the original elevation parameter to get the correct section cross-section
            double actualBottomElev = sectionData.ActualBottomElevation;
            double actualTopElev = sectionData.ActualTopElevation;
            double elevFraction = 0;
            if (actualTopElev - actualBottomElev > 1e-9)
            {
                elevFraction = (elevation - actualBottomElev) / (actualTopElev - actualBottomElev);
            }
            elevFraction = Math.Clamp(elevFraction, 0, 1);

            double actualDiameter = Lerp(section.DiameterBottom, section.DiameterTop, elevFraction);
            double actualDiameterModel = ToModelUnits(actualDiameter);

            // Flange dimensions from flange data
            double flangeOuterRadius = ToModelUnits(flange.OuterDiameter) / 2.0;
            double flangeInnerRadius = ToModelUnits(flange.InnerDiameter) / 2.0;
            // The full inner diameter in model units is compared below with the pole diameter at
            // the cut to choose the shape of the second outline.
            double flangeInnerModel = ToModelUnits(flange.InnerDiameter);

            // Apply tower azimuth rotation
            double baseAzimuthOffset = _towerAzimuth * Math.PI / 180.0;

            // Polygonal sections give flangeGeometry a polygon matching the shell. holeGeometry is
            // a polygon only when the flange's inner diameter is smaller than the pole diameter at
            // the cut, and a circle otherwise. Round sections use circles for both outlines.
            bool hasPolygonInner = crossSides > 0;
            bool hasPolygonOuter = crossSides > 0 && flangeInnerModel < actualDiameterModel;

            Geometry flangeGeometry;
            if (hasPolygonInner)
            {
                flangeGeometry = CreatePolygonGeometry(flangeInnerRadius, crossSides, baseAzimuthOffset);
            }
            else
            {
                flangeGeometry = new EllipseGeometry(new Point(0, 0), flangeInnerRadius, flangeInnerRadius);
            }

            Geometry holeGeometry;
            if (hasPolygonOuter)
            {
                holeGeometry = CreatePolygonGeometry(flangeOuterRadius, crossSides, baseAzimuthOffset);
            }
            else
            {
                holeGeometry = new EllipseGeometry(new Point(0, 0), flangeOuterRadius, flangeOuterRadius);
            }

            // The filled ring is holeGeometry (the outer-diameter outline) minus flangeGeometry
            // (the inner-diameter outline), and both polygons use the tower azimuth so they line
            // up with the shell.
            var flangeRing = new CombinedGeometry(GeometryCombineMode.Exclude, holeGeometry, flangeGeometry);

            // The fill reuses the flange color's RGB at alpha 100 regardless of that color's own
            // alpha, while the outline uses the full color.
            var shape = new ProfileShape
            {
                Position = new Point(0, 0),
                Rotation = 0,  // Rotation already applied to geometry
                ProfileGeometry = flangeRing,
                FillColor = Color.FromArgb(100, flangeColor.R, flangeColor.G, flangeColor.B),
                StrokeColor = flangeColor,
                StrokeThickness = 0.002,
                SourceObject = flangeData
            };
            shape.SetCategory(PlanViewCategory.Appurtenance);
            shapes.Add(shape);

            return shapes;
        }

        private List<IPlanViewShape> BuildBoltHoleShapes(
            FlangeMeshData flangeData,
            Color boltHoleColor)
        {
            var shapes = new List<IPlanViewShape>();
            var flange = flangeData.PoleFlange;

            // A zero or negative bolt count or hole diameter means no holes are drawn.
            if (flange == null || flange.BoltNumber <= 0 || flange.HoleDiameter <= 0)
                return shapes;

            double holeRadius = ToModelUnits(flange.HoleDiameter) / 2.0;
            // flange.Radius is used directly as the bolt circle radius and is not halved like the
            // diameters.
            double holeCenterRadius = ToModelUnits(flange.Radius);
            double startAzimuthRad = flange.StartAzimuth * Math.PI / 180.0;
            double towerAzimuthRad = _towerAzimuth * Math.PI / 180.0;

            for (int i = 0; i < flange.BoltNumber; i++)
            {
                // Holes are spaced evenly from the start azimuth plus the tower azimuth; for
                // example, 8 bolts with start 0 and tower 0 sit every 45°, with the first on +Y.
                double angle = startAzimuthRad + 2 * Math.PI * i / flange.BoltNumber + towerAzimuthRad;
                double x = holeCenterRadius * Math.Sin(angle);
                double y = holeCenterRadius * Math.Cos(angle);

                var holeShape = new CircleShape
                {
                    Center = new Point(x, y),
                    Radius = holeRadius,
                    InnerRadius = 0,
                    FillColor = boltHoleColor,
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.001
                };
                holeShape.SetCategory(PlanViewCategory.Appurtenance);
                shapes.Add(holeShape);
            }

            return shapes;
        }

        private List<IPlanViewShape> BuildGussetShapes(
            FlangeMeshData flangeData,
            PoleSectionMeshData sectionData,
            double elevation,
            bool isTopElevation,
            Color shellColor)
        {
            var shapes = new List<IPlanViewShape>();
            var flange = flangeData.PoleFlange;

            // Gussets need a positive gusset ID and count, a matching entry in the tower's gusset
            // list, and a material matching its MaterialType; if any of these is missing, an empty
            // list is returned.
            if (flange == null || flange.GussetID <= 0 || flange.GussetNumber <= 0)
                return shapes;

            var gusset = _tower.FlangeGussets?.FirstOrDefault(g => g.GussetID == flange.GussetID);
            if (gusset == null)
                return shapes;

            Material? gussetMaterial = null;
            if (gusset.MaterialType > 0 && _tower.Materials != null)
            {
                gussetMaterial = _tower.Materials.FirstOrDefault(m => m.ID == gusset.MaterialType);
            }

            if (gussetMaterial == null)
                return shapes;

            double gussetWidth = ToModelUnits(gussetMaterial.Width);
            // Plate thickness prefers FlangeThickness and falls back to WebThickness, which is the
            // reverse of the order used in GetWallThickness.
            double gussetThickness = gussetMaterial.FlangeThickness > 0 ?
                ToModelUnits(gussetMaterial.FlangeThickness) :
                ToModelUnits(gussetMaterial.WebThickness);

            // A non-positive width or thickness would give a degenerate rectangle, so no gussets
            // are drawn.
            if (gussetWidth <= 0 || gussetThickness <= 0)
                return shapes;

            var section = sectionData.PoleSection;
            if (section == null)
                return shapes;

            // Get the actual cross-section dimensions at this elevation
            double elevFraction = GetElevationFraction(sectionData, elevation);
            double actualDiameter = Lerp(section.DiameterBottom, section.DiameterTop, elevFraction);
            double actualOuterRadius = ToModelUnits(actualDiameter) / 2.0;

            // Get section wall thickness to find inner wall position
            double sectionWallThickness = GetWallThickness(section);
            double sectionWallThicknessModel = ToModelUnits(sectionWallThickness);
            int crossSides = section.CrossSides;
            double apothem = crossSides > 0 ? sectionWallThicknessModel / Math.Cos(Math.PI / crossSides) : sectionWallThicknessModel;
            // Unlike the shell's inner radius, this one is not clamped; it is used only in the
            // comparison with the flange's outer radius.
            double actualInnerRadius = actualOuterRadius - apothem;

            double outerDia = ToModelUnits(flange.OuterDiameter);
            double outerRadius = outerDia / 2.0;
            double startAzRad = flange.GussetStartAzimuth * Math.PI / 180.0;
            double towerAzimuthRad = _towerAzimuth * Math.PI / 180.0;

            for (int i = 0; i < flange.GussetNumber; i++)
            {
                // Each gusset angle already includes the tower azimuth, which is subtracted again
                // before the shell radius lookup.
                double gussetAz = startAzRad + 2 * Math.PI * i / flange.GussetNumber + towerAzimuthRad;

                // Check if flange outer circle is smaller than inner wall to determine clearance
                double gussetPlacementRadius;
                // When the flange's outer edge lies inside the pole's inner wall, gussets start
                // from the flange edge; otherwise they start from the shell radius at this
                // azimuth, which PolygonHelpers returns with the tower azimuth passed as a
                // separate argument.
                if (outerRadius < actualInnerRadius)
                {
                    gussetPlacementRadius = outerRadius;
                }
                else
                {
                    // Calculate gusset placement radius at this azimuth for polygon
                    // Account for tower azimuth rotation when calculating polygon shell radius
                    gussetPlacementRadius = PolygonHelpers.GetShellRadiusAtAzimuth(
                        actualOuterRadius,
                        crossSides,
                        gussetAz - towerAzimuthRad,  // Remove tower azimuth for base calculation
                        towerAzimuthRad);  // Pass tower azimuth for rotation
                }

                // Offsetting the center by half the plate width puts the plate's inner end on the
                // placement radius; for example, radius 10 and width 4 give a center radius of 12.
                double centerRadius = gussetPlacementRadius + gussetWidth / 2.0;
                double gussetCenterX = centerRadius * Math.Sin(gussetAz);
                double gussetCenterY = centerRadius * Math.Cos(gussetAz);

                // Rotation is the negated gusset azimuth in degrees, and the rectangle's Height is
                // the gusset width while its Width is the plate thickness.
                double angleDeg = -gussetAz * 180.0 / Math.PI;

                var shape = new RectangleShape
                {
                    Center = new Point(gussetCenterX, gussetCenterY),
                    Width = gussetThickness,
                    Height = gussetWidth,
                    Rotation = angleDeg,
                    FillColor = shellColor,
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.001
                };
                shape.SetCategory(PlanViewCategory.Appurtenance);
                shapes.Add(shape);
            }

            return shapes;
        }

        /// <summary>
        /// The first section in list order whose range, widened by 0.01 at both ends, contains the
        /// elevation wins, so at a shared joint the earlier section is chosen. If none matches, the
        /// section whose nearer end is closest is used, and null comes back only when there are no
        /// sections.
        /// </summary>
        private PoleSectionMeshData? FindSectionAtElevation(MonopoleMeshData monopoleData, double elevation)
        {
            // Try to find section containing this elevation
            var section = monopoleData.Sections.FirstOrDefault(s =>
                elevation >= s.ActualBottomElevation - 0.01 &&
                elevation <= s.ActualTopElevation + 0.01);

            if (section == null)
            {
                // Find closest section
                section = monopoleData.Sections.OrderBy(s =>
                    Math.Min(Math.Abs(s.ActualBottomElevation - elevation),
                             Math.Abs(s.ActualTopElevation - elevation))).FirstOrDefault();
            }

            return section;
        }

        /// <summary>
        /// Get elevation fraction (0 at bottom, 1 at top) for the given elevation.
        /// </summary>
        private double GetElevationFraction(PoleSectionMeshData sectionData, double elevation)
        {
            double sectionHeight = sectionData.ActualTopElevation - sectionData.ActualBottomElevation;
            if (sectionHeight <= 1e-9)
                return 0;
            return Math.Clamp((elevation - sectionData.ActualBottomElevation) / sectionHeight, 0, 1);
        }

        /// <summary>
        /// Get wall thickness from PoleSection's material.
        /// </summary>
        private double GetWallThickness(PoleSection section)
        {
            // The material is matched on the section's own ID, and WebThickness is used unless it
            // is exactly zero, in which case FlangeThickness is used. No match, a non-positive ID
            // or a missing material list gives zero.
            if (section.ID > 0 && _tower.Materials != null)
            {
                var material = _tower.Materials.FirstOrDefault(m => m.ID == section.ID);
                if (material != null)
                {
                    return material.WebThickness == 0 ? material.FlangeThickness : material.WebThickness;
                }
            }
            return 0;
        }

        private double ToModelUnits(double value)
        {
            // Every dimension passes through UnitConverter with the unit system given at
            // construction before it is combined into geometry.
            return UnitConverter.ToModelUnits(value, _units);
        }

        private static double Lerp(double a, double b, double t)
        {
            // A linear blend where t 0 gives a and t 1 gives b; for example, t 0.25 between 24 and
            // 18 gives 22.5.
            return a + (b - a) * t;
        }
    }
}
