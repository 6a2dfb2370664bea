using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;

namespace LANNENIA.Rendering.Builders.DiscreteAppurtenance
{
    /// <summary>
    ///     Builds 3D geometry for discrete appurtenances with proper positioning based on azimuth and distance
    /// </summary>
    public class DiscreteAppGeometryBuilder
    {
        public UnitSystem Units { get; set; } = UnitSystem.Imperial;

        /// <summary>
        ///     Builds discrete appurtenance geometry with proper spatial arrangement
        /// </summary>
        /// <param name="discreteApps">Discrete appurtenances to build</param>
        /// <param name="materials">Available materials</param>
        /// <returns>Structured discrete appurtenance mesh data</returns>
        public List<DiscreteAppMeshData> BuildDiscreteApps(List<Core.Models.DiscreteApp> discreteApps, List<Core.Models.Material> materials, int discreteAppurtenanceFormat = 0)
        {
            var meshDataList = new List<DiscreteAppMeshData>();

            // Group by GroupID
            var grouped = discreteApps
                .GroupBy(d => d.GroupID)
                .ToList();

            foreach (var group in grouped)
            {
                var meshData = new DiscreteAppMeshData { GroupID = group.Key };

                foreach (var app in group)
                {
                    // Parse material ID
                    if (!int.TryParse(app.MaterialIDString, out var materialId))
                    {
                        continue;
                    }

                    // Look up material by ID
                    var material = GetMaterial(materials, materialId);
                    if (material == null)
                    {
                        continue;
                    }

                    // Build geometry based on orientation
                    var memberData = BuildDiscreteAppMember(app, material, discreteAppurtenanceFormat);
                    if (memberData != null)
                    {
                        meshData.Members.Add(memberData);
                    }
                }

                if (meshData.Members.Any())
                {
                    meshDataList.Add(meshData);
                }
            }

            return meshDataList;
        }

        /// <summary>
        ///     Builds a single discrete appurtenance member
        /// </summary>
        private MemberData? BuildDiscreteAppMember(Core.Models.DiscreteApp app, Core.Models.Material material, int discreteAppurtenanceFormat)
        {
            // Convert azimuth to radians
            var azimuthRad = app.LocationAzimuth * Math.PI / 180.0;

            // Calculate position from distance and azimuth using proper 3D coordinate system
            // Azimuth: 0° = North (+Y), 90° = East (+X), 180° = South (-Y), 270° = West (-X)
            var locationX = app.LocationDistance * Math.Sin(azimuthRad);
            var locationY = app.LocationDistance * Math.Cos(azimuthRad);
            var locationZ = app.Elevation;

            // Starting position is at distance and azimuth from tower center
            var startPoint = new Point3D(locationX, locationY, locationZ);

            // Calculate direction vector based on orientation
            // Convert angles to radians
            var verticalOrientRad = app.OrientationVertical * -1f * Math.PI / 180.0;
            var horizontalOrientRad = app.OrientationHorizontal * Math.PI / 180.0;

            // Start with the Y-axis as direction
            var direction = new Vector3D(0, 1, 0);

            // Apply vertical orientation first (pitch up/down from horizontal)
            // This rotates the direction around the X-axis
            direction = new Vector3D(
                direction.X,
                direction.Y * Math.Cos(verticalOrientRad) + direction.Z * Math.Sin(verticalOrientRad),
                -direction.Y * Math.Sin(verticalOrientRad) + direction.Z * Math.Cos(verticalOrientRad)
            );

            // Apply horizontal orientation (pan left/right from center)
            direction = new Vector3D(
                direction.X * Math.Cos(horizontalOrientRad) + direction.Y * Math.Sin(horizontalOrientRad),
                -direction.X * Math.Sin(horizontalOrientRad) + direction.Y * Math.Cos(horizontalOrientRad),
                direction.Z
            );

            // Normalize direction vector
            direction.Normalize();

            // Calculate end points
            Point3D rotatedStart, rotatedEnd;

            // Format 1 treats the location as one end of the member; any other value centers the
            // member on the location.
            if (discreteAppurtenanceFormat == 1) // Start Point/End Point
            {
                // Use start point directly, end point = start + length
                rotatedStart = startPoint;
                rotatedEnd = startPoint + direction * app.Length;
            }
            else // Center Point (format == 0) - default
            {
                // Center length around the calculated position
                var halfLength = app.Length / 2.0;
                rotatedStart = startPoint - direction * halfLength;
                rotatedEnd = startPoint + direction * halfLength;
            }

            // Calculate total rotation relative to vertical axis (Z) of the member
            // The total rotation is the sum of member's orientation roll and material orientation
            var totalRotation = app.OrientationRoll + material.Orientation;

            // A member pitched to exactly plus or minus 90 degrees is vertical, so pan no longer
            // moves its axis and is instead added to its cross-section rotation.
            if (app.OrientationVertical == 90f || app.OrientationVertical == -90f)
            {
                totalRotation += app.OrientationHorizontal;
            }

            return new MemberData
            {
                MemberType = MemberType.DiscreteApp,
                StartPoint = rotatedStart,
                EndPoint = rotatedEnd,
                Material = material,
                Rotation = totalRotation,
                GroupID = app.GroupID,
                SourceObject = app
            };
        }

        /// <summary>
        ///     Rotates a vector around an arbitrary axis using RotateTransform3D
        /// </summary>
        private Vector3D RotateAroundAxis(Vector3D vector, Vector3D axis, double angleDegrees)
        {
            var angleRad = angleDegrees * Math.PI / 180.0;

            // Use RotateTransform3D for proper 3D rotation transformations
            var rotation = new AxisAngleRotation3D(axis, angleDegrees);
            var transform = new RotateTransform3D(rotation);
            return transform.Transform(vector);
        }

        /// <summary>
        ///     Calculates cross-section rotation for mounted antennas
        ///     Formula: θP = θr + θo
        /// </summary>
        private double CalculateCrossSectionRotation(Core.Models.DiscreteApp app)
        {
            // θP = θr + θo (OrientationRoll + OrientationHorizontal)
            return app.OrientationRoll + app.OrientationHorizontal;
        }

        /// <summary>
        ///     Gets a material by ID from the materials list
        /// </summary>
        private Core.Models.Material? GetMaterial(List<Core.Models.Material> materials, int materialId)
        {
            if (materialId <= 0) return null;
            return materials.FirstOrDefault(m => m.ID == materialId);
        }
    }

    /// <summary>
    ///     Represents the mesh data for a discrete appurtenance group
    /// </summary>
    public class DiscreteAppMeshData
    {
        public int GroupID { get; set; }

        public List<MemberData> Members { get; } = new List<MemberData>();

        public IEnumerable<MemberData> AllMembers => Members;
    }
}
