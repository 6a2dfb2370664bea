/*
 * Turns member records into plan-view shapes in world units by dropping the Z coordinate of each
 * end point. A member whose plan length is under 0.01 becomes a ProfileShape at its plan position,
 * turned by the member's own Rotation. Any other member becomes a RectangleShape: its plan length
 * is the long side, the converted material width is the short side, and it is turned to its plan
 * angle. ProjectMembers runs ProjectMember over a sequence, while ProjectMemberAtElevation lets
 * the caller choose the profile case and the end point instead of testing the length. Every shape
 * produced is put in the Appurtenance category.
 */
namespace LANNENIA.Rendering.PlanView.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using LANNENIA.Core.Enums;
    using LANNENIA.Rendering.Builders;
    using LANNENIA.Rendering.Common;
    using LANNENIA.Rendering.PlanView.Shapes;

    /// <summary>
    /// Converts member data to plan view shapes.
    /// </summary>
    public class MemberProjector
    {
        /// <summary>
        /// Unit system passed to UnitConverter for the material width and to
        /// ProfileToGeometryConverter for profile outlines.
        /// </summary>
        private readonly UnitSystem _units;
        public MemberProjector(UnitSystem units)
        {
            _units = units;
        }

        /// <summary>
        /// Projects a list of members to plan view shapes.
        /// </summary>
        public List<IPlanViewShape> ProjectMembers(
            IEnumerable<MemberData> members,
            Color fillColor,
            bool isHighlighted = true)
        {
            // ProjectMember returns null for members without a Material, and those are left out,
            // so the list can be shorter than the input; an empty input gives an empty list.
            var shapes = new List<IPlanViewShape>();

            foreach (var member in members)
            {
                // Each shape takes the member's own SourceObject as its source.
                var shape = ProjectMember(member, member.SourceObject, fillColor, isHighlighted);
                if (shape != null)
                {
                    shapes.Add(shape);
                }
            }

            return shapes;
        }

        /// <summary>
        /// Projects a single member to a plan view shape.
        /// </summary>
        public IPlanViewShape? ProjectMember(
          MemberData member,
          object? sourceObject,
          Color fillColor,
          bool isHighlighted = true)
        {
            // Without a material there is no cross-section to size or outline, so no shape is
            // produced.
            if (member.Material == null)
                return null;

            // Get world coordinates
            var start = new Point(member.StartPoint.X, member.StartPoint.Y);
            var end = new Point(member.EndPoint.X, member.EndPoint.Y);
            // Plan view keeps only X and Y; the midpoint is the rectangle centre and, for a
            // vertical member, the profile position.
            var center = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);

            var dx = end.X - start.X;
            var dy = end.Y - start.Y;
            var length = Math.Sqrt(dx * dx + dy * dy);

            // The material Height is used when Width is zero or negative; the result is only used
            // as the rectangle's short side.
            double width = UnitConverter.ToModelUnits(member.Material.Width > 0 ? member.Material.Width : member.Material.Height, _units);

            // Check if this is a vertical member (length near zero in plan view)
            if (length < 0.01)
            {
                // Vertical member - use profile shape with the member's rotation applied
                var profileGeometry = ProfileToGeometryConverter.GetProfileGeometry(member, _units);
                // A plan length below 0.01 world units means both ends sit at nearly the same plan
                // point, so the member is drawn by its cross-section outline rather than a
                // rectangle.
                var profileShape = new ProfileShape
                {
                    Position = center,
                    Rotation = member.Rotation,
                    ProfileGeometry = profileGeometry,
                    Material = member.Material,
                    FillColor = fillColor,
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.003,
                    IsHighlighted = isHighlighted,
                    SourceObject = sourceObject
                };
                profileShape.SetCategory(PlanViewCategory.Appurtenance);
                return profileShape;
            }

            // Horizontal/diagonal member - use rectangle
            // Angle in degrees from X-axis
            var angle = Math.Atan2(dy, dx) * 180.0 / Math.PI;

            // Worked case: start (0,0) and end (3,4) give length 5, centre (1.5,2) and angle
            // atan2(4,3) = 53.13 degrees. The rectangle is 5 long along that angle and width thick
            // across it; since the length is the plan projection, a sloped member shows shorter
            // than its true length.
            var rectangleShape = new RectangleShape
            {
                Center = center,
                Width = length,
                Height = width,
                Rotation = angle,
                FillColor = fillColor,
                StrokeColor = Colors.Black,
                StrokeThickness = 0.003,
                IsHighlighted = isHighlighted,
                SourceObject = sourceObject
            };
            rectangleShape.SetCategory(PlanViewCategory.Appurtenance);
            return rectangleShape;
        }

        /// <summary>
        /// Projects a member at a specific elevation (for guy wire plan view).
        /// </summary>
        public IPlanViewShape? ProjectMemberAtElevation(
            MemberData member,
            bool useEndPoint,
            object? sourceObject,
            Color fillColor,
            bool isVertical = false,
            bool isHighlighted = true)
        {
            if (member.Material == null)
                return null;

            // The chosen end point is used only as the profile position; the rectangle branch
            // centres on the midpoint, as ProjectMember does.
            var point = useEndPoint
                ? new Point(member.EndPoint.X, member.EndPoint.Y)
                : new Point(member.StartPoint.X, member.StartPoint.Y);

            double dx = member.EndPoint.X - member.StartPoint.X;
            double dy = member.EndPoint.Y - member.StartPoint.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            double width = UnitConverter.ToModelUnits(member.Material.Width > 0 ? member.Material.Width : member.Material.Height, _units);

            // The caller's flag, not the plan length, picks the profile case here, and this
            // profile is stroked at 0.001 instead of the 0.003 used for the other shapes in this
            // class.
            if (isVertical)
            {
                // Vertical members appear as rotated profile shape at their X position
                var profileGeometry = ProfileToGeometryConverter.GetProfileGeometry(member, _units);
                var profileShape = new ProfileShape
                {
                    Position = point,
                    Rotation = member.Rotation,
                    ProfileGeometry = profileGeometry,
                    Material = member.Material,
                    FillColor = fillColor,
                    StrokeColor = Colors.Black,
                    StrokeThickness = 0.001,
                    IsHighlighted = isHighlighted,
                    SourceObject = sourceObject
                };
                profileShape.SetCategory(PlanViewCategory.Appurtenance);
                return profileShape;
            }

            // Horizontal members rotated in plan
            var center = new Point(
                (member.StartPoint.X + member.EndPoint.X) / 2,
                (member.StartPoint.Y + member.EndPoint.Y) / 2);
            // Same angle rule as ProjectMember: degrees measured from world +X towards +Y, in the
            // range -180 to 180.
            var angle = Math.Atan2(dy, dx) * 180.0 / Math.PI;

            var rectangleShape = new RectangleShape
            {
                Center = center,
                Width = length,
                Height = width,
                Rotation = angle,
                FillColor = fillColor,
                StrokeColor = Colors.Black,
                StrokeThickness = 0.003,
                IsHighlighted = isHighlighted,
                SourceObject = sourceObject
            };
            rectangleShape.SetCategory(PlanViewCategory.Appurtenance);
            return rectangleShape;
        }
    }
}
