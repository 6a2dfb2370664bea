/*
 * Turns each guy cable record into one line member from its tower attachment point down to its
 * anchor. The attachment radius is converted with UnitConverter.GuyAttachToModelUnits using Units.
 * The anchor radius and elevations are used as given. Both points use the azimuth convention where
 * 0 is +Y and 90 is +X.
 */
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.GuyCableGeometry
{
    public class GuyCableGeometryBuilder
    {
        public UnitSystem Units { get; set; } = UnitSystem.Imperial;

        /// <summary>
        /// Null or empty input gives an empty list; cables whose GuyDiameter is zero or negative
        /// are dropped without a placeholder.
        /// </summary>
        public List<GuyCableMeshData> BuildGuyCables(List<Core.Models.GuyCable> guyCables)
        {
            var result = new List<GuyCableMeshData>();

            if (guyCables == null || guyCables.Count == 0)
            {
                return result;
            }

            foreach (var cable in guyCables)
            {
                var cableMesh = BuildSingleCable(cable);
                if (cableMesh != null)
                {
                    result.Add(cableMesh);
                }
            }

            return result;
        }

        private GuyCableMeshData? BuildSingleCable(Core.Models.GuyCable cable)
        {
            if (cable.GuyDiameter <= 0)
            {
                return null;
            }

            // Convert attachment point (center coordinates)
            var attachAzimuthRad = cable.AttachAzimuth * Math.PI / 180.0;
            // At azimuth 90 the converted radius lands entirely on X and Y is about 0.
            var attachX = LANNENIA.Rendering.Common.UnitConverter.GuyAttachToModelUnits(cable.AttachRadius, Units) * Math.Sin(attachAzimuthRad);
            var attachY = LANNENIA.Rendering.Common.UnitConverter.GuyAttachToModelUnits(cable.AttachRadius, Units) * Math.Cos(attachAzimuthRad);
            var attachZ = cable.Elevation;
            var attachPoint = new Point3D(attachX, attachY, attachZ);

            // Convert anchor point (center coordinates)
            var anchorAzimuthRad = cable.GuyAzimuth * Math.PI / 180.0;
            var anchorX = cable.AnchorRadius * Math.Sin(anchorAzimuthRad);
            var anchorY = cable.AnchorRadius * Math.Cos(anchorAzimuthRad);
            // The anchor sits GuyHeight below the attachment: elevation 100 with guy height 100
            // puts it at 0.
            var anchorZ = cable.Elevation - cable.GuyHeight;
            var anchorPoint = new Point3D(anchorX, anchorY, anchorZ);

            // Create member data for the cable
            var cableMember = new MemberData
            {
                MemberType = MemberType.GuyCable,
                StartPoint = attachPoint,
                EndPoint = anchorPoint,
                Material = null, // Will be created by strategy from GuyCable
                Rotation = 0,
                GroupID = 0,
                SourceObject = cable
            };

            return new GuyCableMeshData
            {
                Source = cable,
                CableMember = cableMember
            };
        }
    }

    /// <summary>
    /// Pairs the source record with its single cable member.
    /// </summary>
    public class GuyCableMeshData
    {
        public Core.Models.GuyCable Source { get; set; } = null!;

        public MemberData CableMember { get; set; } = null!;
    }
}
