using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.LadderGeometry
{
    /// <summary>
    ///     Builds 3D geometry for ladders with proper positioning based on azimuth and distance
    /// </summary>
    public class LadderGeometryBuilder
    {
        public UnitSystem Units { get; set; } = UnitSystem.Imperial;

        // Function to get tower radius at elevation
        public Func<double, double>? GetTowerRadiusAtElevation { get; set; }

        // Function to get tower face width at elevation
        public Func<double, double>? GetTowerFaceWidth { get; set; }

        // Function to get number of legs
        public Func<double, int>? GetTowerNumberOfLegs { get; set; }

        /// <summary>
        ///     Builds ladder geometry with proper spatial arrangement using Point3D
        /// </summary>
        /// <param name="ladder">Ladder to build</param>
        /// <param name="materials">Available materials</param>
        /// <returns>Structured ladder mesh data</returns>
        public LadderMeshData BuildLadder(Core.Models.Ladder ladder, List<Core.Models.Material> materials)
        {
            var meshData = new LadderMeshData { Ladder = ladder };

            // Get ladder dimensions and materials
            var ladderWidth = ToModelUnits(ladder.Width);
            var rungSpacing = ToModelUnits(ladder.Step);

            var railMaterial = GetMaterial(materials, ladder.MaterialRailID);
            var rungMaterial = GetMaterial(materials, ladder.MaterialRungID);
            var safetyRailMaterial = GetMaterial(materials, ladder.MaterialSafetyRailID);

            // Determine if we should follow taper based on distance sign
            var followTaper = ladder.DistanceBottom < 0;

            // Extract ladder parameters
            var towerFaceWidth = GetTowerFaceWidth?.Invoke(ladder.ElevationBottom) ?? 0;
            var numberOfLegs = GetTowerNumberOfLegs?.Invoke(ladder.ElevationBottom) ?? 0;

            // The anti-twist offset is the distance from tower center to the face polygon along
            // the bottom azimuth; four-legged towers rotate the polygon by 45 degrees so faces
            // line up with the azimuth convention.
            var antiTwistOffset = CrossSectionCalcs.DistanceToRegularPolygon(
                towerFaceWidth, numberOfLegs, ladder.AzimuthBottom, numberOfLegs == 4 ? 45 : 0);
            // A negative bottom distance means the ladder follows the taper; its magnitude is
            // measured past the face, so the polygon offset is subtracted to get distance beyond
            // the face.
            var distanceBottom = Math.Abs(ladder.DistanceBottom) - antiTwistOffset;
            // A negative distance places the ladder on the opposite side, so the azimuth turns 180
            // degrees; for example 30 becomes -150.
            var azimuthBottom = ladder.DistanceBottom < 0 ? ladder.AzimuthBottom - 180 : ladder.AzimuthBottom;

            double distanceTop = ladder.DistanceTop;
            var azimuthTop = ladder.AzimuthTop;

            // Calculate bottom and top positions
            var bottomPosition = GetLadderPosition(
                ladder.ElevationBottom,
                Math.Abs(ladder.DistanceBottom),
                azimuthBottom,
                followTaper);

            // A top distance of zero means "not given": the top position is rebuilt from the face
            // offset at the top elevation plus the bottom's extra distance, so the ladder keeps
            // its clearance from a tapering face.
            if (distanceTop == 0)
            {
                var towerFaceWidthTop = GetTowerFaceWidth?.Invoke(ladder.ElevationTop) ?? 0;
                distanceTop = CrossSectionCalcs.DistanceToRegularPolygon(
                    towerFaceWidthTop, numberOfLegs, ladder.AzimuthBottom, numberOfLegs == 4 ? 45 : 0) + distanceBottom;
                azimuthTop = azimuthBottom;
            }

            var topPosition = GetLadderPosition(
                ladder.ElevationTop,
                distanceTop,
                azimuthTop,
                followTaper);

            // Calculate tower radius at bottom for offset calculation
            var towerRadiusBottom = GetTowerRadiusAtElevation?.Invoke(ladder.ElevationBottom) ?? 0;

            // For HelixToolkit 3D: Position ladder in XY plane at the bottom position
            // Ladder local coordinates: Local -Z = outward from tower, +X = perpendicular to outward
            // We want the ladder to stand vertically with its face perpendicular to the outward direction
            var distToLadder2D = Math.Sqrt(bottomPosition.X * bottomPosition.X + bottomPosition.Y * bottomPosition.Y);
            // The flip holds whenever the signed bottom distance is smaller than the face offset,
            // which includes every negative (taper-following) distance.
            var shouldFlip = ladder.DistanceBottom < antiTwistOffset;

            // Calculate perpendicular direction for rail offset (im Uhrzeigersinn um 90°, then scale by half width)
            var orientationRad = ladder.Orientation * Math.PI / 180.0;
            // Sine goes to X and cosine to Y, the same compass convention as positions, so 0
            // degrees gives (0, 1, 0) and 90 degrees gives (1, 0, 0).
            var perpendicularDir = new Vector3D(Math.Sin(orientationRad), Math.Cos(orientationRad), 0);
            perpendicularDir.Normalize();

            // Get rail width for offset calculation
            double railWidth = railMaterial?.Height ?? 0;

            // Calculate rail offset vector (half ladder width + half rail width)
            Vector3D railOffset = perpendicularDir * (ladderWidth / 2 + ToModelUnits(railWidth) / 2);

            // Generate rungs (rungs don't need offset - they're perpendicular to rails)
            if (rungMaterial != null && rungSpacing > 0)
            {
                // The first rung is one spacing above the bottom, and the last is the highest
                // multiple of the spacing not above the top; a ladder shorter than one spacing
                // gets no rungs.
                double currentElevation = ladder.ElevationBottom + rungSpacing;
                while (currentElevation <= ladder.ElevationTop)
                {
                    // Interpolate position at this elevation
                    var t = (currentElevation - ladder.ElevationBottom) / (ladder.ElevationTop - ladder.ElevationBottom);
                    var interpolatedPos = LerpPoint(bottomPosition, topPosition, t);

                    // Update elevation to current
                    interpolatedPos = new Point3D(interpolatedPos.X, interpolatedPos.Y, currentElevation);

                    // Rung from one side to the other
                    var rungStart = interpolatedPos - perpendicularDir * (ladderWidth / 2);
                    var rungEnd = interpolatedPos + perpendicularDir * (ladderWidth / 2);

                    meshData.Rungs.Add(new MemberData
                    {
                        MemberType = MemberType.LadderRung,
                        StartPoint = rungStart,
                        EndPoint = rungEnd,
                        Material = rungMaterial,
                        SourceObject = ladder
                    });

                    currentElevation += rungSpacing;
                }
            }

            // Generate left and right rails with proper offset for material dimension
            if (railMaterial != null)
            {
                // Rail rotations differ between the two sides so each profile faces the same way
                // relative to the ladder; a flipped ladder turns both by a further 270 plus 180 or
                // 90 degrees.
                var railRotation = shouldFlip ? ladder.Orientation + 270.0 : ladder.Orientation;

                // Left rail - offset by ladder width/2 + rail height/2 in perpendicular direction
                var leftStart = new Point3D(
                    bottomPosition.X - railOffset.X,
                    bottomPosition.Y - railOffset.Y,
                    ladder.ElevationBottom);
                var leftEnd = new Point3D(
                    topPosition.X - railOffset.X,
                    topPosition.Y - railOffset.Y,
                    ladder.ElevationTop);

                meshData.Rails.Add(new MemberData
                {
                    MemberType = MemberType.LadderRail,
                    StartPoint = leftStart,
                    EndPoint = leftEnd,
                    Material = railMaterial,
                    Rotation = railRotation,
                    SourceObject = ladder
                });

                // Right rail - offset by ladder width/2 + rail height/2 in opposite perpendicular direction
                var rightStart = new Point3D(
                    bottomPosition.X + railOffset.X,
                    bottomPosition.Y + railOffset.Y,
                    ladder.ElevationBottom);
                var rightEnd = new Point3D(
                    topPosition.X + railOffset.X,
                    topPosition.Y + railOffset.Y,
                    ladder.ElevationTop);

                meshData.Rails.Add(new MemberData
                {
                    MemberType = MemberType.LadderRail,
                    StartPoint = rightStart,
                    EndPoint = rightEnd,
                    Material = railMaterial,
                    Rotation = railRotation + (shouldFlip ? 180 : 90),
                    SourceObject = ladder
                });
            }

            // Generate safety rail
            if (safetyRailMaterial != null)
            {
                // Calculate outward direction (from azimuth towards tower, then negate for outward)
                var outwardX = -bottomPosition.X;
                var outwardY = -bottomPosition.Y;
                var outwardLen = new Vector3D(outwardX, outwardY, 0);
                // A ladder at the tower center has no outward direction; the zero vector keeps the
                // safety rail on the ladder line instead of producing NaN from normalizing.
                if (outwardLen.Length > 0.000000001)
                {
                    outwardLen.Normalize();
                }
                else
                {
                    outwardLen = new Vector3D(0, 0, 0);
                }

                var safetyDirection = shouldFlip ? outwardLen : -outwardLen;

                // Calculate safety rail offset
                var safetyHeight = safetyRailMaterial.Height == 0 ? safetyRailMaterial.Width : safetyRailMaterial.Height;
                double safetyOffsetDistance = ToModelUnits(safetyHeight) / 2;

                // The rung size follows the same height-or-width rule; half of it is added so the
                // safety rail clears the rungs.
                var ladderMaterial = rungMaterial != null && rungMaterial.Height == 0 ? rungMaterial?.Width : rungMaterial?.Height;
                safetyOffsetDistance += (ladderMaterial != null ? ToModelUnits(ladderMaterial.Value) : 0) / 2 + 0;

                // Position at same azimuth but offset outward
                var safetyBottomPos = new Point3D(
                    bottomPosition.X + safetyDirection.X * safetyOffsetDistance,
                    bottomPosition.Y + safetyDirection.Y * safetyOffsetDistance,
                    ladder.ElevationBottom);
                var safetyTopPos = new Point3D(
                    topPosition.X + safetyDirection.X * safetyOffsetDistance,
                    topPosition.Y + safetyDirection.Y * safetyOffsetDistance,
                    ladder.ElevationTop);

                meshData.SafetyRails.Add(new MemberData
                {
                    MemberType = MemberType.LadderSafetyRail,
                    StartPoint = safetyBottomPos,
                    EndPoint = safetyTopPos,
                    Material = safetyRailMaterial,
                    SourceObject = ladder
                });
            }

            return meshData;
        }

        /// <summary>
        ///     Converts value from ladder units (mm/ft) to model units (in/mm)
        /// </summary>
        private double ToModelUnits(double value)
        {
            // Unit conversion depends on Units, so it must be set before BuildLadder is called.
            return UnitConverter.ToModelUnits(value, Units);
        }

        /// <summary>
        ///     Calculates the center position of the ladder based on elevation, distance, and azimuth
        /// </summary>
        /// <param name="elevation">Elevation at this point</param>
        /// <param name="distance">Distance from center</param>
        /// <param name="azimuth">Azimuth angle in degrees</param>
        /// <param name="followTaper">Whether to follow tower taper</param>
        /// <returns>Position in space</returns>
        private Point3D GetLadderPosition(double elevation, double distance, double azimuth, bool followTaper)
        {
            // Calculate actual distance
            double actualDistance = distance;

            // Convert azimuth to radians
            double azimuthRad = azimuth * Math.PI / 180.0;

            // Calculate position using proper 3D coordinate system
            // Azimuth: 0° = North, 90° = East, 180° = South, 270° = West
            double x = actualDistance * Math.Sin(azimuthRad);  // East-West
            double y = actualDistance * Math.Cos(azimuthRad);  // North-South

            // Position at the specified elevation (Z-axis is up)
            return new Point3D(x, y, elevation);
        }

        /// <summary>
        ///     Linearly interpolates between two points
        /// </summary>
        private static Point3D LerpPoint(Point3D a, Point3D b, double t)
        {
            return new Point3D(
                a.X + (b.X - a.X) * t,
                a.Y + (b.Y - a.Y) * t,
                a.Z + (b.Z - a.Z) * t);
        }

        /// <summary>
        ///     Gets a material by ID from the materials list
        /// </summary>
        private Core.Models.Material? GetMaterial(List<Core.Models.Material> materials, int materialId)
        {
            // IDs of zero or below mean "no material", and the member for that part is then
            // skipped.
            if (materialId <= 0) return null;
            return materials.FirstOrDefault(m => m.ID == materialId);
        }
    }

    /// <summary>
    ///     Represents the mesh data for a ladder with rails, rungs, and safety rails
    /// </summary>
    public class LadderMeshData
    {
        public Core.Models.Ladder? Ladder { get; set; }

        public List<MemberData> Rails { get; } = new List<MemberData>();

        public List<MemberData> Rungs { get; } = new List<MemberData>();

        public List<MemberData> SafetyRails { get; } = new List<MemberData>();

        /// <summary>
        /// Members come back in rails, rungs, safety rails order.
        /// </summary>
        public IEnumerable<MemberData> AllMembers => Rails.Concat(Rungs).Concat(SafetyRails);
    }
}
