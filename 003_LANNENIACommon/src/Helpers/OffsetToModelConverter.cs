/*
 * Builds polar model objects from offset records for ladders, transmission lines, discrete
 * appurtenances, microwave antennas, antennas and antenna mounts. Each method drops records whose
 * IsCommentLine is "Y" and asks the caller's delegates for face width and leg count at the
 * record's elevation. It then passes the offsets to OffsetPolarConverter.OffsetToPolar and copies
 * the remaining fields across. Ladders and transmission lines are grouped by Group, and each group
 * becomes one item spanning its lowest and highest elevation. The other four kinds map one record
 * to one item. A null or empty input list gives an empty list without calling the delegates.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using LANNENIA.Core.Models;

namespace LANNENIA.Common.Helpers
{
    /// <summary>
    /// Converts tower attribute data from offset (cartesian) format to polar format,
    /// populating the *Top/*Bottom fields on TowerModel lists.
    /// 
    /// Ladders, TX lines, and discrete appurtenances are converted from section-based
    /// offset records into per-elevation layers (Top + Bottom). Antennas and mounts
    /// are converted from single-point offset records into polar coordinates directly.
    /// </summary>
    public static class OffsetToModelConverter
    {
        /// <summary>
        /// Converts ladder offsets to polar layers.
        /// Each LadderOffset section (from one elevation to another) produces one Ladder
        /// with ElevationBottom, ElevationTop, DistanceBottom/AzimuthBottom,
        /// DistanceTop/AzimuthTop populated.
        /// </summary>
        /// <param name="offsetLadders">Source ladder offset records</param>
        /// <param name="towerOrientation">Tower orientation in degrees</param>
        /// <param name="towerType">Tower type enum</param>
        /// <param name="getFaceWidth">Function to get face width at a given elevation</param>
        /// <param name="getNumLegs">Function to get number of legs at a given elevation</param>
        public static List<Ladder> ConvertLadders(
            List<LadderOffset> offsetLadders,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            // A new list is returned on every call, so a null input still yields an empty, usable
            // list.
            var result = new List<Ladder>();
            if (offsetLadders == null || offsetLadders.Count == 0)
                return result;

            // Comment rows are removed before grouping, so a group counts only its data rows.
            // GroupBy puts records with a null Group into one group of their own.
            foreach (var group in offsetLadders
                .Where(l => l.IsCommentLine != "Y")
                .GroupBy(l => l.Group))
            {
                // OrderBy is stable, so rows sharing an elevation keep their input order and the
                // later one is taken as the top. A group with a single row yields no ladder, and
                // rows between the lowest and highest do not affect the result.
                var sections = group.OrderBy(l => l.Elevation).ToList();
                if (sections.Count < 2)
                    continue;

                var bottom = sections.First();
                var top = sections.Last();

                // Get offset for bottom
                float fwBottom = (float)getFaceWidth(bottom.Elevation);
                // getNumLegs is expected to give 3 or 4; any other value goes through the
                // three-leg path of OffsetToPolar.
                int legsBottom = getNumLegs(bottom.Elevation);
                var polarBottom = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    bottom.FaceAzimuth, bottom.FaceOffset,
                    bottom.LegAzimuth, bottom.LegOffset,
                    legsBottom, fwBottom);

                // Get offset for top
                float fwTop = (float)getFaceWidth(top.Elevation);
                int legsTop = getNumLegs(top.Elevation);
                var polarTop = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    top.FaceAzimuth, top.FaceOffset,
                    top.LegAzimuth, top.LegOffset,
                    legsTop, fwTop);

                // Width, Step, Orientation, materials and comment text come from the bottom row
                // only. IsCommentLine is copied, but after the filter it is never "Y".
                result.Add(new Ladder
                {
                    ElevationBottom = bottom.Elevation,
                    ElevationTop = top.Elevation,
                    Width = bottom.Width,
                    Step = bottom.Step,
                    DistanceBottom = polarBottom.Radius,
                    AzimuthBottom = polarBottom.Azimuth,
                    DistanceTop = polarTop.Radius,
                    AzimuthTop = polarTop.Azimuth,
                    Orientation = bottom.Orientation,
                    MaterialRailID = bottom.MaterialRailID,
                    MaterialRungID = bottom.MaterialRungID,
                    MaterialSafetyRailID = bottom.MaterialSafetyRailID,
                    CommentText = bottom.CommentText,
                    IsCommentLine = bottom.IsCommentLine
                });
            }

            return result;
        }

        /// <summary>
        /// Converts transmission line offsets to polar layers.
        /// Each TxLineOffset section produces one TxLine with ElevationBottom, ElevationTop,
        /// DistanceBottom/AzimuthBottom, DistanceTop/AzimuthTop populated.
        /// </summary>
        public static List<TxLine> ConvertTxLines(
            List<TxLineOffset> offsetTxLines,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            var result = new List<TxLine>();
            // Null and empty input both return an empty list without calling getFaceWidth or
            // getNumLegs.
            if (offsetTxLines == null || offsetTxLines.Count == 0)
                return result;

            foreach (var group in offsetTxLines
                .Where(t => t.IsCommentLine != "Y")
                .GroupBy(t => t.Group))
            {
                // Same grouping rule as ConvertLadders: a group needs at least two non-comment
                // rows, and its bottom and top are chosen by elevation.
                var sections = group.OrderBy(t => t.Elevation).ToList();
                if (sections.Count < 2)
                    continue;

                var bottom = sections.First();
                var top = sections.Last();

                float fwBottom = (float)getFaceWidth(bottom.Elevation);
                int legsBottom = getNumLegs(bottom.Elevation);
                var polarBottom = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    bottom.FaceAzimuth, bottom.FaceOffset,
                    bottom.LegAzimuth, bottom.LegOffset,
                    legsBottom, fwBottom);

                float fwTop = (float)getFaceWidth(top.Elevation);
                int legsTop = getNumLegs(top.Elevation);
                var polarTop = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    top.FaceAzimuth, top.FaceOffset,
                    top.LegAzimuth, top.LegOffset,
                    legsTop, fwTop);

                // Count, SpacingCC, Orientation and Type come from the bottom row. If Count is a
                // fractional type, the int cast drops the fraction, so 2.9 becomes 2.
                result.Add(new TxLine
                {
                    ElevationBottom = bottom.Elevation,
                    ElevationTop = top.Elevation,
                    Count = (int)bottom.Count,
                    SpacingCC = bottom.SpacingCC,
                    DistanceBottom = polarBottom.Radius,
                    AzimuthBottom = polarBottom.Azimuth,
                    DistanceTop = polarTop.Radius,
                    AzimuthTop = polarTop.Azimuth,
                    Orientation = bottom.Orientation,
                    Type = bottom.Type,
                    CommentText = bottom.CommentText,
                    IsCommentLine = bottom.IsCommentLine
                });
            }

            return result;
        }

        /// <summary>
        /// Converts discrete appurtenance offsets to polar by computing the location.
        /// Discrete apps don't have ElevationTop — they remain discrete items.
        /// </summary>
        public static List<DiscreteApp> ConvertDiscreteApps(
            List<DiscreteAppOffset> offsetApps,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            var result = new List<DiscreteApp>();
            if (offsetApps == null || offsetApps.Count == 0)
                return result;

            // Each non-comment record becomes one DiscreteApp at its own elevation; Length is
            // copied as given and no top end is computed.
            foreach (var app in offsetApps.Where(a => a.IsCommentLine != "Y"))
            {
                // The delegates are called once per record, so records at the same elevation query
                // them again.
                float fw = (float)getFaceWidth(app.Elevation);
                int numLegs = getNumLegs(app.Elevation);

                var polar = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    app.FaceAzimuth, app.FaceOffset,
                    app.LegAzimuth, app.LegOffset,
                    numLegs, fw);

                // The polar result fills LocationDistance and LocationAzimuth, while the three
                // orientation angles pass through unchanged.
                result.Add(new DiscreteApp
                {
                    Elevation = app.Elevation,
                    Length = app.Length,
                    LocationDistance = polar.Radius,
                    LocationAzimuth = polar.Azimuth,
                    OrientationHorizontal = app.OrientationHorizontal,
                    OrientationVertical = app.OrientationVertical,
                    OrientationRoll = app.OrientationRoll,
                    Ka = app.Ka,
                    GroupID = app.GroupID,
                    MaterialIDString = app.MaterialIDString,
                    CommentText = app.CommentText,
                    IsCommentLine = app.IsCommentLine
                });
            }

            return result;
        }

        /// <summary>
        /// Converts microwave antenna offsets to polar coordinates.
        /// </summary>
        public static List<MicrowaveAntenna> ConvertMicrowaveAntennas(
            List<MicrowaveAntennaOffset> offsetAntennas,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            var result = new List<MicrowaveAntenna>();
            if (offsetAntennas == null || offsetAntennas.Count == 0)
                return result;

            foreach (var ant in offsetAntennas.Where(a => a.IsCommentLine != "Y"))
            {
                // The face width comes back as a double and is narrowed to float for
                // OffsetToPolar.
                float fw = (float)getFaceWidth(ant.Elevation);
                int numLegs = getNumLegs(ant.Elevation);

                var polar = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    ant.FaceAzimuth, ant.FaceOffset,
                    ant.LegAzimuth, ant.LegOffset,
                    numLegs, fw);

                // Azimuth is the record's own value, copied as is; only LocationDistance and
                // LocationAzimuth come from the conversion. A null Type becomes an empty string,
                // the only field given a default here.
                result.Add(new MicrowaveAntenna
                {
                    Elevation = ant.Elevation,
                    Azimuth = ant.Azimuth,
                    Size = ant.Size,
                    LocationDistance = polar.Radius,
                    LocationAzimuth = polar.Azimuth,
                    Shielding = ant.Shielding,
                    Type = ant.Type ?? "",
                    CommentText = ant.CommentText,
                    IsCommentLine = ant.IsCommentLine
                });
            }

            return result;
        }

        /// <summary>
        /// Converts antenna offsets to polar coordinates.
        /// </summary>
        public static List<Antenna> ConvertAntennas(
            List<AntennaOffset> offsetAntennas,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            var result = new List<Antenna>();
            if (offsetAntennas == null || offsetAntennas.Count == 0)
                return result;

            foreach (var ant in offsetAntennas.Where(a => a.IsCommentLine != "Y"))
            {
                float fw = (float)getFaceWidth(ant.Elevation);
                int numLegs = getNumLegs(ant.Elevation);

                var polar = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    ant.FaceAzimuth, ant.FaceOffset,
                    ant.LegAzimuth, ant.LegOffset,
                    numLegs, fw);

                // Unlike the microwave and discrete cases, the polar radius and azimuth go into
                // Distance and Azimuth. AntennaID, MountID and MountElementID are copied, so the
                // links between antennas and mounts stay unchanged.
                result.Add(new Antenna
                {
                    Elevation = ant.Elevation,
                    Distance = polar.Radius,
                    Azimuth = polar.Azimuth,
                    OrientationHorizontal = ant.OrientationHorizontal,
                    OrientationVertical = ant.OrientationVertical,
                    OrientationRoll = ant.OrientationRoll,
                    Ka = ant.Ka,
                    AntennaID = ant.AntennaID,
                    MountID = ant.MountID,
                    MountElementID = ant.MountElementID,
                    Name = ant.Name,
                    CommentText = ant.CommentText,
                    IsCommentLine = ant.IsCommentLine
                });
            }

            return result;
        }

        /// <summary>
        /// Converts antenna mount offsets to polar coordinates.
        /// </summary>
        public static List<AntennaMount> ConvertAntennaMounts(
            List<AntennaMountOffset> offsetMounts,
            float towerOrientation,
            int towerType,
            Func<double, double> getFaceWidth,
            Func<double, int> getNumLegs)
        {
            var result = new List<AntennaMount>();
            if (offsetMounts == null || offsetMounts.Count == 0)
                return result;

            foreach (var mount in offsetMounts.Where(m => m.IsCommentLine != "Y"))
            {
                // Mounts use the same OffsetToPolar call as antennas, so tower type 3 switches to
                // arc-length placement around a round section.
                float fw = (float)getFaceWidth(mount.Elevation);
                int numLegs = getNumLegs(mount.Elevation);

                var polar = OffsetPolarConverter.OffsetToPolar(
                    towerOrientation, towerType,
                    mount.FaceAzimuth, mount.FaceOffset,
                    mount.LegAzimuth, mount.LegOffset,
                    numLegs, fw);

                // Same field mapping as ConvertAntennas: Distance and Azimuth come from the
                // conversion, and the ID fields are copied as they are.
                result.Add(new AntennaMount
                {
                    Elevation = mount.Elevation,
                    Distance = polar.Radius,
                    Azimuth = polar.Azimuth,
                    OrientationHorizontal = mount.OrientationHorizontal,
                    OrientationVertical = mount.OrientationVertical,
                    OrientationRoll = mount.OrientationRoll,
                    Ka = mount.Ka,
                    AntennaID = mount.AntennaID,
                    MountID = mount.MountID,
                    MountElementID = mount.MountElementID,
                    Name = mount.Name,
                    CommentText = mount.CommentText,
                    IsCommentLine = mount.IsCommentLine
                });
            }

            return result;
        }
    }
}
