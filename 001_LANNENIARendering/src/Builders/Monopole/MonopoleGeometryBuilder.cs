using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Extensions;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.Monopole
{
    /// <summary>
    /// Builds 3D mesh geometry for a monopole tower.
    /// </summary>
    public class MonopoleGeometryBuilder
    {
        // Generation settings.
        public int CircleSegments { get; set; } = 24;
        public int MinVerticalSegments { get; set; } = 4;
        public double VerticalSegmentsPerUnit { get; set; } = 2.0;
        public int MaxVerticalSegments { get; set; } = 60;

        public LANNENIA.Core.Enums.UnitSystem Units { get; set; }
        public float TowerAzimuth { get; set; } = 0.0f;
        public double FlangeAboveRatio { get; set; } = 0.0;

        /// <summary>
        /// Builds the entire monopole geometry from a Tower.
        /// </summary>
        public MonopoleMeshData BuildMonopole(Tower tower)
        {
            var mesh = new MonopoleMeshData();

            // With no active assemblies or no active sections, an empty mesh is returned rather
            // than null.
            if (tower.PoleAssemblies == null || !tower.PoleAssemblies.Active().Any())
                return mesh;

            if (tower.PoleSections == null || !tower.PoleSections.Active().Any())
                return mesh;

            // Sort assemblies by elevation base.
            var sortedAssemblies = tower.PoleAssemblies.Active().OrderBy(a => a.ElevationBase).ToList();

            // Build lookup dictionaries.
            var sectionLookup = tower.PoleSections.Active()
                .Where(s => !string.IsNullOrEmpty(s.SectionName))
                .GroupBy(s => s.SectionName.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);

            var flangeLookup = new Dictionary<int, PoleFlange>();
            if (tower.PoleFlanges != null)
            {
                foreach (var flange in tower.PoleFlanges.Active())
                {
                    // If a flange ID appears twice, the later active entry silently replaces the
                    // earlier one. The gusset lookup below does the same.
                    flangeLookup[flange.ID] = flange;
                }
            }

            var gussetLookup = new Dictionary<int, FlangeGusset>();
            if (tower.FlangeGussets != null)
            {
                foreach (var gusset in tower.FlangeGussets.Active())
                {
                    gussetLookup[gusset.GussetID] = gusset;
                }
            }

            // Build holes-in-shell lookup: section name -> list of holes.
            var holeInShellLookup = new Dictionary<string, List<HoleInShell>>();
            if (tower.HolesInShell != null)
            {
                foreach (var hole in tower.HolesInShell.Active())
                {
                    // Keys are trimmed but still case-sensitive, unlike the section lookup. A hole
                    // whose name differs only in case from its section is never drawn.
                    var key = hole.SectionName.Trim();
                    if (!holeInShellLookup.ContainsKey(key))
                        holeInShellLookup[key] = new List<HoleInShell>();
                    holeInShellLookup[key].Add(hole);
                }
            }

            // --- Slip connection detection ---
            // Walk through assemblies: if neither the previous section's top flange nor the
            // section's bottom flange exists, compute a slip/drop distance.
            var sectionInfos = CalculateSectionElevations(sortedAssemblies, sectionLookup, flangeLookup, tower.Materials);

            // Build each section.
            for (int i = 0; i < sectionInfos.Count; i++)
            {
                var info = sectionInfos[i];
                // Every SectionInfo comes from a successful lookup, so this guard only protects
                // against a null entry in the section list.
                if (info.Section == null) continue;

                var sectionMesh = BuildSection(info, flangeLookup, gussetLookup, holeInShellLookup, tower.Materials);

                mesh.Sections.Add(sectionMesh);
            }

            return mesh;
        }

        /// <summary>
        /// Computes adjusted elevations, detecting slip connections between sections.
        /// </summary>
        private List<SectionInfo> CalculateSectionElevations(
            List<PoleAssembly> sortedAssemblies,
            Dictionary<string, PoleSection> sectionLookup,
            Dictionary<int, PoleFlange> flangeLookup,
            List<Material> materials)
        {
            var result = new List<SectionInfo>();

            for (int i = 0; i < sortedAssemblies.Count; i++)
            {
                var assembly = sortedAssemblies[i];
                // Names are trimmed here, and the dictionary ignores case, so "S1 " and "s1" find
                // the same section.
                if (!sectionLookup.TryGetValue(assembly.SectionName.Trim(), out var section))
                    continue;

                var info = new SectionInfo
                {
                    Assembly = assembly,
                    Section = section,
                    BottomElevation = assembly.ElevationBase,
                    TopElevation = assembly.ElevationBase + section.Length,
                    SlipLength = 0,
                    IsSlipConnection = false
                };

                // The first placed section always sits at its stated base. Sections after it may
                // shift, and that shift carries on to every section stacked above through
                // prevInfo.TopElevation.
                if (i > 0)
                {
                    // The previous section is the last one actually placed. Assemblies whose
                    // section name had no match are skipped, so it can differ from
                    // sortedAssemblies[i - 1].
                    var prevInfo = result.LastOrDefault();
                    if (prevInfo != null)
                    {
                        // A flange ID counts only when it is positive and present among the active
                        // flanges. An ID that points at an inactive or missing flange is treated
                        // as having no flange.
                        bool prevHasTopFlange = prevInfo.Section.FlangeTypeTop > 0 &&
                                                flangeLookup.ContainsKey(prevInfo.Section.FlangeTypeTop);
                        bool currHasBottomFlange = section.FlangeTypeBottom > 0 &&
                                                    flangeLookup.ContainsKey(section.FlangeTypeBottom);

                        // Slip connection: neither the previous section's top flange nor this section's bottom flange exist.
                        if (!prevHasTopFlange && !currHasBottomFlange)
                        {
                            double slipLength = CalculateSlipLength(prevInfo.Section, section, materials);
                            info.SlipLength = slipLength;

                            // The upper section is pulled down by the overlap so that it
                            // telescopes over the lower one. Its top moves down by the same
                            // amount, so the section length is kept.
                            info.BottomElevation = prevInfo.TopElevation - slipLength;
                            info.TopElevation = info.BottomElevation + section.Length;
                            info.IsSlipConnection = true;
                        }
                    }
                }

                result.Add(info);
            }

            return result;
        }

        /// <summary>
        /// Calculates slip length for a tapered section connection.
        /// </summary>
        private double CalculateSlipLength(PoleSection lowerSection, PoleSection upperSection, List<Material> materials)
        {
            double lowerBottomDiam = ToModelUnits(lowerSection.DiameterBottom);
            double lowerTopDiam = ToModelUnits(lowerSection.DiameterTop);
            double upperBottomDiam = ToModelUnits(upperSection.DiameterBottom);

            // Get shell thickness from the Material table using the upper section's material.
            double shellThickness = 0;
            // The material is matched on the upper section's ID, the same key BuildSection uses
            // for the shell thickness.
            var mat = materials?.FirstOrDefault(m => m.ID == upperSection.ID);
            if (mat != null)
            {
                // A zero web thickness falls back to the flange thickness field. If no material
                // matches, the thickness stays 0 and the outer diameter is used as is.
                shellThickness = ToModelUnits(mat.WebThickness == 0 ? mat.FlangeThickness : mat.WebThickness);
            }

            // Average wall diameter at the bottom of the upper section
            int crossSides = lowerSection.CrossSides;
            double wallDiam;
            // On a polygon the wall is measured across the flats. Dividing by cos(π/n) converts
            // that thickness to the corner-to-corner direction the diameter uses.
            if (crossSides > 2)
                wallDiam = upperBottomDiam - 2 * shellThickness / Math.Cos(Math.PI / crossSides);
            else
                wallDiam = upperBottomDiam - 2 * shellThickness;

            double dbot = lowerBottomDiam;
            double dtop = lowerTopDiam;
            double section_len = lowerSection.Length;

            // A straight lower section has no taper to wedge into, and this also keeps the
            // division below from dividing by zero.
            if (Math.Abs(dbot - dtop) < 1e-9)
                return 0;

            // Linear interpolation to find where the lower section's diameter = wallDiam
            double z = ((wallDiam - dbot) * section_len) / (dtop - dbot);
            // Only a crossing strictly inside the lower section counts. If the upper section is
            // wider than the lower base or narrower than its top, no overlap is applied.
            if (z > 0 && z < section_len)
                return section_len - z;

            return 0;
        }

        /// <summary>
        /// Builds geometry for a single pole section (shell + flanges + gussets + holes).
        /// </summary>
        private PoleSectionMeshData BuildSection(
            SectionInfo info,
            Dictionary<int, PoleFlange> flangeLookup,
            Dictionary<int, FlangeGusset> gussetLookup,
            Dictionary<string, List<HoleInShell>> holeInShellLookup,
            List<Material> materials)
        {
            var section = info.Section;
            var sectionData = new PoleSectionMeshData
            {
                PoleSection = section,
                PoleAssembly = info.Assembly,
                ActualBottomElevation = info.BottomElevation,
                ActualTopElevation = info.TopElevation,
                SlipLength = info.SlipLength,
                IsSlipConnection = info.IsSlipConnection
            };

            // Compute diameters in model units.
            double diameterBottom = ToModelUnits(section.DiameterBottom);
            double diameterTop = ToModelUnits(section.DiameterTop);

            // Get shell thickness from the materials table.
            Material mat = null;
            double shellThickness = 0;
            if (section.ID > 0 && materials != null)
            {
                mat = materials.FirstOrDefault(m => m.ID == section.ID);
                if (mat != null)
                {
                    shellThickness = ToModelUnits(mat.WebThickness == 0 ? mat.FlangeThickness : mat.WebThickness);
                }
            }

            // Build shell mesh with actual (slip-adjusted) elevations.
            int crossSides = section.CrossSides;
            sectionData.ShellMesh = BuildShellMesh(
                info.BottomElevation, info.TopElevation,
                diameterBottom, diameterTop,
                shellThickness, crossSides);

            // Build flanges.
            if (section.FlangeTypeBottom > 0 && flangeLookup.TryGetValue(section.FlangeTypeBottom, out var botFlange))
            {
                double flangeElev = info.BottomElevation;
                double poleDiam = diameterBottom;
                sectionData.BottomFlange = BuildFlange(botFlange, flangeElev, poleDiam, shellThickness, crossSides, gussetLookup, materials, isBottomFlange: true);
            }

            if (section.FlangeTypeTop > 0 && flangeLookup.TryGetValue(section.FlangeTypeTop, out var topFlange))
            {
                double flangeElev = info.TopElevation;
                double poleDiam = diameterTop;
                sectionData.TopFlange = BuildFlange(topFlange, flangeElev, poleDiam, shellThickness, crossSides, gussetLookup, materials, isBottomFlange: false);
            }

            // Build holes-in-shell.
            if (holeInShellLookup.TryGetValue(section.SectionName.Trim(), out var holes))
            {
                foreach (var hole in holes)
                {
                    BuildHoleInShell(hole, sectionData, section);
                }
            }

            return sectionData;
        }

        /// <summary>
        /// Builds the shell (tapered cylinder) mesh for a pole section.
        /// </summary>
        private MeshGeometry3D BuildShellMesh(
            double elevBottom,
            double elevTop,
            double diameterBottom,
            double diameterTop,
            double thickness,
            int crossSides)
        {
            var mesh = new MeshGeometry3D();

            double height = elevTop - elevBottom;
            // A section of zero or negative height returns an empty mesh. Callers still add it to
            // the section list.
            if (height < 1e-6) return mesh;

            // Fall back to circle segments when no valid cross sides are given.
            int sides = crossSides > 0 ? crossSides : CircleSegments;

            // Compute vertical segments based on height.
            int verticalSegments = (int)Math.Clamp(
                Math.Ceiling(height * VerticalSegmentsPerUnit),
                MinVerticalSegments,
                MaxVerticalSegments);

            // Outer and inner radii at each ring.
            double rOuterBot = diameterBottom / 2.0;
            double rOuterTop = diameterTop / 2.0;
            // Polygon walls use the same across-the-flats to across-the-corners correction as
            // CalculateSlipLength, so the inner and outer faces stay parallel.
            var factor = crossSides > 0 ? Math.Cos(Math.PI / crossSides) : 1;
            double thickColumn = crossSides > 0 ? thickness / factor : thickness;
            double rInnerBot = rOuterBot - thickColumn;
            double rInnerTop = rOuterTop - thickColumn;

            // Ensure inner radius doesn't go below zero.
            rInnerBot = Math.Max(rInnerBot, 0.001);
            rInnerTop = Math.Max(rInnerTop, 0.001);

            // Rotation offset for tower azimuth.
            double azimuthRad = TowerAzimuth * Math.PI / 180.0;

            // Generate ring vertices.
            // We store positions as a grid: verticalSegments+1 rings x (sides * 2) vertices (inner + outer)
            int ringCount = verticalSegments + 1;

            // For each ring, compute positions.
            for (int ring = 0; ring < ringCount; ring++)
            {
                double t = (double)ring / verticalSegments;
                double z = Lerp(elevBottom, elevTop, t);
                double rOuter = Lerp(rOuterBot, rOuterTop, t);
                double rInner = Lerp(rInnerBot, rInnerTop, t);

                for (int side = 0; side < sides; side++)
                {
                    double angle = 2.0 * Math.PI * side / sides + azimuthRad;
                    double sinA = Math.Sin(angle);
                    double cosA = Math.Cos(angle);

                    // Azimuth is measured from +Y toward +X (x = r sin, y = r cos), with Z up. The
                    // same convention is used for every azimuth in this class.
                    mesh.Positions.Add(new Point3D(rOuter * sinA, rOuter * cosA, z));
                    mesh.Positions.Add(new Point3D(rInner * sinA, rInner * cosA, z));
                }
            }

            // Build quads connecting rings: outer faces.
            for (int ring = 0; ring < verticalSegments; ring++)
            {
                for (int side = 0; side < sides; side++)
                {
                    int nextSide = (side + 1) % sides;

                    int baseIdx = ring * (sides * 2);
                    int nextBaseIdx = (ring + 1) * (sides * 2);

                    // Current ring: outer=(side*2), inner=(side*2+1)
                    // Next ring: outer=(side*2), inner=(side*2+1)
                    int ci0 = baseIdx + side * 2;
                    int ci1 = baseIdx + nextSide * 2;
                    int ni0 = nextBaseIdx + side * 2;
                    int ni1 = nextBaseIdx + nextSide * 2;

                    mesh.TriangleIndices.Add(ci0);
                    mesh.TriangleIndices.Add(ni0);
                    mesh.TriangleIndices.Add(ci1);
                    mesh.TriangleIndices.Add(ci1);
                    mesh.TriangleIndices.Add(ni0);
                    mesh.TriangleIndices.Add(ni1);
                }
            }

            // Inner faces (reverse winding).
            for (int ring = 0; ring < verticalSegments; ring++)
            {
                for (int side = 0; side < sides; side++)
                {
                    int nextSide = (side + 1) % sides;

                    int baseIdx = ring * (sides * 2);
                    int nextBaseIdx = (ring + 1) * (sides * 2);

                    int c1 = baseIdx + side * 2 + 1;
                    int c2 = baseIdx + nextSide * 2 + 1;
                    int n1 = nextBaseIdx + side * 2 + 1;
                    int n2 = nextBaseIdx + nextSide * 2 + 1;

                    mesh.TriangleIndices.Add(c1);
                    mesh.TriangleIndices.Add(c2);
                    mesh.TriangleIndices.Add(n1);
                    mesh.TriangleIndices.Add(c2);
                    mesh.TriangleIndices.Add(n2);
                    mesh.TriangleIndices.Add(n1);
                }
            }

            // Add annular end caps at top and bottom (a ring shape, not disks).
            BuildAnnularCap(mesh, 0, sides, isTop: false);
            int baseIdxTop = verticalSegments * (sides * 2);
            BuildAnnularCap(mesh, baseIdxTop, sides, isTop: true);

            return mesh;
        }

        /// <summary>
        /// Builds an annular (ring) end cap between outer and inner edges of a ring.
        /// </summary>
        private void BuildAnnularCap(MeshGeometry3D mesh, int ringBaseIndex, int circumSegments, bool isTop)
        {
            for (int i = 0; i < circumSegments; i++)
            {
                int outerCurrent = ringBaseIndex + i * 2;
                int innerCurrent = ringBaseIndex + i * 2 + 1;
                int outerNext = ringBaseIndex + ((i + 1) % circumSegments) * 2;
                int innerNext = ringBaseIndex + ((i + 1) % circumSegments) * 2 + 1;

                // Top and bottom caps use opposite winding so that each faces away from the shell.
                if (isTop)
                {
                    mesh.TriangleIndices.Add(outerCurrent);
                    mesh.TriangleIndices.Add(outerNext);
                    mesh.TriangleIndices.Add(innerCurrent);
                    mesh.TriangleIndices.Add(innerCurrent);
                    mesh.TriangleIndices.Add(outerNext);
                    mesh.TriangleIndices.Add(innerNext);
                }
                else
                {
                    mesh.TriangleIndices.Add(outerCurrent);
                    mesh.TriangleIndices.Add(innerCurrent);
                    mesh.TriangleIndices.Add(outerNext);
                    mesh.TriangleIndices.Add(outerNext);
                    mesh.TriangleIndices.Add(innerCurrent);
                    mesh.TriangleIndices.Add(innerNext);
                }
            }
        }

        /// <summary>
        /// Builds a hole-in-shell mesh around the pole at the hole's distance along the section.
        /// Interpolates circumference at the exact hole elevation and places the hole at that location.
        /// </summary>
        private void BuildHoleInShell(
            HoleInShell hole,
            PoleSectionMeshData sectionData,
            PoleSection section)
        {
            // Compute actual elevation of the hole.
            double holeElevation = sectionData.ActualBottomElevation + hole.Distance;

            // Interpolate diameter at this specific elevation.
            double t = 0;
            double sectionHeight = sectionData.ActualTopElevation - sectionData.ActualBottomElevation;
            if (sectionHeight > 1e-9)
                t = (holeElevation - sectionData.ActualBottomElevation) / sectionHeight;
            // The clamp keeps holes whose Distance is beyond the section length at the end
            // diameter. The elevation itself is not clamped.
            t = Math.Clamp(t, 0, 1);

            // The diameter is interpolated in input units and then converted. This gives the same
            // result as converting first, because the conversion is linear.
            double diameterAtHole = Lerp(section.DiameterBottom, section.DiameterTop, t);
            double poleRadius = ToModelUnits(diameterAtHole) / 2.0;

            // Compute the pole surface point where the hole should go.
            // Hole azimuth is relative to the pole; the absolute azimuth adds the tower azimuth.
            double holeAzimuthRad = hole.Azimuth * Math.PI / 180.0;
            double towerAzimuthRad = TowerAzimuth * Math.PI / 180.0;
            double absoluteAzimuthRad = holeAzimuthRad + towerAzimuthRad;

            // Compute cross-section radius at this elevation.
            // The pole is a polygon, not a circle, so the radius depends on the azimuth.
            double poleRadiusAtAzimuth = GetShellRadiusAtAzimuth(poleRadius, section.CrossSides,
                holeAzimuthRad, towerAzimuthRad);

            // Compute hole dimensions in model units.
            double holeWidth = ToModelUnits(hole.Width);
            double holeHeight = ToModelUnits(hole.Height);

            // Build hole mesh (oval/cone).
            MeshGeometry3D holeMesh;
            // Shape 0 is drawn as an oval. Any other value is drawn as a rectangle.
            if (hole.Shape == 0) // Oval
            {
                holeMesh = BuildHoleOvalMesh(
                    poleRadiusAtAzimuth, absoluteAzimuthRad, holeElevation,
                    holeWidth / 2.0, holeHeight / 2.0,
                    section.CrossSides, poleRadius);
            }
            else // Rectangle
            {
                holeMesh = BuildHoleRectMesh(
                    poleRadiusAtAzimuth, absoluteAzimuthRad, holeElevation,
                    holeWidth, holeHeight,
                    section.CrossSides, poleRadius);
            }

            // Only holes that produced geometry are recorded, which keeps HolesInShell and
            // HoleInShellMeshes index-aligned.
            if (holeMesh != null && holeMesh.Positions.Count > 0)
            {
                sectionData.HoleInShellMeshes.Add(holeMesh);
                sectionData.HolesInShell.Add(hole);
            }
        }

        /// <summary>
        /// Builds a flange mesh (annular disk) at the given elevation.
        /// Includes bolt holes and gussets.
        /// </summary>
        private FlangeMeshData BuildFlange(
            PoleFlange flange,
            double elevation,
            double poleDiameterModel,
            double poleThickness,
            int poleSides,
            Dictionary<int, FlangeGusset> gussetLookup,
            List<Material> materials,
            bool isBottomFlange)
        {
            var flangeData = new FlangeMeshData
            {
                PoleFlange = flange,
                Elevation = elevation
            };

            double outerRadius = ToModelUnits(flange.OuterDiameter) / 2.0;
            double innerDiam = ToModelUnits(flange.InnerDiameter);
            double innerRadius = innerDiam / 2.0;
            double thickness = ToModelUnits(flange.Thickness);
            double flangeHalfThick = thickness / 2.0;

            // FlangeAboveRatio determines how much of the flange is above the pole elevation.
            double flangeBottomZ = elevation - flangeHalfThick * (1 - FlangeAboveRatio) - flangeHalfThick * FlangeAboveRatio;
            double flangeTopZ = 0;

            // Bottom flanges sit above the elevation, top flanges below it.
            if (isBottomFlange)
            {
                // A bottom flange occupies [elevation, elevation + thickness], and a top flange
                // occupies [elevation - thickness, elevation]. Both therefore lie within the
                // section's own height.
                flangeBottomZ = elevation;
                flangeTopZ = elevation + thickness;
            }
            else
            {
                flangeBottomZ = elevation - thickness;
                flangeTopZ = elevation;
            }

            int innerSegments = poleSides > 0 ? poleSides : CircleSegments;
            // When the flange bore is smaller than the pole diameter, the flange outline follows
            // the pole's polygon sides. Otherwise it is drawn as a circle. If poleSides is 0 in
            // the polygon case, the outer ring uses the circle segment count.
            int outerSegments = innerDiam < poleDiameterModel ? innerSegments : CircleSegments;

            flangeData.FlangeMesh = BuildFlangeMesh(
                flangeBottomZ, flangeTopZ,
                outerRadius, outerSegments,
                innerRadius, innerSegments, poleSides);

            // Build bolt holes.
            if (flange.BoltNumber > 0 && flange.HoleDiameter > 0)
            {
                double holeRadius = ToModelUnits(flange.HoleDiameter) / 2.0;
                double radius = ToModelUnits(flange.Radius);
                double startAzimuthRad = flange.StartAzimuth * Math.PI / 180.0;
                double towerAzimuthRad = TowerAzimuth * Math.PI / 180.0;

                for (int i = 0; i < flange.BoltNumber; i++)
                {
                    // Bolts are evenly spaced from StartAzimuth plus the tower azimuth. Six bolts
                    // starting at 15° fall at 15°, 75° and so on.
                    double azimuth = startAzimuthRad + 2.0 * Math.PI * i / flange.BoltNumber + towerAzimuthRad;
                    double x = radius * Math.Sin(azimuth);
                    double y = radius * Math.Cos(azimuth);

                    var holeMesh = BuildCylinderMesh(
                        new Point3D(x, y, flangeBottomZ - 0.001),
                        new Point3D(x, y, flangeTopZ + 0.001),
                        holeRadius,
                        12,
                        addCaps: true);

                    flangeData.BoltHoleMeshes.Add(holeMesh);
                }
            }

            // Build gussets.
            if (flange.GussetID > 0 && flange.GussetNumber > 0 &&
                gussetLookup.TryGetValue(flange.GussetID, out var gusset))
            {
                flangeData.GussetData = gusset;

                Material gussetMat = null;
                if (gusset.MaterialType > 0 && materials != null)
                {
                    gussetMat = materials.FirstOrDefault(m => m.ID == gusset.MaterialType);
                }

                if (gussetMat != null)
                {
                    double gussetHeight = ToModelUnits(gussetMat.Height);
                    double gussetWidth = ToModelUnits(gussetMat.Width);
                    // Gussets prefer FlangeThickness and fall back to WebThickness. This is the
                    // reverse of the order used for shell thickness.
                    double gussetThickness = gussetMat.FlangeThickness > 0
                        ? ToModelUnits(gussetMat.FlangeThickness)
                        : ToModelUnits(gussetMat.WebThickness);
                    double copesTopH = ToModelUnits(gusset.CopesTopHorizontal);
                    double copesTopV = ToModelUnits(gusset.CopesTopVertical);
                    double copesBotH = ToModelUnits(gusset.CopesBottomHorizontal);
                    double copesBotV = ToModelUnits(gusset.CopesBottomVertical);

                    double startAzimuthRad = flange.GussetStartAzimuth * Math.PI / 180.0;
                    double towerAzimuthRad = TowerAzimuth * Math.PI / 180.0;
                    double poleRadiusM = poleDiameterModel / 2.0;
                    double shellInnerRadiusM = poleRadiusM - poleThickness;

                    for (int i = 0; i < flange.GussetNumber; i++)
                    {
                        double azimuth = startAzimuthRad + 2.0 * Math.PI * i / flange.GussetNumber + towerAzimuthRad;

                        // Shell radius at gusset azimuth (polygon logic)
                        double shellOuterRadius = GetShellRadiusAtAzimuth(poleRadiusM, poleSides, azimuth - towerAzimuthRad, towerAzimuthRad);
                        double shellInnerRadius = GetShellRadiusAtAzimuth(shellInnerRadiusM, poleSides, azimuth - towerAzimuthRad, towerAzimuthRad);

                        // Gusset elevation (built from bottom up)
                        double gussetBottomZ = elevation;
                        double gussetTopZ = elevation;
                        if (isBottomFlange)
                        {
                            gussetBottomZ += thickness;
                            gussetTopZ = gussetBottomZ + gussetHeight;
                        }
                        else
                        {
                            // Top-flange gussets hang below the flange plate. Bottom-flange
                            // gussets stand on top of it.
                            gussetBottomZ = flangeBottomZ - gussetHeight;
                            gussetTopZ = flangeBottomZ;
                        }

                        // Gussets start inside the shell when the flange is smaller than the shell's inner radius,
                        // otherwise on the shell's outer face.
                        double gussetRadius = 0;
                        // If the flange is smaller than the shell bore, the gusset is pulled
                        // inward by its own width so that it ends at the inner wall.
                        if (outerRadius < shellInnerRadius)
                        {
                            gussetRadius = shellInnerRadius - gussetWidth;
                        }
                        else
                        {
                            gussetRadius = shellOuterRadius;
                        }

                        // Build the gusset plate mesh with its cope cuts
                        var gussetMesh = BuildGussetMesh(
                            azimuth, gussetRadius, gussetWidth, 
                            gussetBottomZ, gussetTopZ, gussetHeight, gussetThickness, 
                            copesTopH, copesTopV, copesBotH, copesBotV, 
                            isBottomFlange);
                        flangeData.GussetMeshes.Add(gussetMesh);
                    }
                }
            }

            return flangeData;
        }

        /// <summary>
        /// Builds an annular flange mesh (outer ring with inner hole).
        /// </summary>
        private MeshGeometry3D BuildFlangeMesh(
            double elevBottom,
            double elevTop,
            double outerRadius,
            int outerSegments,
            double innerRadius,
            int innerSegments,
            int poleSides)
        {
            var mesh = new MeshGeometry3D();
            double towerAzimuthRad = TowerAzimuth * Math.PI / 180.0;

            // Generate inner ring points (bottom and top).
            var innerBottom = new Point3D[innerSegments];
            var innerTop = new Point3D[innerSegments];
            for (int i = 0; i < innerSegments; i++)
            {
                double angle = 2.0 * Math.PI * i / innerSegments + towerAzimuthRad;
                double x = innerRadius * Math.Sin(angle);
                double y = innerRadius * Math.Cos(angle);
                innerBottom[i] = new Point3D(x, y, elevBottom);
                innerTop[i] = new Point3D(x, y, elevTop);
            }

            // Generate outer ring points.
            var outerBottom = new Point3D[outerSegments];
            var outerTop = new Point3D[outerSegments];
            for (int i = 0; i < outerSegments; i++)
            {
                double angle = 2.0 * Math.PI * i / outerSegments + towerAzimuthRad;
                double x = outerRadius * Math.Sin(angle);
                double y = outerRadius * Math.Cos(angle);
                outerBottom[i] = new Point3D(x, y, elevBottom);
                outerTop[i] = new Point3D(x, y, elevTop);
            }

            // Add vertices: innerBottom, innerTop, outerBottom, outerTop.
            int innerCount = innerSegments;
            int outerCount = outerSegments;

            foreach (var p in innerBottom) mesh.Positions.Add(p);
            foreach (var p in innerTop) mesh.Positions.Add(p);
            foreach (var p in outerBottom) mesh.Positions.Add(p);
            foreach (var p in outerTop) mesh.Positions.Add(p);

            int innerBotStart = 0;
            int innerTopStart = innerCount;
            int outerBotStart = innerCount * 2;
            int outerTopStart = innerCount * 2 + outerCount;

            // Build annulus faces (top and bottom).
            // For each outer point, find the nearest inner point and create triangles.

            // Top face of annulus.
            BuildAnnularFace(mesh, innerTopStart, innerCount, outerTopStart, outerCount, faceUp: true);

            // Bottom face of annulus.
            BuildAnnularFace(mesh, innerBotStart, innerCount, outerBotStart, outerCount, faceUp: false);

            // Outer side wall.
            for (int i = 0; i < outerCount; i++)
            {
                int next = (i + 1) % outerCount;
                int bi = outerBotStart + i;
                int bn = outerBotStart + next;
                int ti = outerTopStart + i;
                int tn = outerTopStart + next;

                mesh.TriangleIndices.Add(bi);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(tn);
            }

            // Inner side wall.
            for (int i = 0; i < innerCount; i++)
            {
                int next = (i + 1) % innerCount;
                int bi = innerBotStart + i;
                int bn = innerBotStart + next;
                int ti = innerTopStart + i;
                int tn = innerTopStart + next;

                mesh.TriangleIndices.Add(bi);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(tn);
            }

            return mesh;
        }

        /// <summary>
        /// Builds an annular face connecting inner ring to outer ring by finding nearest points.
        /// </summary>
        private void BuildAnnularFace(
            MeshGeometry3D mesh,
            int innerStart,
            int innerCount,
            int outerStart,
            int outerCount,
            bool faceUp)
        {
            // Walk around the outer ring, for each outer point find the closest inner point.
            for (int i = 0; i < outerCount; i++)
            {
                // Both rings start at the same azimuth offset, so comparing unrotated angles is
                // enough to pair them.
                int nextI = (i + 1) % outerCount;

                // Angles of the current and next outer points.
                double outerAngleI = 2.0 * Math.PI * i / outerCount;
                double outerAngleNext = 2.0 * Math.PI * nextI / outerCount;

                // Nearest inner points.
                int innerI = (int)Math.Round(outerAngleI / (2.0 * Math.PI) * innerCount);
                int innerINext = (int)Math.Round(outerAngleNext / (2.0 * Math.PI) * innerCount);
                
                // Rounding can reach innerCount on the last outer point, so the index wraps it
                // back to 0.
                innerI %= innerCount;
                innerINext %= innerCount;

                int oi = outerStart + i;
                int oin = outerStart + nextI;
                int ii = innerStart + innerI;
                int iin = innerStart + innerINext;

                // Create a quad (or triangles when degenerate).
                if (ii == iin)
                {
                    // Triangle fan: outer points connect to same inner point.
                    if (faceUp)
                    {
                        mesh.TriangleIndices.Add(ii);
                        mesh.TriangleIndices.Add(oi);
                        mesh.TriangleIndices.Add(oin);
                    }
                    else
                    {
                        mesh.TriangleIndices.Add(ii);
                        mesh.TriangleIndices.Add(oin);
                        mesh.TriangleIndices.Add(oi);
                    }
                }
                else
                {
                    if (faceUp)
                    {
                        mesh.TriangleIndices.Add(ii);
                        mesh.TriangleIndices.Add(oi);
                        mesh.TriangleIndices.Add(iin);
                        mesh.TriangleIndices.Add(iin);
                        mesh.TriangleIndices.Add(oi);
                        mesh.TriangleIndices.Add(oin);
                    }
                    else
                    {
                        mesh.TriangleIndices.Add(ii);
                        mesh.TriangleIndices.Add(iin);
                        mesh.TriangleIndices.Add(oi);
                        mesh.TriangleIndices.Add(iin);
                        mesh.TriangleIndices.Add(oin);
                        mesh.TriangleIndices.Add(oi);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an oval hole mesh (ellipse fan on the shell surface).
        /// </summary>
        private MeshGeometry3D BuildHoleOvalMesh(
            double shellRadius,
            double azimuthAngle,
            double elevation,
            double radiusH,
            double radiusV,
            int poleSides,
            double poleCircumRadius)
        {
            var mesh = new MeshGeometry3D();
            int segments = 24;
            // The hole sits slightly off the shell surface so that it does not z-fight with the
            // shell faces.
            double protrusion = 0.005; // Protruding from the pole surface.

            // Center point on pole surface.
            double cx = (shellRadius + protrusion) * Math.Sin(azimuthAngle);
            double cy = (shellRadius + protrusion) * Math.Cos(azimuthAngle);
            double cz = elevation;

            // Tangential direction.
            double tanX = Math.Cos(azimuthAngle);
            double tanY = -Math.Sin(azimuthAngle);
            double tanZ = 0;

            // Center vertex of the fan.
            int apexIdx = 0;
            mesh.Positions.Add(new Point3D(cx, cy, cz));

            for (int i = 0; i < segments; i++)
            {
                double angle = 2.0 * Math.PI * i / segments;
                double localH = radiusH * Math.Cos(angle);
                double localV = radiusV * Math.Sin(angle);

                // Position on ellipse in 3D: along tangential and along Z.
                double px = cx + localH * tanX + localV * tanZ;
                double py = cy + localH * tanY + localV * 0;
                double pz = cz + localH * 0 + localV * 1;

                mesh.Positions.Add(new Point3D(px, py, pz));
            }

            // Triangulate: center fan to ellipse ring.
            for (int i = 0; i < segments; i++)
            {
                int ni = (i + 1) % segments;
                mesh.TriangleIndices.Add(apexIdx);
                mesh.TriangleIndices.Add(1 + i);
                mesh.TriangleIndices.Add(1 + ni);
            }

            return mesh;
        }

        /// <summary>
        /// Builds a rectangular hole mesh (flat rectangle on the shell surface).
        /// </summary>
        private MeshGeometry3D BuildHoleRectMesh(
            double shellRadius,
            double azimuthAngle,
            double elevation,
            double width,
            double height,
            int poleSides,
            double poleCircumRadius)
        {
            var mesh = new MeshGeometry3D();
            double protrusion = 0.005;

            // Surface point.
            double cx = (shellRadius + protrusion) * Math.Sin(azimuthAngle);
            double cy = (shellRadius + protrusion) * Math.Cos(azimuthAngle);
            double cz = elevation;

            // Tangential direction.
            double tx = Math.Cos(azimuthAngle);
            double ty = -Math.Sin(azimuthAngle);

            double hw = width / 2;
            double hh = height / 2;

            // Four corners of the rectangle.
            mesh.Positions.Add(new Point3D(cx - hw * tx, cy - hw * ty, cz - hh));
            mesh.Positions.Add(new Point3D(cx + hw * tx, cy + hw * ty, cz - hh));
            mesh.Positions.Add(new Point3D(cx + hw * tx, cy + hw * ty, cz + hh));
            mesh.Positions.Add(new Point3D(cx - hw * tx, cy - hw * ty, cz + hh));

            // Two triangles for the rectangle.
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);

            return mesh;
        }

        /// <summary>
        /// Builds a cylinder mesh between two points.
        /// </summary>
        private MeshGeometry3D BuildCylinderMesh(
            Point3D bottom,
            Point3D top,
            double radius,
            int segments,
            bool addCaps)
        {
            var mesh = new MeshGeometry3D();

            // Direction vector from bottom to top.
            Vector3D direction = top - bottom;
            // A cylinder with zero length returns an empty mesh rather than normalizing a zero
            // vector.
            if (direction.Length < 1e-9) return mesh;

            direction.Normalize();

            // Find perpendicular vectors.
            Vector3D up = Math.Abs(direction.Z) < 0.99 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0);
            Vector3D right = Vector3D.CrossProduct(up, direction);
            right.Normalize();
            Vector3D forward = Vector3D.CrossProduct(direction, right);

            // Bottom ring.
            for (int i = 0; i < segments; i++)
            {
                double angle = 2.0 * Math.PI * i / segments;
                Vector3D offset = right * Math.Cos(angle) * radius + forward * Math.Sin(angle) * radius;
                mesh.Positions.Add(bottom + offset);
            }

            // Top ring.
            for (int i = 0; i < segments; i++)
            {
                double angle = 2.0 * Math.PI * i / segments;
                Vector3D offset = right * Math.Cos(angle) * radius + forward * Math.Sin(angle) * radius;
                mesh.Positions.Add(top + offset);
            }

            // Center points for caps.
            int bottomCenterIdx = mesh.Positions.Count;
            mesh.Positions.Add(bottom);
            int topCenterIdx = mesh.Positions.Count;
            mesh.Positions.Add(top);

            // Side faces.
            for (int i = 0; i < segments; i++)
            {
                int next = (i + 1) % segments;
                int bi = i;
                int bn = next;
                int ti = segments + i;
                int tn = segments + next;

                mesh.TriangleIndices.Add(bi);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(bn);
                mesh.TriangleIndices.Add(ti);
                mesh.TriangleIndices.Add(tn);
            }

            // Caps.
            if (addCaps)
            {
                // Bottom cap.
                for (int i = 0; i < segments; i++)
                {
                    int next = (i + 1) % segments;

                    mesh.TriangleIndices.Add(bottomCenterIdx);
                    mesh.TriangleIndices.Add(next);
                    mesh.TriangleIndices.Add(i);
                }

                // Top cap.
                for (int i = 0; i < segments; i++)
                {
                    int next = (i + 1) % segments;

                    mesh.TriangleIndices.Add(topCenterIdx);
                    mesh.TriangleIndices.Add(segments + i);
                    mesh.TriangleIndices.Add(segments + next);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Builds the gusset plate mesh as an extruded polygon with optional cope cuts.
        /// </summary>
        private MeshGeometry3D BuildGussetMesh(
            double azimuthAngle,
            double shellRadius,
            double gussetWidth,
            double gussetBottom,
            double gussetTop,
            double gussetHeight,
            double gussetThickness,
            double copeTopH,
            double copeTopV,
            double copeBotH,
            double copeBotV,
            bool isBottomFlange)
        {
            var mesh = new MeshGeometry3D();

            double sin = Math.Sin(azimuthAngle);
            double cos = Math.Cos(azimuthAngle);

            Vector3D radialDir = new Vector3D(sin, cos, 0);
            Vector3D tangentialDir = new Vector3D(cos, -sin, 0);

            double halfThk = gussetThickness / 2.0;
            double L = gussetWidth;
            double H = gussetHeight;

            // Polygon: (radial_dist, elevation)
            var polygon = new List<(double rDist, double elev)>();
            // Polygon points are (distance out from gussetRadius, height above gussetBottom). For
            // bottom flanges the cope clips the outer upper corner.
            if (isBottomFlange)
            {
                polygon.Add((0, 0));
                polygon.Add((L, 0));
                if (copeTopH > 0 && copeTopV > 0)
                {
                    polygon.Add((L, H - copeTopV));
                    polygon.Add((L - copeTopH, H));
                }
                else
                {
                    polygon.Add((L, H));
                }
                polygon.Add((0, H));
            }
            else
            {
                // Top flange: the cope sits at the bottom edge
                polygon.Add((0, 0));
                // For top flanges the cope clips the outer lower corner, using the top cope
                // values. The bottom cope values are not used here.
                if (copeTopH > 0 && copeTopV > 0)
                {
                    polygon.Add((L - copeTopH, 0));
                    polygon.Add((L, copeTopV));
                }
                else
                {
                    polygon.Add((L, 0));
                }
                polygon.Add((L, H));
                polygon.Add((0, H));
            }

            int n = polygon.Count;

            // Polygon points at +halfThk
            for (int i = 0; i < n; i++)
            {
                var pt = polygon[i];
                var pos = GetGussetPoint(shellRadius + pt.rDist, gussetBottom + pt.elev, radialDir, tangentialDir, +halfThk);
                mesh.Positions.Add(pos);
            }

            // Polygon points at -halfThk
            for (int i = 0; i < n; i++)
            {
                var pt = polygon[i];
                var pos = GetGussetPoint(shellRadius + pt.rDist, gussetBottom + pt.elev, radialDir, tangentialDir, -halfThk);
                mesh.Positions.Add(pos);
            }

            int backBase = 0;
            int frontBase = n;

            // First cap (fan from the first polygon point)
            for (int i = 1; i < n - 1; i++)
            {
                mesh.TriangleIndices.Add(backBase);
                mesh.TriangleIndices.Add(backBase + i);
                mesh.TriangleIndices.Add(backBase + i + 1);
            }

            // Second cap (winding reversed)
            for (int i = 1; i < n - 1; i++)
            {
                mesh.TriangleIndices.Add(frontBase);
                mesh.TriangleIndices.Add(frontBase + i + 1);
                mesh.TriangleIndices.Add(frontBase + i);
            }

            // Edge quads connecting both faces
            for (int i = 0; i < n; i++)
            {
                int next = (i + 1) % n;

                int p1 = backBase + i;
                int p2 = backBase + next;
                int p3 = frontBase + i;
                int p4 = frontBase + next;

                mesh.TriangleIndices.Add(p1);
                mesh.TriangleIndices.Add(p2);
                mesh.TriangleIndices.Add(p3);

                mesh.TriangleIndices.Add(p3);
                mesh.TriangleIndices.Add(p2);
                mesh.TriangleIndices.Add(p4);
            }

            return mesh;
        }

        /// <summary>
        /// Helper to create a Point3D from polar coordinates and vertical elevation.
        /// </summary>
        private Point3D GetGussetPoint(double radialDist, double elevation, Vector3D radialDir, Vector3D tangentialDir, double tangentialOffset)
        {
            return new Point3D(
                radialDist * radialDir.X + tangentialOffset * tangentialDir.X,
                radialDist * radialDir.Y + tangentialOffset * tangentialDir.Y,
                elevation
            );
        }

        /// <summary>
        /// Computes the shell radius at a specific azimuth for a polygonal monopole.
        /// </summary>
        private double GetShellRadiusAtAzimuth(double circumRadius, int crossSides, double azimuth, double towerAzimuthRad)
        {
            // Zero or negative sides is treated as a circle, so the radius is the same at every
            // azimuth.
            if (crossSides <= 0) return circumRadius;

            double segmentAngle = 2.0 * Math.PI / crossSides;
            // Folds the azimuth into [0, segmentAngle) even when the input is negative, since C# %
            // keeps the sign of the dividend. With 8 sides the segment is 45°, so -10° folds to
            // 35°.
            double layout = (azimuth % segmentAngle + segmentAngle) % segmentAngle;
            double halfSegment = segmentAngle / 2.0;
            
            // Distance from segment center to flat wall plane is circumRadius * cos(halfSegment)
            // Distance from actual radial ray to flat wall plane is circumRadius * cos(halfSegment) / cos(layoutAngle - halfSegment)
            return circumRadius * Math.Cos(halfSegment) / Math.Cos(layout - halfSegment);
        }

        /// <summary>
        /// Converts a value to model units based on the configured UnitSystem.
        /// </summary>
        private double ToModelUnits(double value)
        {
            return UnitConverter.ToModelUnits(value, Units);
        }

        /// <summary>
        /// Linear interpolation helper.
        /// </summary>
        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Interpolates diameter between top and bottom diameter at elevation t (0..1).
        /// </summary>
        public static double InterpolateDiameter(PoleSection section, double t)
        {
            return Lerp(section.DiameterBottom, section.DiameterTop, t);
        }

        /// <summary>
        /// Interpolates the diameter of a pole section at an absolute Z elevation.
        /// </summary>
        public double GetDiameterAtElevation(PoleSectionMeshData sectionData, double elevation)
        {
            // A section with zero height divides by zero here, and the clamp does not catch a NaN.
            double t = (elevation - sectionData.ActualBottomElevation) / (sectionData.ActualTopElevation - sectionData.ActualBottomElevation);
            t = Math.Clamp(t, 0, 1);
            double d1 = ToModelUnits(sectionData.PoleSection.DiameterBottom);
            double d2 = ToModelUnits(sectionData.PoleSection.DiameterTop);
            return Lerp(d1, d2, t);
        }

        /// <summary>
        /// Retrieves the structural outermost radius of the monopole at a target Z elevation in model units.
        /// </summary>
        public double GetRadiusAtElevation(MonopoleMeshData monopoleData, double elevation)
        {
            if (monopoleData == null) return 0;
            // Where slip sections overlap, the first section in build order, which is the lower
            // one, is returned.
            var section = monopoleData.Sections.FirstOrDefault(s => elevation >= s.ActualBottomElevation && elevation <= s.ActualTopElevation);
            if (section == null)
            {
                // Find closest section if not in any exact bounds (e.g. at tip or taper transition boundaries)
                section = monopoleData.Sections.OrderBy(s => Math.Min(Math.Abs(s.ActualBottomElevation - elevation), Math.Abs(s.ActualTopElevation - elevation))).FirstOrDefault();
            }
            if (section == null) return 0;
            return GetDiameterAtElevation(section, elevation) / 2.0;
        }

        /// <summary>
        /// Holds computed section elevation and slip information.
        /// </summary>
        private class SectionInfo
        {
            public PoleAssembly Assembly { get; set; }
            public PoleSection Section { get; set; }
            public double BottomElevation { get; set; }
            public double TopElevation { get; set; }
            public double SlipLength { get; set; }
            public bool IsSlipConnection { get; set; }
        }
    }
}
