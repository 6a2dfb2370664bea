/*
 * Turns antenna and mount records into renderable member geometry. Each record's name is looked up
 * in the antenna or mount search paths, and the definition file is read with the current Units.
 * Each element gets a matching or newly appended material from the shared list, which grows across
 * calls. Each element is then placed in three steps: it is positioned and aimed by its own angles,
 * rotated by the group's pitch, pan and roll about the origin, and finally shifted to the group's
 * azimuth, distance and elevation. Names with no file are gathered and shown in one warning dialog
 * per build call.
 */
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.Antenna
{
    /// <summary>
    ///     Builds 3D geometry for antennas and mounts from .ant files
    /// </summary>
    public class AntennaGeometryBuilder
    {
        /// <summary>
        /// Millimetres per inch; the constant below is the pounds-per-cubic-foot to
        /// kilograms-per-cubic-metre factor.
        /// </summary>
        private const double IN_TO_MM = 25.4;
        private const double PCF_TO_KGM3 = 16.0185;

        /// <summary>
        /// Passed to ReadAntennaFile, so it must be set before a Build call for definition files to
        /// be read in the intended unit system.
        /// </summary>
        public UnitSystem Units { get; set; } = UnitSystem.Imperial;

        /// <summary>
        /// Returns one mesh group per antenna that yields members, in input order; skipped antennas
        /// leave no placeholder. The group ID comes from antenna.GroupID.
        /// </summary>
        public List<DiscreteAppMeshData> BuildAntennas(List<Core.Models.Antenna> antennas,
            List<Core.Models.Material> materials, LanneniaPaths paths, int discreteAppFormat)
        {
            var result = new List<DiscreteAppMeshData>();
            // Filled by BuildAntennaOrMount with every name whose file was not found; duplicates
            // are kept here and removed only when displayed.
            var missingAntennas = new List<string>();

            foreach (var antenna in antennas)
            {
                var meshData = BuildAntennaOrMount(
                    antenna.Name,
                    antenna.AntennaID,
                    antenna.Elevation,
                    antenna.Distance,
                    antenna.Azimuth,
                    antenna.OrientationHorizontal,
                    antenna.OrientationVertical,
                    antenna.OrientationRoll,
                    antenna.GroupID,
                    materials,
                    paths,
                    false, // isMount = false
                    antenna,
                    missingAntennas,
                    discreteAppFormat
                );

                // Drops null results, which come from a blank name, a missing or unreadable file,
                // or a definition with no elements.
                if (meshData != null && meshData.Members.Any())
                {
                    result.Add(meshData);
                }
            }

            // Runs once after the whole loop, so the user sees a single dialog listing every
            // missing name rather than one per antenna.
            DisplayMissingAntennaMounts(missingAntennas, false);

            return result;
        }

        /// <summary>
        /// Same flow as BuildAntennas, but it searches the mount paths, takes the group ID from
        /// DAGroupID and titles the warning for mounts.
        /// </summary>
        public List<DiscreteAppMeshData> BuildAntennaMounts(List<Core.Models.AntennaMount> mounts,
            List<Core.Models.Material> materials, LanneniaPaths paths, int discreteAppFormat)
        {
            var result = new List<DiscreteAppMeshData>();
            var missingMounts = new List<string>();

            foreach (var mount in mounts)
            {
                var meshData = BuildAntennaOrMount(
                    mount.Name,
                    mount.AntennaID,
                    mount.Elevation,
                    mount.Distance,
                    mount.Azimuth,
                    mount.OrientationHorizontal,
                    mount.OrientationVertical,
                    mount.OrientationRoll,
                    mount.DAGroupID,
                    materials,
                    paths,
                    true, // isMount = true
                    mount,
                    missingMounts,
                    discreteAppFormat
                );

                if (meshData != null && meshData.Members.Any())
                {
                    result.Add(meshData);
                }
            }

            DisplayMissingAntennaMounts(missingMounts, true);

            return result;
        }

        /// <summary>
        /// Returns null for a blank name, a file that cannot be found (the name is then recorded in
        /// missingNames), a null definition or one with no elements. Otherwise every element shares
        /// the same group pose and sourceObject.
        /// </summary>
        private DiscreteAppMeshData? BuildAntennaOrMount(
            string? name,
            short antennaId,
            float elevation,
            float distance,
            float azimuth,
            float orientationHorizontal,
            float orientationVertical,
            float orientationRoll,
            int groupId,
            List<Core.Models.Material> materials,
            LanneniaPaths paths,
            bool isMount,
            object sourceObject,
            List<string> missingNames,
            int discreteAppFormat)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Find and parse .ant file
            var searchPaths = isMount ? paths.AntennaMountSearchPaths : paths.AntennaSearchPaths;
            // A null result means no file matched in these paths; the name is queued for the
            // warning dialog instead of failing the build.
            var antPath = AntennaFileReader.FindAntennaFile(name, searchPaths);

            if (antPath == null)
            {
                missingNames.Add(name);
                return null;
            }

            var antennaDefinition = AntennaFileReader.ReadAntennaFile(antPath, Units);
            if (antennaDefinition == null || !antennaDefinition.Elements.Any())
                return null;

            // Create mesh data
            var meshData = new DiscreteAppMeshData
            {
                GroupID = groupId
            };

            // Process each element in the antenna
            foreach (var element in antennaDefinition.Elements)
            {
                // May append a new material to the caller's list, so later elements and later
                // records with the same section reuse it.
                var material = GetOrCreateMaterial(element, materials);
                if (material == null)
                    continue;

                // Each element is placed independently; the group angles and location are the same
                // for all of them.
                var memberData = BuildAntennaElement(element, material, elevation, distance, azimuth,
                    orientationHorizontal, orientationVertical, orientationRoll, sourceObject, discreteAppFormat);
                if (memberData != null)
                {
                    meshData.Members.Add(memberData);
                }
            }

            return meshData;
        }

        /// <summary>
        /// Removes duplicates with Distinct and sorts with the default string order before showing
        /// a modal warning. For example, ["B", "A", "B"] becomes the lines "  - A" and "  - B".
        /// With an empty list it shows nothing.
        /// </summary>
        private void DisplayMissingAntennaMounts(List<string> missingNames, bool isMount)
        {
            if (!missingNames.Any())
                return;

            var distinctMissing = missingNames
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            var message = new StringBuilder();
            foreach (var name in distinctMissing)
            {
                message.AppendLine($"  - {name}");
            }

            var title = isMount ? "Missing Mount Definitions" : "Missing Antenna Definitions";

            MessageBox.Show(
                message.ToString(),
                title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning
            );
        }

        /// <summary>
        /// Gives one element its final start and end points and its cross-section rotation. The
        /// element's own pose is applied first, then ApplyGroupRotations rotates position and
        /// direction about the origin, and the group translation comes last. Format 1 treats the
        /// element coordinates as the start point; any other value treats them as the centre.
        /// </summary>
        private MemberData? BuildAntennaElement(
            AntennaFileReader.AntennaElement element,
            Core.Models.Material material,
            float groupElevation,
            float groupDistance,
            float groupAzimuth,
            float groupOrientationHorizontal,
            float groupOrientationVertical,
            float groupOrientationRoll,
            object sourceObject,
            int discreteAppFormat)
        {
            double elementAzimuth, elementDistance, elementElevation;
            // In format 1 the file's element coordinates are the start point; otherwise
            // EndPointToCenter shifts them along the element's orientation by its length to give
            // the centre.
            if (discreteAppFormat == 1)
            {
                // Start Point/End Point format - use endpoint directly, no offset
                elementAzimuth = element.Azimuth;
                elementDistance = element.Distance;
                elementElevation = element.Elevation;
            }
            else
            {
                // Center Point format (format == 0) - convert element endpoint to center coordinates
                var endPointAsCenter = AppurtenanceAttachmentCoordinateConverter.EndPointToCenter(
                    new AppurtenanceAttachmentCoordinateConverter.OrientedPoint
                    {
                        Elevation = element.Elevation,
                        Distance = element.Distance,
                        Azimuth = element.Azimuth,
                        HorizontalOrientation = element.HorizontalOrientation,
                        VerticalOrientation = element.VerticalOrientation
                    },
                    element.Length);

                elementAzimuth = endPointAsCenter.Azimuth;
                elementDistance = endPointAsCenter.Distance;
                elementElevation = endPointAsCenter.Elevation;
            }

            // Calculate center position for element (treating element properties as center coordinates)
            var elementAzimuthRad = elementAzimuth * Math.PI / 180.0;
            // Azimuth is measured from +Y toward +X: distance 10 at azimuth 90 gives (10, 0) and
            // at azimuth 0 gives (0, 10).
            var elementX = elementDistance * Math.Sin(elementAzimuthRad);
            var elementY = elementDistance * Math.Cos(elementAzimuthRad);
            var elementZ = elementElevation;
            var elementPos = new Point3D(elementX, elementY, elementZ);

            // Calculate element direction (from center, pointing outward along length)
            var elementDirection = new Vector3D(0, 1, 0); // Start with Y-axis

            // Apply element's vertical orientation (pitch up/down)
            var elementVertOrientRad = element.VerticalOrientation * -1.0 * Math.PI / 180.0;
            // Rotates about X by the negated vertical angle, so starting from (0,1,0) the Z
            // component becomes sin(VerticalOrientation): 90 points straight up (0,0,1), and -90
            // points down.
            elementDirection = new Vector3D(
                elementDirection.X,
                elementDirection.Y * Math.Cos(elementVertOrientRad) + elementDirection.Z * Math.Sin(elementVertOrientRad),
                -elementDirection.Y * Math.Sin(elementVertOrientRad) + elementDirection.Z * Math.Cos(elementVertOrientRad)
            );

            // Apply element's horizontal orientation (pan left/right)
            var elementHorizOrientRad = element.HorizontalOrientation * Math.PI / 180.0;
            // Rotates about Z so positive angles turn from +Y toward +X, matching azimuth:
            // vertical 0 and horizontal 90 gives (1,0,0).
            elementDirection = new Vector3D(
                elementDirection.X * Math.Cos(elementHorizOrientRad) + elementDirection.Y * Math.Sin(elementHorizOrientRad),
                -elementDirection.X * Math.Sin(elementHorizOrientRad) + elementDirection.Y * Math.Cos(elementHorizOrientRad),
                elementDirection.Z
            );

            // Normalize direction
            elementDirection.Normalize();

            // Apply group's orientation BEFORE element's direction
            // This ensures elements are properly oriented relative to group's coordinate system
            var rotatedElementPos = ApplyGroupTransformations(elementPos, groupOrientationHorizontal, groupOrientationVertical, groupOrientationRoll);
            // The direction gets the same three rotations in the same order, so it stays aligned
            // with the rotated position.
            var rotatedElementDirection = ApplyGroupRotations(elementDirection, groupOrientationHorizontal, groupOrientationVertical, groupOrientationRoll);

            // Finally, translate to group location (group is fixed, no rotation)
            var groupAzimuthRad = groupAzimuth * Math.PI / 180.0;
            // The group offset uses the same azimuth convention as the element but is not rotated,
            // so it only moves the assembly.
            var groupTranslationX = groupDistance * Math.Sin(groupAzimuthRad);
            var groupTranslationY = groupDistance * Math.Cos(groupAzimuthRad);
            var groupTranslationZ = groupElevation;

            // In format 1 this is the element's start point; in format 0 it is the element's
            // centre.
            var finalStartPoint = new Point3D(
                rotatedElementPos.X + groupTranslationX,
                rotatedElementPos.Y + groupTranslationY,
                rotatedElementPos.Z + groupTranslationZ
            );

            // Calculate start and end points based on format
            Point3D finalActualStart, finalActualEnd;
            if (discreteAppFormat == 1)
            {
                // Start Point/End Point format - use start point directly, end = start + length
                finalActualStart = finalStartPoint;
                // The end lies one full length along the rotated direction from the start.
                finalActualEnd = finalStartPoint + rotatedElementDirection * element.Length;
            }
            else
            {
                // Center Point format (format == 0) - center around the calculated position
                var halfLength2 = element.Length / 2.0;
                // Splits the length evenly about the centre: a length of 6 puts each end 3 units
                // from the centre along the direction.
                finalActualStart = finalStartPoint - rotatedElementDirection * halfLength2;
                finalActualEnd = finalStartPoint + rotatedElementDirection * halfLength2;
            }

            // Calculate total rotation relative to vertical axis (Z) of mount/antenna
            // Formula: φ_total = φ_group (group application roll) + φ_element (element orientation)
            // The group application rotates components around the structural vertical axis
            double totalRotation = groupOrientationRoll;

            // Horizontal pane case: when element is horizontal, the horizontal orientation must be added
            if (element.VerticalOrientation == 90 || element.VerticalOrientation == -90)
            {
                // Applies only when VerticalOrientation is exactly ±90; a value such as 89.9 skips
                // it. For example, roll 10 with element horizontal 30 and group vertical 0,
                // horizontal 45 gives 85.
                totalRotation += element.HorizontalOrientation;

                if (groupOrientationVertical == 0)
                {
                    totalRotation += groupOrientationHorizontal;
                }
            }

            // When the element is not vertical-rotated but the group is at 90° or -90°, the group's horizontal orientation must be added
            if (element.VerticalOrientation != 90 && element.VerticalOrientation != -90)
            {
                // Reached only for non-vertical elements. For example, roll 10 with group vertical
                // 90 and horizontal 45 gives 55; with group vertical 0 the roll alone is used.
                if (groupOrientationVertical == 90 || groupOrientationVertical == -90)
                {
                    totalRotation += groupOrientationHorizontal;
                }
            }

            // GroupID is -1 on each member; the grouping lives in the containing
            // DiscreteAppMeshData.GroupID.
            return new MemberData
            {
                MemberType = MemberType.Antenna,
                StartPoint = finalActualStart,
                EndPoint = finalActualEnd,
                Material = material,
                Rotation = totalRotation,
                GroupID = -1, // Individual elements within groups
                SourceObject = sourceObject
            };
        }

        /// <summary>
        /// Treats the point as a vector from the origin, so the rotation pivots about the group's
        /// local origin; no translation is added here.
        /// </summary>
        private Point3D ApplyGroupTransformations(Point3D point, float orientationHorizontal,
            float orientationVertical, float orientationRoll)
        {
            // Rotation uses the same Point3D but with group rotations applied
            // Group translation is applied separately after
            var vector = new Vector3D(point.X, point.Y, point.Z);

            // Apply rotations (no translation - that's handled separately)
            var vector2 = ApplyGroupRotations(vector, orientationHorizontal, orientationVertical, orientationRoll);
            return new Point3D(vector2.X, vector2.Y, vector2.Z);
        }

        /// <summary>
        /// Applies pitch about X, then pan about Z, then roll about Y. Because rotations do not
        /// commute, changing this order moves elements to different places. It is used for both
        /// positions and directions.
        /// </summary>
        private Vector3D ApplyGroupRotations(Vector3D vector, float orientationHorizontal,
            float orientationVertical, float orientationRoll)
        {
            // Apply vertical orientation (pitch up/down)
            var vertOrientRad = orientationVertical * -1f * Math.PI / 180.0;
            // Same pitch convention as the element direction: a positive vertical angle tilts +Y
            // toward +Z.
            vector = new Vector3D(
                vector.X,
                vector.Y * Math.Cos(vertOrientRad) + vector.Z * Math.Sin(vertOrientRad),
                -vector.Y * Math.Sin(vertOrientRad) + vector.Z * Math.Cos(vertOrientRad)
            );

            // Apply horizontal orientation (pan left/right)
            var horizOrientRad = orientationHorizontal * Math.PI / 180.0;
            // Positive pan turns +Y toward +X, so (0,1,0) with 90 becomes (1,0,0).
            vector = new Vector3D(
                vector.X * Math.Cos(horizOrientRad) + vector.Y * Math.Sin(horizOrientRad),
                -vector.X * Math.Sin(horizOrientRad) + vector.Y * Math.Cos(horizOrientRad),
                vector.Z
            );

            // Apply roll (rotation about the Y-axis)
            var rollRad = orientationRoll * Math.PI / 180.0;
            // Roll turns X toward Z: (1,0,0) with a roll of 90 becomes (0,0,1), and Y is
            // unchanged.
            vector = new Vector3D(
                vector.X * Math.Cos(rollRad) - vector.Z * Math.Sin(rollRad),
                vector.Y,
                vector.X * Math.Sin(rollRad) + vector.Z * Math.Cos(rollRad)
            );

            return vector;
        }

        /// <summary>
        /// Matches on type code and on Height/Vertical, Width/Horizontal and
        /// FlangeThickness/Thickness, each within 0.001. Otherwise it appends a new material with
        /// ID one above the current maximum, or 1 for an empty list; for example, IDs {3, 7} give
        /// 8. Either way it returns a non-null material.
        /// </summary>
        private Core.Models.Material? GetOrCreateMaterial(AntennaFileReader.AntennaElement element, List<Core.Models.Material> materials)
        {
            // Read element dimensions
            var vertical = element.Vertical;
            var horizontal = element.Horizontal;
            var thickness = element.Thickness;
            var flange = element.Flange;
            var density = element.Density;

            // Search for existing material by Type, Height, Width, and FlangeThickness
            var existing = materials.FirstOrDefault(m =>
                m.MaterialTypeCode == element.MaterialName && // Match material type code
                Math.Abs(m.Height - vertical) < 0.001 && // Match height (vertical)
                Math.Abs(m.Width - horizontal) < 0.001 && // Match width (horizontal)
                Math.Abs(m.FlangeThickness - thickness) < 0.001); // Match flange thickness

            if (existing != null)
                return existing;

            // Create a new material if no existing match found
            var newMaterial = new Core.Models.Material
            {
                ID = materials.Any() ? materials.Max(m => m.ID) + 1 : 1,
                MaterialTypeCode = element.MaterialName,
                Height = (float)vertical,
                Width = (float)horizontal,
                FlangeThickness = (float)thickness
            };

            // Adding to the caller's list makes the new material visible to later lookups and
            // keeps IDs unique for later additions.
            materials.Add(newMaterial);
            return newMaterial;
        }
    }
}
