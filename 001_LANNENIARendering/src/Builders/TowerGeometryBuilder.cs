using LANNENIA.Core.Enums;
using LANNENIA.Core.Extensions;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;
using LANNENIA.Rendering.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace LANNENIA.Rendering.Builders
{
    /// <summary>
    /// Builds display geometry for a lattice tower from its active panel geometries, section
    /// materials and tower components. Points use X and Y in plan and Z as elevation. Leg angles
    /// run clockwise from +Y because X comes from sine and Y from cosine.
    /// </summary>
    public class TowerGeometryBuilder
    {
        public UnitSystem Units { get; set; }
        public float TowerAzimuth { get; set; } = 0.0f;
        public FaceWidthReference FaceWidthMode { get; set; }
        public int CircleSegments { get; set; } = 16;
        public Material DefaultMaterial { get; set; }

        /// <summary>
        /// Returns one PanelMeshData per active panel geometry, ordered by bottom elevation.
        /// Inactive panels are filtered out before numbering, so SectionIndex is the position in
        /// this sorted list, not in tower.PanelGeometries.
        /// </summary>
        public TowerMeshData BuildTower(Tower tower)
        {
            var meshData = new TowerMeshData();

            var sections = tower.PanelGeometries
                .Active()
                .OrderBy(p => p.ElevationBottom)
                .ToList();

            int idx = 0;
            foreach (var panelGeom in sections)
            {
                // The overlapping materials found here are not passed on. BuildPanelSection
                // resolves materials again for each subdivision from tower.MastMaterials.
                var effectiveMastMaterials = FindMastMaterials(tower.MastMaterials, panelGeom);
                var panelMesh = BuildPanelSection(panelGeom, tower.Materials, tower.MastMaterials, tower.TowerComponents);
                panelMesh.SectionIndex = idx;
                meshData.Panels.Add(panelMesh);
                idx++;
            }

            return meshData;
        }
        /// <summary>
        /// Alternating V panels become single-diagonal panels that flip direction on every
        /// subdivision. Left starts with a left diagonal at index 0; Right starts with a right one.
        /// Other types pass through unchanged.
        /// </summary>
        private PanelType GetEffectivePanelType(PanelType type, int panelIndex)
        {
            // panelIndex is the subdivision index inside one panel section, so the pattern
            // restarts at the bottom of each section.
            bool isEven = panelIndex % 2 == 0;
            return type switch
            {
                PanelType.D => isEven ? PanelType.Z
                                                           : PanelType.S,
                PanelType.C => isEven ? PanelType.S
                                                           : PanelType.Z,
                _ => type
            };
        }
        /// <summary>
        /// Splits the section into equal-height subdivisions and builds legs, horizontals and
        /// bracing for each. Materials are resolved again per subdivision, so members inside one
        /// section can differ where section materials change.
        /// </summary>
        public PanelMeshData BuildPanelSection(PanelGeometry panelGeom, List<Material> materials, List<MastMaterial> mastmaterials, List<TowerComponent> towerComponents)
        {
            var panelMesh = new PanelMeshData { PanelGeometry = panelGeom };

            // Calculate subdivisions along height
            double totalHeight = panelGeom.ElevationTop - panelGeom.ElevationBottom;
            // Rounds to the nearest whole number of panels, with at least one. Example: 12 m total
            // with PanelHeight 5 m gives 2.4, which rounds to 2 panels of 6 m each. A PanelHeight
            // of zero or less gives a single panel spanning the whole section.
            int subdivisions = panelGeom.PanelHeight > 0
                ? Math.Max(1, (int)Math.Round(totalHeight / panelGeom.PanelHeight))
                : 1;

            double subdivisionHeight = totalHeight / subdivisions;

            Material materialL = null;
            Material materialD = null;
            Material materialH = null;
            Material materialSD = null;
            Material materialSH = null;

            // Build for each vertical subdivision
            for (int i = 0; i < subdivisions; i++)
            {
                double elevBottom = panelGeom.ElevationBottom + i * subdivisionHeight;
                double elevTop = elevBottom + subdivisionHeight;

                // Matches on the subdivision's mid-elevation. When nothing matches, every
                // ResolveMaterial call below gets a null id and returns DefaultMaterial.
                var mastMaterialL = FindMastMaterialByElevations(mastmaterials, elevBottom, elevTop);
                materialL = ResolveMaterial(materials, towerComponents, mastMaterialL?.MaterialLegsID, mastMaterialL?.LegsRef);
                materialD = ResolveMaterial(materials, towerComponents, mastMaterialL?.MaterialDiagonalID, mastMaterialL?.DiagonalRef);
                materialH = ResolveMaterial(materials, towerComponents, mastMaterialL?.MaterialHorizontalID, mastMaterialL?.HorizontalRef);
                materialSD = ResolveMaterial(materials, towerComponents, mastMaterialL?.MaterialSubDiagonalID, mastMaterialL?.SubDiagonalRef);
                materialSH = ResolveMaterial(materials, towerComponents, mastMaterialL?.MaterialSubHorizontalID, mastMaterialL?.SubHorizontalRef);

                // t1 and t2 feed the face-width interpolation, so a tapered section narrows
                // linearly. Example: widths 3.0 to 1.5 over 2 subdivisions give 3.0, 2.25 and 1.5
                // at the three levels.
                double t1 = (double)i / subdivisions;        // 0 to 1 from bottom to top
                double t2 = (double)(i + 1) / subdivisions;  // 0 to 1 from bottom to top

                double fwBottom = Lerp(panelGeom.FaceWidthBottom,panelGeom.FaceWidthTop, t1);
                double fwTop = Lerp(panelGeom.FaceWidthBottom, panelGeom.FaceWidthTop, t2);
                // Build legs for this subdivision
                var legs = BuildLegs(panelGeom.NumberLegs, elevBottom, elevTop, fwBottom, fwTop, materialL);
                legs.ForEach(leg => leg.SourceObject = panelGeom);
                // SubDiagonals further down get SourceObject only; SourceSubObject is not set on
                // them.
                legs.ForEach(leg => leg.SourceSubObject = mastMaterialL);
                panelMesh.Legs.AddRange(legs);

                // Build horizontals at top of this subdivision
                var horizontals = BuildHorizontals(panelGeom.NumberLegs, elevTop, fwTop, materialH, materialL);
                horizontals.ForEach(Hor => Hor.SourceObject = panelGeom);
                horizontals.ForEach(Hor => Hor.SourceSubObject = mastMaterialL);
                panelMesh.Horizontals.AddRange(horizontals);

                // Build bracing for this subdivision
                var bracing = BuildBracing(panelGeom.Type, panelGeom.NumberLegs, elevBottom, elevTop, fwBottom, fwTop, i, panelGeom.SubDivide, materialD, materialSD, materialSH, materialL);
                bracing.Diagonals.ForEach(diag => diag.SourceObject = panelGeom);
                bracing.Diagonals.ForEach(diag => diag.SourceSubObject = mastMaterialL);
                bracing.SubHorizontals.ForEach(subhor => subhor.SourceObject = panelGeom);
                bracing.SubHorizontals.ForEach(subhor => subhor.SourceSubObject = mastMaterialL);
                bracing.SubDiagonals.ForEach(subdiag => subdiag.SourceObject = panelGeom);
                panelMesh.Diagonals.AddRange(bracing.Diagonals);
                panelMesh.SubDiagonals.AddRange(bracing.SubDiagonals);
                panelMesh.SubHorizontals.AddRange(bracing.SubHorizontals);
            }
            return panelMesh;
        }

        /// <summary>
        /// Returns an empty list when material is null, so a missing leg material hides every leg
        /// in that subdivision.
        /// </summary>
        public List<MemberData> BuildLegs(int numLegs, double elevBottom, double elevTop, double fwBottom, double fwTop, Material material)
        {
            var legs = new List<MemberData>();
            if (material == null) return legs;

            Point3D[] basePositions = GetLegPositions(numLegs, fwBottom, elevBottom);
            Point3D[] topPositions = GetLegPositions(numLegs, fwTop, elevTop);
            for (int i = 0; i < numLegs; i++)
            {
                // Converts GetLegAngle from radians to degrees and adds 180. For 4 legs this is
                // replaced by i * 90 plus TowerAzimuth.
                double legAngle = GetLegAngle(numLegs, i) * 180 / Math.PI + 180;
                if (numLegs == 4)
                {
                    legAngle = i * 90 + TowerAzimuth;
                }
                var leg = new MemberData
                {
                    NumberOfLegs=numLegs, MemberType = MemberType.Leg,
                    StartPoint = basePositions[i],
                    EndPoint = topPositions[i],
                    Material = material,
                    LegIndex = i,
                    FacingAzimuth = CalculateLegFacingAzimuth(numLegs, i),
                    Rotation=legAngle
                };
                legs.Add(leg);
            }
            return legs;
        }
        /// <summary>
        /// The first leg sits at GetLegAngle(numLegs, 0). Each point is radius * (sin, cos) at the
        /// given elevation.
        /// </summary>
        public Point3D[] GetLegPositions(int numLegs, double faceWidth, double elevation)
        {
            var positions = new Point3D[numLegs];

            // Calculate radius from face width and number of legs
            double radius = CalculateRadiusFromFaceWidth(numLegs, faceWidth);

            for (int i = 0; i < numLegs; i++)
            {
                double angle = GetLegAngle(numLegs, i);
                double x = radius * Math.Sin(angle);
                double y = radius * Math.Cos(angle);
                positions[i] = new Point3D(x, y, elevation);
            }

            return positions;
        }

        private double GetLegAngle(int numLegs, int legIndex)
        {
            double baseAngle = 2 * Math.PI * legIndex / numLegs;
            // Any leg count other than 3 gets a 45° offset, which puts a 4-leg tower's faces
            // square to the axes.
            double offset = numLegs == 3 ? 0 : Math.PI / 4; // Rotate square towers 45°
                                                            // Settable azimuth:
            double azimuthAngle = TowerAzimuth * Math.PI / 180.0; // Azimuth in radian

            // TowerAzimuth is in degrees and is added after conversion. The result is not wrapped,
            // so it can exceed 2π.
            return baseAngle + offset + azimuthAngle;
        }

        /// <summary>
        /// Calculates the compass azimuth (degrees) of the flat face of the leg.
        /// </summary>
        private double CalculateLegFacingAzimuth(int numLegs, int legIndex)
        {
            double angle = GetLegAngle(numLegs, legIndex);
            // The returned degrees are not normalised to 0–360.
            return angle * 180.0 / Math.PI;
        }

        public double CalculateRadiusFromFaceWidth(int numLegs, double faceWidth)
        {
            // For a regular polygon inscribed in a circle:
            // Distance between adjacent vertices = 2 * R * sin(π/n)
            // So R = faceWidth / (2 * sin(π/n))

            double sinComponent = Math.Sin(Math.PI / numLegs);
            // Example: face width 2.0 with 3 legs gives R = 2 / (2 · sin 60°) ≈ 1.155. With 4 legs
            // it gives 2 / (2 · sin 45°) ≈ 1.414.
            return faceWidth / (2 * sinComponent);
        }

        private Vector3D GetHeelOffset1(int numLegs, int legIndex, Material material,UnitSystem units)
        {
            // Heel offset only applies to 3-leg towers with angle sections
            if (numLegs != 3 || material == null ) return new Vector3D(0, 0, 0);
            // Returns a zero offset unless the tower has 3 legs and an angle-section leg material.
            if (material.MaterialType != MaterialType.Angle) return new Vector3D(0, 0, 0);

            // Get angle dimensions in model units (meters)
            double flangeWidth = UnitConverter.ToModelUnits(material.Width, units);
            double depth = material.Height > 0 ? UnitConverter.ToModelUnits(material.Height, units) : flangeWidth;
            double webThickness = material.FlangeThickness>0?UnitConverter.ToModelUnits(material.FlangeThickness, units):UnitConverter.ToModelUnits(material.WebThickness, units);

            // The angle section is facing outward
            double rotationAngleSection = 45 * Math.PI / 180;    // 45 degrees, because we are facing outwards
            double depthAngle = 60 * Math.PI / 180;              // 60 degrees between the faces of a 3-leg tower

            // For 3-leg towers, the heel machining typically cuts off the corner
            // The heel offset moves the centerline position outward
            double sinA = Math.Sin(rotationAngleSection);

            // Simplified approach: heel offset is proportional to angle profile size
            // and creates clearance for the inside corner of the profile
            double heelOffset = -((flangeWidth * sinA) + (depth * Math.Sin(depthAngle))) / 2;

            // Get the leg angle direction
            double angle = GetLegAngle(numLegs, legIndex);

            // Heel offset moves the member AWAY from tower center (to the outside)
            double offsetX =  -heelOffset * Math.Sin(angle);
            double offsetY =  -heelOffset * Math.Cos(angle);

            return new Vector3D(offsetX, offsetY, 0);
        }

        /// <summary>
        /// Calculate heel offset for cornerless 90-degree angles (like 60mmL6mm/50mmL6mm/60mmL6mm)
        /// </summary>
        private Vector3D GetHeelOffset(int numLegs, int legIndex, Material legmaterial,Material material, UnitSystem units)
        {
            // Only 3-leg towers with an angle-section leg material get an offset; everything else
            // returns zero. material is dereferenced further down without a null check, so callers
            // must pass a bracing material.
            if (numLegs != 3 || legmaterial == null) return new Vector3D(0, 0, 0);
            if (legmaterial.MaterialType != MaterialType.Angle) return new Vector3D(0, 0, 0);

            // Get angle dimensions in model units
            double flangeWidth = UnitConverter.ToModelUnits(legmaterial.Width, units);
            double depth = legmaterial.Height>0?UnitConverter.ToModelUnits(legmaterial.Height, units):flangeWidth;
            double webThickness = legmaterial.FlangeThickness > 0 ? UnitConverter.ToModelUnits(legmaterial.FlangeThickness, units) : UnitConverter.ToModelUnits(legmaterial.WebThickness, units);
            double memberThickness = material.FlangeThickness > 0 ? UnitConverter.ToModelUnits(material.FlangeThickness, units) : UnitConverter.ToModelUnits(material.WebThickness, units);


            // N1: reference point on member centerline
            double alfa = 15.0;
            double reductionAngle = alfa * Math.PI / 180.0;    // 15 degrees
            double rotationAngleSection = 45 * Math.PI / 180;
            double rotationAngle = (45+alfa) * Math.PI / 180;

            double gamma = alfa/2 *Math.PI / 180.0;
            double memberReductionAngle = (45 -alfa/2) * Math.PI / 180.0;
            // Calculate flange offset (X-axis direction)
            double a = flangeWidth* Math.Sin(rotationAngleSection);
            double x1 = a + depth * Math.Sin(rotationAngle);
            // Calculate web offset (Y-axis direction)
            double x2 = x1 + webThickness*Math.Cos(rotationAngle);

            double x3 = webThickness / Math.Cos(gamma) + webThickness * webThickness * Math.Sin(alfa * Math.PI / 180) / (flangeWidth + depth);
            double x4 = a + x3* Math.Sin(memberReductionAngle);
            // The result is the mean of four estimates of how far the angle corner sits from the
            // leg centre.
            double x = (a +x1 + x2 +x4) / 4;
            double j1 = x2 / 2;

            //distance to the rotation point for vector (dX, dY) is relative component of web (center member_
            double  distance = x + webThickness + memberThickness;
            // Calculate angle of elevation to angle corner
            double legAngle = GetLegAngle(numLegs, legIndex);
            // Calculate vector offset along Y-axis for flange & along X-axis for web
            double offsetX =  distance * Math.Sin(legAngle);
            double offsetY =  distance * Math.Cos(legAngle);

            return new Vector3D(offsetX, offsetY, 0);
        }


        /// <summary>
        /// Returns where a horizontal or diagonal meets the leg legIndex on the face shared with
        /// adjacentLegIndex. Non-angle legs, and leg counts other than 3 or 4, use the bare leg
        /// centreline.
        /// </summary>
        public Point3D GetBracingConnectionPoint(int numLegs, double faceWidth, double elevation, int legIndex, int adjacentLegIndex, Material legMaterial, Material memberMaterial)
        {
            // Get the basic leg position (on faceWidth circle)
            var allLegPositions = GetLegPositions(numLegs, faceWidth, elevation);
            var legPosition = allLegPositions[legIndex];

            // If no leg material or not an angle, return basic position
            if (legMaterial == null || legMaterial.MaterialTypeCode != "L")
                return legPosition;

            // Get leg dimensions
            double legWidth = UnitConverter.ToModelUnits(legMaterial.Width, Units);       // flange width
            double webThickness = UnitConverter.ToModelUnits(legMaterial.WebThickness==0? legMaterial.FlangeThickness: legMaterial.WebThickness, Units);

            // Get bracing member thickness
            double memberThickness = UnitConverter.ToModelUnits(memberMaterial.Width==0 ? memberMaterial.Height : memberMaterial.Width, Units); // thickness in width direction
            if (numLegs == 3)
            {
                // Calculate heel offset for this leg
                var heelOffset = GetHeelOffset(numLegs, legIndex, legMaterial, memberMaterial, Units);
                var adjustedLegPosition = legPosition + heelOffset;
                var adjacentLegPosition = allLegPositions[adjacentLegIndex];
                var adjacentheelOffset = GetHeelOffset(numLegs, adjacentLegIndex, legMaterial, memberMaterial, Units);
                // Direction from this leg toward adjacent leg
                var directionToAdjacent = (adjacentLegPosition +adjacentheelOffset) - adjustedLegPosition;
                directionToAdjacent.Normalize();

                // Move the connection point toward the adjacent leg by 1.5 flange widths
                var connectionOffset = legWidth * 1.5;

                // Example: a 0.1 m flange gives a connection 0.15 m in from the shifted leg point,
                // along the face.
                return adjustedLegPosition + directionToAdjacent * connectionOffset;
            }
            else if (numLegs == 4)
            {
                // For 4-leg angle sections: check if we're connecting to an adjacent leg on the same face
                var adjacentLegPosition = allLegPositions[adjacentLegIndex];

                // Determine if this is an adjacent connection (same tower face)
                var directionToAdjacent = new Vector3D(
                    adjacentLegPosition.X - legPosition.X,
                    adjacentLegPosition.Y - legPosition.Y,
                    0);
                directionToAdjacent.Normalize();

                // Assume bracing connects perpendicular to the angle profile
                // Determine which flange is facing the adjacent leg

                // Get perpendicular direction (flange direction for bracing attachment)
                var flangeDirection = new Vector3D(-directionToAdjacent.Y, directionToAdjacent.X, 0);

                // Make the flange direction point away from the tower centre
                if (flangeDirection.X * legPosition.X + flangeDirection.Y * legPosition.Y < 0)
                {
                    flangeDirection = new Vector3D(directionToAdjacent.Y, -directionToAdjacent.X, 0);
                }

                // Offset the connection point to match the actual flange position
                // Flange is positioned at edge of profile (centerline + webThickness/2 in the flange direction)
                // Then bracing plate extends from flange centerline by half its thickness
                double flangeOffset = legWidth/2 - webThickness - memberThickness / 2;  // Distance from profile centerline to flange centerline
                var flangePosition = new Point3D(
                    legPosition.X + flangeDirection.X * flangeOffset,
                    legPosition.Y + flangeDirection.Y * flangeOffset,
                    legPosition.Z);
                // Kept at zero, so 4-leg connections move only sideways off the face and not along
                // it.
                double connectionOffset = 0;

                return flangePosition + directionToAdjacent * connectionOffset;
            }
            return legPosition;
        }
        /// <summary>
        /// Build horizontal members at the given elevation of each face
        /// Each face has one horizontal connecting its two legs
        /// </summary>
        public List<MemberData> BuildHorizontals(
            int numLegs,
            double elevation,
            double faceWidth,
            Material material,
            Material legMaterial)
        {
            var horizontals = new List<MemberData>();
            if (material == null) return horizontals;

            // For n legs, there are n faces (sides of the polygon)
            for (int faceIndex = 0; faceIndex < numLegs; faceIndex++)
            {
                // Connect leg i to leg (i+1) mod n
                int leg1Index = faceIndex;
                // The modulo closes the polygon, so the last face joins leg n−1 back to leg 0.
                int leg2Index = (faceIndex + 1) % numLegs;

                // Get connection points with heel offset if applicable
                var point1 = GetBracingConnectionPoint(numLegs, faceWidth, elevation, leg1Index, leg2Index, legMaterial, material);
                // The leg indexes are swapped for the second end, so each end is offset toward the
                // opposite leg of the same face.
                var point2 = GetBracingConnectionPoint(numLegs, faceWidth, elevation, leg2Index, leg1Index, legMaterial, material);

                var horizontal = new MemberData
                {
                    NumberOfLegs=numLegs,
                    MemberType = MemberType.Horizontal,
                    StartPoint = point1,
                    EndPoint = point2,
                    Material = material,
                    FaceIndex = faceIndex
                };

                horizontals.Add(horizontal);
            }

            return horizontals;
        }

        public BracingData BuildBracing(
            PanelType type, int numLegs,
            double elevBottom, double elevTop,
            double fwBottom, double fwTop, int panelIndexInSection,
            int subDivide,
            Material diagMaterial, Material subDiagMaterial, Material subHorzMaterial,
            Material legMaterial)
        {
            var bracing = new BracingData();
            // With no diagonal material, nothing is built, including sub-members, even when sub
            // materials exist.
            if (diagMaterial == null) return bracing;

            // Get effective type (alternating panels switch diagonal direction)
            var effectiveType = GetEffectivePanelType(type, panelIndexInSection);

            // Build for each face
            for (int faceIndex = 0; faceIndex < numLegs; faceIndex++)
            {
                int leg1Index = faceIndex;
                int leg2Index = (faceIndex + 1) % numLegs;

                // Get connection points with heel offset
                var bl = GetBracingConnectionPoint(numLegs, fwBottom, elevBottom, leg1Index, leg2Index, legMaterial, diagMaterial);
                var br = GetBracingConnectionPoint(numLegs, fwBottom, elevBottom, leg2Index, leg1Index, legMaterial, diagMaterial);
                var tl = GetBracingConnectionPoint(numLegs, fwTop, elevTop, leg1Index, leg2Index, legMaterial, diagMaterial);
                var tr = GetBracingConnectionPoint(numLegs, fwTop, elevTop, leg2Index, leg1Index, legMaterial, diagMaterial);

                // Add face bracing (main diagonals)
                var faceMembers = GenerateFaceBracing(effectiveType, bl, br, tl, tr, faceIndex, diagMaterial);
                bracing.Diagonals.AddRange(faceMembers);

                // Add subdivision members if needed
                if (subDivide > 0 && (type == PanelType.X || type == PanelType.XS || type == PanelType.A || type == PanelType.V))
                {
                    // A missing sub-diagonal material falls back to the diagonal material. A
                    // missing sub-horizontal material only skips the ties.
                    var subMembers = GenerateSubDivision(effectiveType, bl, br, tl, tr, faceIndex, subDivide, subDiagMaterial ?? diagMaterial, subHorzMaterial);
                    bracing.SubDiagonals.AddRange(subMembers.SubDiagonals);
                    bracing.SubHorizontals.AddRange(subMembers.SubHorizontals);
                }
            }
            return bracing;
        }

        private List<MemberData> GenerateFaceBracing(
            PanelType type,
            Point3D bl, Point3D br, Point3D tl, Point3D tr,
            int faceIndex,
            Material material)
        {
            var members = new List<MemberData>();

            // Panel types not listed here add no diagonals to the face.
            switch (type)
            {
                case PanelType.A:
                    // V apex at TOP, legs at BOTTOM-LEFT and BOTTOM-RIGHT
                    Point3D apex = MidPoint(tl, tr);
                    members.Add(CreateDiagonal(apex, bl, faceIndex, material));
                    members.Add(CreateDiagonal(apex, br, faceIndex, material));
                    break;

                case PanelType.V:
                    // V apex at BOTTOM, legs at TOP-LEFT and TOP-RIGHT
                    Point3D apex2 = MidPoint(bl, br);
                    members.Add(CreateDiagonal(apex2, tl, faceIndex, material));
                    members.Add(CreateDiagonal(apex2, tr, faceIndex, material));
                    break;

                case PanelType.X:
                case PanelType.XS:
                    // X crossed diagonals - always draw both simultaneously
                    members.Add(CreateDiagonal(bl, tr, faceIndex, material));
                    members.Add(CreateDiagonal(br, tl, faceIndex, material));
                    break;

                case PanelType.Z:
                    // Single diagonal from bottom-left to top-right
                    members.Add(CreateDiagonal(bl, tr, faceIndex, material));
                    break;

                case PanelType.S:
                    // Single diagonal from bottom-right to top-left
                    members.Add(CreateDiagonal(br, tl, faceIndex, material));
                    break;
            }

            return members;
        }

        private BracingData GenerateSubDivision(
            PanelType type,
            Point3D bl, Point3D br, Point3D tl, Point3D tr,
            int faceIndex,
            int subDivide,
            Material subDiagMaterial,
            Material subHorzMaterial)
        {
            // XPanel and sixLPanel subdivisions are built differently
            if (type == PanelType.X || type == PanelType.XS)
            {
                return GenerateXPanelSubDivision(bl, br, tl, tr, faceIndex,
                    subDivide, subDiagMaterial, subHorzMaterial);
            }

            // V-type subdivisions
            return GenerateAVSubDivision(type, bl, br, tl, tr, faceIndex,
                subDivide, subDiagMaterial, subHorzMaterial);
        }

        // ═══════════════════════════════════════════════════════════════════
        // SUBDIVISION - V panels (AV panel)
        // ═══════════════════════════════════════════════════════════════════
        private BracingData GenerateAVSubDivision(
            PanelType type,
            Point3D bl, Point3D br, Point3D tl, Point3D tr,
            int faceIndex, int subDivide,
            Material subDiagMaterial,
            Material subHorzMaterial)
        {
            var result = new BracingData();
            // A subDivide below 1 yields no members.
            if (subDivide < 1) return result;

            bool isVPanel = (type == PanelType.A);   // A: apex TOP;    otherwise: apex BOTTOM

            // ── 1. Determine VAPEX and base edge ──────────────────────────
            // apex TOP    → vapex = MidPoint(tl, tr)   base = (bl, br)
            // apex BOTTOM → vapex = MidPoint(bl, br)   base = (tl, tr)
            // legA / legB are the tower leg ends on the apex side
            Point3D vapex, baseL, baseR, legA, legB;

            if (isVPanel)  // LeftSingleVPanel
            {
                vapex = MidPoint(tl, tr);   // top vertex
                baseL = bl;                  // bottom-left
                baseR = br;                  // bottom-right
                legA = tl;                  // top-left   – other leg ends
                legB = tr;                  // top-right  – other leg ends
            }
            else           // RightSingleVPanel
            {
                vapex = MidPoint(bl, br);   // bottom vertex
                baseL = tl;                  // top-left
                baseR = tr;                  // top-right
                legA = bl;
                legB = br;
            }

            // ── 2. Interpolation loop ─────────────────────────────────────
            int n = subDivide;
            var lA = new Point3D[n];
            var rA = new Point3D[n];
            var lB = new Point3D[n];
            var rB = new Point3D[n];

            for (int i = 0; i < n; i++)
            {
                // Ticks sit strictly between the ends. Example: n = 2 gives t = 1/3 and 2/3.
                double t = (i + 1.0) / (n + 1);
                // Ticks along the tower legs, from the base toward the apex side
                lA[i] = LerpPoint(baseL, legA, t);

                lB[i] = LerpPoint(baseR, legB, t);

                // Ticks along the V members, from the base toward the apex
                rA[i] = LerpPoint(baseL, vapex, t);
                rB[i] = LerpPoint(baseR, vapex, t);
            }

            // ── 3. Horizontal ties from each leg tick to its V member tick ─
            if (subHorzMaterial != null)
                for (int i = 0; i < n; i++)
                {
                    result.SubHorizontals.Add(CreateSubHorizontal(lA[i], rA[i],
                                         faceIndex, subHorzMaterial));
                    result.SubHorizontals.Add(CreateSubHorizontal(lB[i], rB[i],
                                         faceIndex, subHorzMaterial));
                }

            // ── 4. Sub-diagonals from each V member tick to the next leg tick ─
            //       last entry ends at the leg end on the apex side
            if (subDiagMaterial != null)
                for (int i = 0; i < n; i++)
                {
                    // The last sub-diagonal ends at the apex-side leg end, because no tick follows
                    // it.
                    Point3D nextBase = (i < n - 1) ? lA[i + 1] : legA;
                    Point3D nextBaseR = (i < n - 1) ? lB[i + 1] : legB;

                    // Left side
                    result.SubDiagonals.Add(CreateSubDiagonal(rA[i], nextBase,
                                              faceIndex, subDiagMaterial));
                    // Right side
                    result.SubDiagonals.Add(CreateSubDiagonal(rB[i], nextBaseR,
                                              faceIndex, subDiagMaterial));
                }

            return result;
        }

        // ═══════════════════════════════════════════════════════════════════
        // SUBDIVISION - XPanel
        // Supported subdivision counts: 1 and 3
        // ═══════════════════════════════════════════════════════════════════
        private BracingData GenerateXPanelSubDivision(
            Point3D bl, Point3D br, Point3D tl, Point3D tr,
            int faceIndex, int subDivide,
            Material subDiagMaterial,
            Material subHorzMaterial)
        {
            var result = new BracingData();

            // Only 1 and 3 produce members; any other count returns empty.
            switch (subDivide)
            {
                case 1:
                case 3:
                    // Both layouts are anchored on the crossing of the main diagonals
                    if (!TryIntersect(bl, tr, br, tl, out Point3D xCenter))
                        break;

                    if (subDivide == 1)
                    {
                        // Single centered X: cross-ties from the crossing to the legs
                        if (subHorzMaterial != null)
                        {
                            Point3D cutL = MidPoint(bl, tl);
                            Point3D cutR = MidPoint(br, tr);
                            // Both leg-side ends are raised by 0.01 model units above the leg
                            // midpoint.
                            cutL.Z += 0.01;
                            cutR.Z += 0.01;
                            result.SubHorizontals.Add(CreateSubHorizontal(
                                xCenter, cutL, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(
                                xCenter, cutR, faceIndex, subHorzMaterial));
                        }
                    }
                    else
                    {
                        // Quarter points on both legs
                        Point3D p1 = LerpPoint(bl, tl, 0.75);
                        Point3D p2 = LerpPoint(bl, tl, 0.5);  // middle of left leg
                        Point3D p3 = LerpPoint(bl, tl, 0.25);
                        Point3D p4 = LerpPoint(br, tr, 0.75);
                        Point3D p5 = LerpPoint(br, tr, 0.5);  // middle of right leg
                        Point3D p6 = LerpPoint(br, tr, 0.25);

                        // Quarter points on the main diagonals
                        Point3D p7 = LerpPoint(bl, tr, 0.25);
                        Point3D p8 = LerpPoint(bl, tr, 0.75);
                        Point3D p9 = LerpPoint(br, tl, 0.25);
                        Point3D p10 = LerpPoint(br, tl, 0.75);

                        // Ties from the leg points to the diagonals
                        if (subHorzMaterial != null)
                        {
                            result.SubHorizontals.Add(CreateSubHorizontal(p1, p10, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(p2, xCenter, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(p3, p7, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(p4, p8, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(p5, xCenter, faceIndex, subHorzMaterial));
                            result.SubHorizontals.Add(CreateSubHorizontal(p6, p9, faceIndex, subHorzMaterial));
                        }

                        // Sub-diagonals from the leg midpoints to the diagonals
                        if (subDiagMaterial != null)
                        {
                            result.SubDiagonals.Add(CreateSubDiagonal(p10, p2, faceIndex, subDiagMaterial));
                            result.SubDiagonals.Add(CreateSubDiagonal(p2, p7, faceIndex, subDiagMaterial));
                            result.SubDiagonals.Add(CreateSubDiagonal(p8, p5, faceIndex, subDiagMaterial));
                            result.SubDiagonals.Add(CreateSubDiagonal(p5, p9, faceIndex, subDiagMaterial));
                        }
                    }
                    break;
            }

            return result;
        }
        private MemberData CreateSubHorizontal(Point3D start, Point3D end, int faceIndex, Material material)
        {
            return new MemberData
            {
                MemberType = MemberType.SubHorizontal,
                StartPoint = start,
                EndPoint = end,
                Material = material,
                FaceIndex = faceIndex,
            };
        }

        private MemberData CreateSubDiagonal(Point3D start, Point3D end, int faceIndex, Material material)
        {
            return new MemberData
            {
                MemberType = MemberType.SubDiagonal,
                StartPoint = start,
                EndPoint = end,
                Material = material,
                FaceIndex = faceIndex,
            };
        }

        private MemberData CreateDiagonal(Point3D start, Point3D end, int faceIndex, Material material)
        {
            return new MemberData
            {
                MemberType = MemberType.Diagonal,
                StartPoint = start,
                EndPoint = end,
                Material = material,
                FaceIndex = faceIndex,
                Rotation=270,
            };
        }

        private MemberData CreateHorizontalMember(Point3D start, Point3D end, int faceIndex, Material material)
        {
            return new MemberData
            {
                MemberType = MemberType.Horizontal,
                StartPoint = start,
                EndPoint = end,
                Material = material,
                FaceIndex = faceIndex,
            };
        }

        private static double Lerp(double a, double b, double t) => a + (b - a) * t;
        private static Point3D LerpPoint(Point3D a, Point3D b, double t)
            => new Point3D(Lerp(a.X, b.X, t), Lerp(a.Y, b.Y, t), Lerp(a.Z, b.Z, t));

        /// <summary>Intersection of the lines (p1-p2) and (p3-p4), if they meet.</summary>
        public static bool TryIntersect(Point3D p1, Point3D p2,
                                      Point3D p3, Point3D p4,
                                  out Point3D intersection)
        {
            intersection = default;

            // The method finds the closest points on the two infinite lines. Parameters outside
            // 0–1 are accepted, so the meeting point may lie beyond the segments.
            Vector3D v1 = p2 - p1;
            Vector3D v2 = p4 - p3;
            Vector3D v3 = p1 - p3;

            double a0 = Vector3D.DotProduct(v1, v1);
            double a1 = Vector3D.DotProduct(v1, v2);
            double a2 = Vector3D.DotProduct(v2, v2);
            double b0 = Vector3D.DotProduct(v1, v3);
            double b1 = Vector3D.DotProduct(v2, v3);

            double denom = a0 * a2 - a1 * a1;
            // A near-zero denominator means the lines are parallel or a segment has zero length.
            if (Math.Abs(denom) < 1e-9)
                return false;

            double t = (a1 * b1 - a2 * b0) / denom;
            double u = (a0 * b1 - a1 * b0) / denom;

            Point3D pa = p1 + v1 * t;
            Point3D pb = p3 + v2 * u;

            // Skew lines whose closest points are more than 1e-6 apart count as not meeting.
            if ((pa - pb).Length > 1e-6)
                return false;

            intersection = pa;
            return true;
        }
        private static Point3D MidPoint(Point3D a, Point3D b) => LerpPoint(a, b, 0.5);

        private MastMaterial FindMastMaterial(List<MastMaterial> mastMaterials, PanelGeometry panel)
        {
            return mastMaterials.Active().FirstOrDefault(m =>
                m.ElevationBottom <= panel.ElevationBottom &&
                m.ElevationTop >= panel.ElevationTop);
        }
        /// <summary>
        /// Find ALL definition materials that overlap with the given panel
        /// </summary>
        private List<MastMaterial> FindMastMaterials(List<MastMaterial> mastMaterials, PanelGeometry panel)
        {
            // Uses strict bounds, so a material that only touches the panel at one elevation is
            // excluded.
            return mastMaterials.Active()
                .Where(m => m.ElevationBottom < panel.ElevationTop && m.ElevationTop > panel.ElevationBottom)
                .OrderBy(m => m.ElevationBottom)
                .ToList();
        }
        private MastMaterial FindMastMaterialByElevations(List<MastMaterial> mastMaterials, double elevationBot, double elevationTop)
        {
            double midElevation = (elevationBot + elevationTop) / 2;
            // Bounds are inclusive, and the first active match in list order wins where ranges
            // overlap.
            return mastMaterials.Active().FirstOrDefault(m =>
                midElevation >= m.ElevationBottom && midElevation <= m.ElevationTop);
        }

        private Material GetMaterial(List<Material> materials, int? materialId)
        {
            if (!materialId.HasValue || materialId <= 0)
                return DefaultMaterial;

            var material = materials.FirstOrDefault(m => m.ID == materialId.Value);
            return material ?? DefaultMaterial;
        }

        /// <summary>
        /// Resolves a MaterialId to an actual Material.
        /// refType == 1 means MaterialId is a TowerComponent ID - look up that component's MaterialId.
        /// refType == 0 or null means MaterialId is directly a Material ID.
        /// </summary>
        private Material ResolveMaterial(List<Material> materials, List<TowerComponent> towerComponents, int? id, short? refType)
        {
            // Ids that are null or ≤ 0 resolve to DefaultMaterial, which may itself be null.
            if (!id.HasValue || id <= 0)
                return DefaultMaterial;

            // refType = 1: MaterialId is a TowerComponent ID
            if (refType == 1 && towerComponents != null)
            {
                var tc = towerComponents.FirstOrDefault(t => t.ID == id.Value);
                if (tc == null) return DefaultMaterial;

                // The component's MaterialType value is matched against Material.ID.
                var material = materials.FirstOrDefault(m => m.ID == tc.MaterialType);
                return material ?? DefaultMaterial;
            }

            // refType = 0 or null: MaterialId is directly a Material ID
            var mat = materials.FirstOrDefault(m => m.ID == id.Value);
            return mat ?? DefaultMaterial;
        }

    }
}
