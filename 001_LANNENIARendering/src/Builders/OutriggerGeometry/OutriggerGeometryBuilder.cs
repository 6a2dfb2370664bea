using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Material = LANNENIA.Core.Models.Material;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.OutriggerGeometry
{
    /// <summary>
    /// Builds 3D geometry for outrigger assemblies.
    /// Rigid members extend outward from the tower to the guy attachment points.
    /// PPT-type members are oriented based on the specified horizontal and
    /// vertical orientation angles.
    /// </summary>
    public class OutriggerGeometryBuilder
    {
        /// <summary>
        /// Outrigger group IDs count down from zero as negatives, so the first built outrigger gets
        /// -1, the next -2, and so on.
        /// </summary>
        private int _groupIdCounter = -1; // Decreasing negative IDs for group members

        /// <summary>
        /// Model length units (imperial/metric)
        /// </summary>
        public UnitSystem Units { get; set; }

        /// <summary>
        /// Function to get the face width at a given Z elevation.
        /// Returns the distance between leg centerlines in model units.
        /// </summary>
        public Func<double, double> GetTowerFaceWidth { get; set; }

        /// <summary>
        /// Function to get the number of legs at a given Z elevation.
        /// Returns 3 or 4.
        /// </summary>
        public Func<double, int> GetTowerNumberOfLegs { get; set; }

        /// <summary>
        /// Tower azimuth rotation offset in degrees (0 = north/+Y)
        /// </summary>
        public double TowerAzimuth { get; set; }

        /// <summary>
        /// Builds mesh data for all outriggers.
        /// </summary>
        public List<DiscreteAppMeshData> BuildOutriggers(
            List<Outrigger> outriggers,
            List<GuyCable> guyCables,
            List<Material> materials)
        {
            var result = new List<DiscreteAppMeshData>();

            // An empty result is returned, never null, when there is nothing to build or no
            // geometry callbacks are set.
            if (outriggers == null || outriggers.Count == 0)
                return result;

            if (guyCables == null || guyCables.Count == 0)
                return result;

            if (GetTowerFaceWidth == null || GetTowerNumberOfLegs == null)
                return result;

            // Resetting here keeps the IDs the same each time the same list is rebuilt.
            _groupIdCounter = 0; // Reset for each build

            foreach (var outrigger in outriggers)
            {
                // The counter is decremented before the build is tried, so an outrigger that
                // yields no members still uses up an ID and the IDs in the result can have gaps.
                _groupIdCounter--; // Each outrigger gets a unique group ID

                var groupData = BuildSingleOutrigger(outrigger, guyCables, materials);
                if (groupData != null && groupData.Members.Count > 0)
                {
                    result.Add(groupData);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds geometry for a single outrigger assembly.
        /// </summary>
        private DiscreteAppMeshData BuildSingleOutrigger(
            Outrigger outrigger,
            List<GuyCable> guyCables,
            List<Material> materials)
        {
            double guyElev = outrigger.GuyElevation;
            // Face width and leg count are sampled at the guy elevation, not at the upper or lower
            // elevation.
            double faceWidth = GetTowerFaceWidth(guyElev);
            int nLegs = GetTowerNumberOfLegs(guyElev);

            // A tower needs at least three legs and a positive width for the radius and angle math
            // below.
            if (faceWidth <= 0 || nLegs < 3)
                return null;

            // Find guys at the outrigger's guy elevation
            var guysAtElevation = guyCables
                .Where(g => Math.Abs(g.Elevation - guyElev) < 0.1f)
                .ToList();

            // Guys are matched to the outrigger when their elevations are within 0.1 model units
            // of each other.
            int nGuys = guysAtElevation.Count;
            if (nGuys == 0)
                return null;

            // Get attachment radius from guys (model units)
            double guyAttachRadius = UnitConverter.GuyAttachToModelUnits(
                guysAtElevation.First().AttachRadius, Units);

            // Calculate spread = chord distance between adjacent guy attachments
            double spread = 0;
            // Only 6 or 8 guys give a spread; any other count leaves it at zero and the outrigger
            // is skipped. For R = 10, six guys give 2·10·sin60° ≈ 17.32 and eight give 2·10·sin45°
            // ≈ 14.14.
            if (nGuys == 6)
            {
                spread = 2.0 * guyAttachRadius * Math.Sin(Math.PI / 3.0); // 2 * R * sin(60°)
            }
            else if (nGuys == 8)
            {
                spread = 2.0 * guyAttachRadius * Math.Sin(Math.PI / 4.0); // 2 * R * sin(45°)
            }

            if (spread <= 0)
                return null;

            // Reads the ID that BuildOutriggers just set, so this method must only be called from
            // that loop.
            int newGroupID = _groupIdCounter;
            var groupData = new DiscreteAppMeshData { GroupID = newGroupID };

            // Check if upper and lower elevations are equal
            double elevDiff = Math.Abs(outrigger.UpperElevation - outrigger.LowerElevation);

            // Elevations within 0.001 are treated as one level, which avoids building sloped
            // members with almost no rise.
            if (elevDiff < 0.001f)
            {
                // Equal elevations - single platform level
                BuildEqualElevationMembers(groupData, outrigger, nLegs, faceWidth, guyAttachRadius, materials);
            }
            else
            {
                // Unequal elevations - sloped platforms on upper and lower
                BuildUnequalElevationMembers(groupData, outrigger, nLegs, nGuys, faceWidth, spread, materials);
            }

            return groupData;
        }

        /// <summary>
        /// Builds members for outrigger with equal upper/lower elevations.
        /// Creates a single horizontal platform at the guy elevation with V-angles at each end.
        /// </summary>
        private void BuildEqualElevationMembers(
            DiscreteAppMeshData groupData,
            Outrigger outrigger,
            int nLegs,
            double faceWidth,
            double attachRadius,
            List<Material> materials)
        {
            double horElevation = outrigger.GuyElevation;
            double horRadius = CalculateRadiusFromFaceWidth(nLegs, faceWidth);

            var upperMaterial = GetMaterial(materials, outrigger.UpperMaterialID);

            // Rotation of first point around tower axis
            double legAngle0 = (nLegs == 3) ? 0 : (Math.PI / 4.0); // 45° for 4-leg

            double azimuthRad = TowerAzimuth * Math.PI / 180.0;
            // Guy attachments are placed between the legs, at 60° for three legs and 90° for four,
            // measured clockwise from +Y like the legs.
            double baseAngle = (nLegs == 3)
                ? (Math.PI / 3.0 + azimuthRad)
                : (Math.PI / 2.0 + azimuthRad);
            double legAngle = 2.0 * Math.PI / nLegs;

            // Each pass adds two members that meet at one attachment point, one from leg j and one
            // from the next leg, which wraps to leg 0 at the end. This gives 2·nLegs members in
            // total.
            for (int j = 0; j < nLegs; j++)
            {
                // Guy attach point
                double angle = baseAngle + j * legAngle;
                double xAttach = attachRadius * Math.Sin(angle);
                double yAttach = attachRadius * Math.Cos(angle);
                var attachPoint = new Point3D(xAttach, yAttach, horElevation);

                // Platform ends
                int prevLeg = j;
                int nextLeg = (j + 1) % nLegs;

                double rot1 = 2.0 * Math.PI / nLegs * prevLeg + legAngle0 + azimuthRad;
                double rot2 = 2.0 * Math.PI / nLegs * nextLeg + legAngle0 + azimuthRad;

                var pEndPrev = new Point3D(
                    horRadius * Math.Sin(rot1),
                    horRadius * Math.Cos(rot1),
                    horElevation);

                var pEndNext = new Point3D(
                    horRadius * Math.Sin(rot2),
                    horRadius * Math.Cos(rot2),
                    horElevation);

                // Two bracing members forming V at attachment point
                groupData.Members.Add(new MemberData
                {
                    MemberType = MemberType.DiscreteApp,
                    StartPoint = pEndPrev,
                    EndPoint = attachPoint,
                    Material = upperMaterial,
                    Rotation = 0,
                    GroupID = groupData.GroupID,
                    SourceObject = outrigger
                });

                groupData.Members.Add(new MemberData
                {
                    MemberType = MemberType.DiscreteApp,
                    StartPoint = pEndNext,
                    EndPoint = attachPoint,
                    Material = upperMaterial,
                    Rotation = 0,
                    GroupID = groupData.GroupID,
                    SourceObject = outrigger
                });
            }
        }

        /// <summary>
        /// Builds members for outrigger with unequal upper/lower elevations.
        /// Creates sloped platforms at lower and upper levels.
        /// </summary>
        private void BuildUnequalElevationMembers(
            DiscreteAppMeshData groupData,
            Outrigger outrigger,
            int nLegs,
            int nGuys,
            double faceWidth,
            double spread,
            List<Material> materials)
        {
            double horElevation = outrigger.GuyElevation;
            double lowerElev = outrigger.LowerElevation;
            double upperElev = outrigger.UpperElevation;

            // Calculate horizontal and vertical distances
            double horDistance, vertDistance;

            // The three-leg case uses triangle geometry: with spread 17.32 and face width 6,
            // horDistance is 2/3·17.32·cos30° ≈ 10.0 and vertDistance is 1/3·6·cos30° ≈ 1.73, so
            // the extension is about 8.27.
            if (nLegs == 3)
            {
                horDistance = (2.0 / 3.0) * spread * Math.Cos(DegToRad(30));
                vertDistance = (1.0 / 3.0) * faceWidth * Math.Cos(DegToRad(30));
            }
            else
            {
                horDistance = 0.5 * spread * Math.Cos(DegToRad(45));
                vertDistance = 0.5 * faceWidth;
            }

            // Extension from attachment point
            double extension = horDistance - vertDistance;
            // If the attachment does not reach past the tower face, no sloped members are added
            // and the group stays empty. The caller then drops it.
            if (extension <= 0)
                return;

            // Calculate lengths and angles for lower platform
            double lowerPlatformLength = Math.Sqrt(extension * extension + Math.Pow(0.5 * faceWidth, 2));
            // The ratio is at most 1 because lowerPlatformLength is the hypotenuse. In the example
            // above, sqrt(8.27² + 3²) ≈ 8.80, so angle1 ≈ 70.1° and verOrientation ≈ 19.9°.
            double angle1 = Math.Acos(0.5 * faceWidth / lowerPlatformLength);
            double verOrientation = 90.0 - RadToDeg(angle1);

            // Lengths from guy elevation to lower and upper platform
            double lowerDelta = horElevation - lowerElev;
            double upperDelta = upperElev - horElevation;

            double lowerLen = Math.Sqrt(lowerPlatformLength * lowerPlatformLength + lowerDelta * lowerDelta);
            double upperLen = Math.Sqrt(lowerPlatformLength * lowerPlatformLength + upperDelta * upperDelta);

            // lowerLen is at least |lowerDelta| and positive, so the ratio stays in [-1, 1]. A
            // lower elevation above the guy elevation gives an angle above 90°.
            double lowerAngle = Math.Acos(lowerDelta / lowerLen);
            double upperAngle = Math.Acos(upperDelta / upperLen);

            // Calculate PPT member lengths
            double spreadDist = Math.Tan(DegToRad(verOrientation)) * extension / 2.0;
            double pptLen = Math.Sqrt(Math.Pow((horDistance - 0.5 * extension), 2) + spreadDist * spreadDist);
            double pptAngle = Math.Acos((horDistance - 0.5 * extension) / pptLen);

            // Leg orientations
            double legOrient = (nLegs == 3) ? 60.0 : 90.0;
            double horTurn = (nLegs == 3) ? 120.0 : 90.0;

            var lowerMaterial = GetMaterial(materials, outrigger.LowerMaterialID);
            var upperMaterial = GetMaterial(materials, outrigger.UpperMaterialID);

            // Create lower platform members
            double leg1Orient = legOrient;
            // Members are built in pairs around a shared base orientation. The odd member turns by
            // -pptAngle and the even member by +pptAngle, and the base moves on by horTurn only
            // after the even member. With six guys on three legs, the bases are 60°, 180° and
            // 300°.
            for (int i = 1; i <= nGuys; i++)
            {
                // The first argument is the midpoint elevation between this level and the guy
                // level.
                double distance = (lowerElev + horElevation) / 2.0;
                double azimuth = 90.0 - RadToDeg(lowerAngle);
                double length = lowerLen;
                double horOrient, verOrient;

                if (i % 2 == 0)
                {
                    horOrient = leg1Orient + RadToDeg(pptAngle);
                    verOrient = leg1Orient - verOrientation;
                    leg1Orient += horTurn;
                }
                else
                {
                    horOrient = leg1Orient - RadToDeg(pptAngle);
                    verOrient = leg1Orient + verOrientation;
                }

                // Both orientations are shifted by the tower azimuth so the whole assembly turns
                // with the tower.
                horOrient += TowerAzimuth;
                verOrient += TowerAzimuth;

                var member = CreateMemberFromOrientations(
                    distance, pptLen,
                    horOrient, length, verOrient, azimuth,
                    lowerMaterial, groupData.GroupID, outrigger);

                groupData.Members.Add(member);
            }

            // Create upper platform members
            double leg2Orient = (nLegs == 3) ? 60.0 : 90.0;
            for (int i = 1; i <= nGuys; i++)
            {
                double distance = (upperElev + horElevation) / 2.0;
                // The sign is flipped compared with the lower pass so these members tilt the
                // opposite way.
                double azimuth = RadToDeg(upperAngle) - 90.0;
                double length = upperLen;
                double horOrient, verOrient;

                if (i % 2 == 0)
                {
                    horOrient = leg2Orient + RadToDeg(pptAngle);
                    verOrient = leg2Orient - verOrientation;
                    leg2Orient += horTurn;
                }
                else
                {
                    horOrient = leg2Orient - RadToDeg(pptAngle);
                    verOrient = leg2Orient + verOrientation;
                }

                horOrient += TowerAzimuth;
                verOrient += TowerAzimuth;

                var member = CreateMemberFromOrientations(
                    distance, pptLen,
                    horOrient, length, verOrient, azimuth,
                    upperMaterial, groupData.GroupID, outrigger);

                groupData.Members.Add(member);
            }
        }

        /// <summary>
        /// Creates a PPT member with explicit horizontal/vertical orientations.
        /// </summary>
        private MemberData CreateMemberFromOrientations(
            double elevation,
            double distance,
            double azimuthDeg,
            double length,
            double horOrientationDeg,
            double verOrientationDeg,
            Material material,
            int groupId,
            Outrigger source)
        {
            // Azimuth 0 is +Y and angles increase toward +X, which matches the angle convention
            // used for the flat members.
            double azimuthRad = azimuthDeg * Math.PI / 180.0;
            double px = distance * Math.Sin(azimuthRad);
            double py = distance * Math.Cos(azimuthRad);
            double pz = elevation;
            var p1 = new Point3D(px, py, pz);

            // Direction in tower-aligned frame (before azimuth rotation)
            var dir = new Vector3D(0, 1, 0);

            // Vertical orientation (rotate about X axis)
            double verRad = verOrientationDeg * -1.0 * Math.PI / 180.0;
            // This rotates the +Y unit vector about X by the negated vertical angle. A positive
            // angle tips the direction toward -Z.
            dir = new Vector3D(
                dir.X,
                dir.Y * Math.Cos(verRad) + dir.Z * Math.Sin(verRad),
                -dir.Y * Math.Sin(verRad) + dir.Z * Math.Cos(verRad));

            // Horizontal orientation (rotate about Z axis)
            double horRad = horOrientationDeg * Math.PI / 180.0;
            // This turn about Z uses the same clockwise-from-+Y sense as the azimuth placement.
            dir = new Vector3D(
                dir.X * Math.Cos(horRad) + dir.Y * Math.Sin(horRad),
                -dir.X * Math.Sin(horRad) + dir.Y * Math.Cos(horRad),
                dir.Z);

            dir.Normalize();

            // Compute endpoints (p1 is at the middle of the member)
            double halfLen = length / 2.0;
            // p1 is the member midpoint, so the member extends half its length each way along dir.
            var start = p1 - dir * halfLen;
            var end = p1 + dir * halfLen;

            return new MemberData
            {
                MemberType = MemberType.DiscreteApp,
                StartPoint = start,
                EndPoint = end,
                Material = material,
                Rotation = 0,
                GroupID = groupId,
                SourceObject = source
            };
        }

        /// <summary>
        /// Calculates the attachment radius from face width.
        /// faceWidth = 2 * R * sin(π/nLegs), so R = faceWidth / (2 * sin(π/nLegs))
        /// </summary>
        private double CalculateRadiusFromFaceWidth(int numLegs, double faceWidth)
        {
            // For three legs and face width 6, sin60° gives R ≈ 3.46. For four legs it gives
            // 6/(2·sin45°) ≈ 4.24.
            double sinAngle = Math.Sin(Math.PI / numLegs);
            return faceWidth / (2.0 * sinAngle);
        }

        private Material GetMaterial(List<Material> materials, int materialId)
        {
            // Material IDs of zero or less mean no material, and so does an ID with no match.
            // Members then carry a null Material.
            if (materialId <= 0 || materials == null)
                return null;
            return materials.FirstOrDefault(m => m.ID == materialId);
        }

        private static double DegToRad(double degrees) => degrees * Math.PI / 180.0;
        private static double RadToDeg(double radians) => radians * 180.0 / Math.PI;
    }
}
