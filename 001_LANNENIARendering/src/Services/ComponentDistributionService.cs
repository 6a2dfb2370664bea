/*
 * Copies, moves, aligns, adds and deletes tower components of twelve model types, using type
 * switches that read and write position fields in a uniform way. Most operations first expand the
 * clicked component into its group with ResolveGroup. They then clone each member by reflection,
 * shift its azimuth, elevation or orientation through the accessor methods, and return the clones
 * without adding them. A caller is expected to pass those results to AddToTower, because group IDs
 * for new copies come from GetNextGroupID, which only sees components already in the tower lists.
 * AlignToNearestFace and AlignToNearestLeg instead change the group's members in place, and
 * DeleteComponent removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.Services
{
    /// <summary>
    /// Service for copying and distributing tower components around a tower.
    /// Supports azimuth distribution, vertical gap distribution, and group handling.
    /// </summary>
    public static class ComponentDistributionService
    {
        #region Cloning

        /// <summary>
        /// Creates a shallow copy of a component using property copying.
        /// </summary>
        public static T CloneComponent<T>(T source) where T : class, new()
        {
            // Builds the clone from the static type T, not the runtime type, so if T is a base
            // type the clone is a T and properties found only on the derived type are not copied.
            T clone = new T();
            foreach (var prop in typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue with no index arguments cannot read them;
                // read-only or write-only properties are skipped too, so any state held only in
                // them is left at its default in the clone.
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    // Each value is assigned exactly as the getter returns it, so reference-typed
                    // property values are not deep-copied and may be shared with the source.
                    prop.SetValue(clone, prop.GetValue(source));
                }
            }
            return clone;
        }

        /// <summary>
        /// Creates a shallow copy of any tower component type as its concrete type.
        /// </summary>
        public static object CloneComponentUntyped(object source)
        {
            Type type = source.GetType();
            // Uses the runtime type, so a clone keeps the concrete component class that the later
            // type switches depend on; the type needs a public parameterless constructor or
            // Activator throws.
            object clone = Activator.CreateInstance(type);
            foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    prop.SetValue(clone, prop.GetValue(source));
                }
            }
            return clone;
        }

        #endregion

        #region Group Resolution

        /// <summary>
        /// Resolves the group of components that should be distributed together.
        /// If the component has a non-zero GroupID, returns all components with the same GroupID
        /// in the tower. If GroupID is 0, returns the single component.
        /// </summary>
        public static List<object> ResolveGroup(Tower tower, object component)
        {
            // Only these four types have group IDs here; every other type, a zero ID or a null
            // collection falls through to a one-element list holding just the given component.
            if (component is DiscreteApp da && da.GroupID != 0 && tower.DiscreteApps != null)
            {
                // Members marked as comment lines with "Y" are excluded, even if the clicked
                // component is itself one, and the result is sorted by elevation from lowest to
                // highest.
                return tower.DiscreteApps
                    .Where(x => x.GroupID == da.GroupID && x.IsCommentLine != "Y")
                    .OrderBy(x => x.Elevation)
                    .Cast<object>()
                    .ToList();
            }
            if (component is DiscreteAppOffset dao && dao.GroupID != 0 && tower.DiscreteAppsOffset != null)
            {
                return tower.DiscreteAppsOffset
                    .Where(x => x.GroupID == dao.GroupID && x.IsCommentLine != "Y")
                    .OrderBy(x => x.Elevation)
                    .Cast<object>()
                    .ToList();
            }
            if (component is LadderOffset lo && lo.Group != 0 && tower.LaddersOffset != null)
            {
                return tower.LaddersOffset
                    .Where(x => x.Group == lo.Group && x.IsCommentLine != "Y")
                    .OrderBy(x => x.Elevation)
                    .Cast<object>()
                    .ToList();
            }
            if (component is TxLineOffset to && to.Group != 0 && tower.TxLinesOffset != null)
            {
                return tower.TxLinesOffset
                    .Where(x => x.Group == to.Group && x.IsCommentLine != "Y")
                    .OrderBy(x => x.Elevation)
                    .Cast<object>()
                    .ToList();
            }
            // The single-item list holds the original object, so callers that change members
            // change the component itself.
            return new List<object> { component };
        }

        /// <summary>
        /// Gets the GroupID from a component.
        /// </summary>
        public static int GetGroupID(object component)
        {
            // Types without a group field report 0, the same value as an ungrouped component, so
            // the distribution methods leave their clones without a group.
            return component switch
            {
                DiscreteApp da => da.GroupID,
                DiscreteAppOffset dao => dao.GroupID,
                LadderOffset lo => lo.Group,
                TxLineOffset to => to.Group,
                _ => 0
            };
        }

        /// <summary>
        /// Sets the GroupID on a component.
        /// </summary>
        public static void SetGroupID(object component, int groupID)
        {
            // Types without a group field are ignored without error.
            switch (component)
            {
                case DiscreteApp da: da.GroupID = groupID; break;
                case DiscreteAppOffset dao: dao.GroupID = groupID; break;
                case LadderOffset lo: lo.Group = groupID; break;
                case TxLineOffset to: to.Group = groupID; break;
            }
        }

        /// <summary>
        /// Generates the next available high-number group ID above all existing group IDs.
        /// </summary>
        public static int GetNextGroupID(Tower tower)
        {
            // Starting at 0 means the result is at least 1 even when every collection is empty,
            // null, or holds only zero or negative IDs.
            int maxGroupID = 0;

            if (tower.DiscreteApps != null && tower.DiscreteApps.Count > 0)
                maxGroupID = Math.Max(maxGroupID, tower.DiscreteApps.Max(x => x.GroupID));
            if (tower.DiscreteAppsOffset != null && tower.DiscreteAppsOffset.Count > 0)
                maxGroupID = Math.Max(maxGroupID, tower.DiscreteAppsOffset.Max(x => x.GroupID));
            if (tower.LaddersOffset != null && tower.LaddersOffset.Count > 0)
                maxGroupID = Math.Max(maxGroupID, tower.LaddersOffset.Max(x => x.Group));
            if (tower.TxLinesOffset != null && tower.TxLinesOffset.Count > 0)
                maxGroupID = Math.Max(maxGroupID, tower.TxLinesOffset.Max(x => x.Group));

            // Example: discrete IDs up to 4 and ladder-offset groups up to 7 give 8; the ID space
            // is shared across all four grouped collections, so a new ID clashes with none of
            // them.
            return maxGroupID + 1;
        }

        #endregion

        #region Component Property Accessors

        /// <summary>
        /// Gets the azimuth of a component (LocationAzimuth for mounted items, Azimuth for face items).
        /// </summary>
        public static float GetAzimuth(object component)
        {
            // Ladders and transmission lines report their bottom azimuth; offset types report
            // their face azimuth, not their leg azimuth.
            return component switch
            {
                DiscreteApp da => da.LocationAzimuth,
                Ladder la => la.AzimuthBottom,
                TxLine txl => txl.AzimuthBottom,
                Antenna a => a.Azimuth,
                AntennaMount am => am.Azimuth,
                MicrowaveAntenna ma => ma.LocationAzimuth,
                DiscreteAppOffset dao => dao.FaceAzimuth,
                LadderOffset lo => lo.FaceAzimuth,
                TxLineOffset to => to.FaceAzimuth,
                AntennaOffset ao => ao.FaceAzimuth,
                AntennaMountOffset amo => amo.FaceAzimuth,
                MicrowaveAntennaOffset mao => mao.FaceAzimuth,
                _ => 0f
            };
        }

        /// <summary>
        /// Sets the azimuth on a component. Normalizes to 0-360 range.
        /// </summary>
        public static void SetAzimuth(object component, float azimuth)
        {
            // Normalized once here, so each stored azimuth and the leg step below use a value in 0
            // to under 360.
            azimuth = NormalizeAzimuth(azimuth);
            switch (component)
            {
                case DiscreteApp da: da.LocationAzimuth = azimuth; break;
                // Top and bottom are both set to the one value, so any difference between them on
                // the source is lost.
                case Ladder la: la.AzimuthBottom = azimuth; la.AzimuthTop = azimuth; break;
                case TxLine txl: txl.AzimuthBottom = azimuth; txl.AzimuthTop = azimuth; break;
                case Antenna a: a.Azimuth = azimuth; break;
                case AntennaMount am: am.Azimuth = azimuth; break;
                case MicrowaveAntenna ma: ma.LocationAzimuth = azimuth; break;
                // Offset types store both a face and a leg azimuth: the face is set, and the leg
                // turns by the same step, so the row stays measured from the same leg of its face.
                case DiscreteAppOffset dao: dao.LegAzimuth = TurnedWithFace(dao.LegAzimuth, dao.FaceAzimuth); dao.FaceAzimuth = azimuth; break;
                // The leg is set before the face because TurnedWithFace reads the old face; with
                // the face assigned first the step would be zero and the leg would not move.
                case LadderOffset lo: lo.LegAzimuth = TurnedWithFace(lo.LegAzimuth, lo.FaceAzimuth); lo.FaceAzimuth = azimuth; break;
                case TxLineOffset to: to.LegAzimuth = TurnedWithFace(to.LegAzimuth, to.FaceAzimuth); to.FaceAzimuth = azimuth; break;
                case AntennaOffset ao: ao.LegAzimuth = TurnedWithFace(ao.LegAzimuth, ao.FaceAzimuth); ao.FaceAzimuth = azimuth; break;
                case AntennaMountOffset amo: amo.LegAzimuth = TurnedWithFace(amo.LegAzimuth, amo.FaceAzimuth); amo.FaceAzimuth = azimuth; break;
                case MicrowaveAntennaOffset mao: mao.LegAzimuth = TurnedWithFace(mao.LegAzimuth, mao.FaceAzimuth); mao.FaceAzimuth = azimuth; break;
            }

            // Example: leg 30, old face 60, new azimuth 180 gives 30 + 180 - 60 = 150, so the leg
            // keeps its 30-degree lag behind the face.
            float TurnedWithFace(float legAzimuth, float faceAzimuth) => NormalizeAzimuth(legAzimuth + azimuth - faceAzimuth);
        }

        /// <summary>
        /// Gets the (bottom) elevation of a component.
        /// </summary>
        public static float GetElevation(object component)
        {
            return component switch
            {
                DiscreteApp da => da.Elevation,
                Ladder la => la.ElevationBottom,
                TxLine txl => txl.ElevationBottom,
                Antenna a => a.Elevation,
                AntennaMount am => am.Elevation,
                MicrowaveAntenna ma => ma.Elevation,
                DiscreteAppOffset dao => dao.Elevation,
                LadderOffset lo => lo.Elevation,
                TxLineOffset to => to.Elevation,
                AntennaOffset ao => ao.Elevation,
                AntennaMountOffset amo => amo.Elevation,
                MicrowaveAntennaOffset mao => mao.Elevation,
                _ => 0f
            };
        }

        /// <summary>
        /// Moves a component so that its bottom sits at the given elevation; types not listed are
        /// left unchanged.
        /// </summary>
        public static void SetElevation(object component, float newBottomElevation)
        {
            switch (component)
            {
                case DiscreteApp da:
                    da.Elevation = newBottomElevation;
                    break;
                case Ladder la:
                    {
                        // The height is read before the bottom is moved so the span is kept.
                        // Example: bottom 100 and top 140 moved to 150 give a top of 190.
                        float height = la.ElevationTop - la.ElevationBottom;
                        la.ElevationBottom = newBottomElevation;
                        la.ElevationTop = newBottomElevation + height;
                    }
                    break;
                case TxLine txl:
                    {
                        float height = txl.ElevationTop - txl.ElevationBottom;
                        txl.ElevationBottom = newBottomElevation;
                        txl.ElevationTop = newBottomElevation + height;
                    }
                    break;
                case Antenna a: a.Elevation = newBottomElevation; break;
                case AntennaMount am: am.Elevation = newBottomElevation; break;
                case MicrowaveAntenna ma: ma.Elevation = newBottomElevation; break;
                case DiscreteAppOffset dao: dao.Elevation = newBottomElevation; break;
                case LadderOffset lo: lo.Elevation = newBottomElevation; break;
                case TxLineOffset to: to.Elevation = newBottomElevation; break;
                case AntennaOffset ao: ao.Elevation = newBottomElevation; break;
                case AntennaMountOffset amo: amo.Elevation = newBottomElevation; break;
                case MicrowaveAntennaOffset mao: mao.Elevation = newBottomElevation; break;
            }
        }

        /// <summary>
        /// Gets the horizontal orientation of an antenna-type component.
        /// </summary>
        public static float GetOrientationHorizontal(object component)
        {
            // Microwave antennas use Azimuth as their pointing direction, while their position
            // around the tower is LocationAzimuth in GetAzimuth.
            return component switch
            {
                DiscreteApp da => da.OrientationHorizontal,
                Antenna a => a.OrientationHorizontal,
                AntennaMount am => am.OrientationHorizontal,
                MicrowaveAntenna ma => ma.Azimuth,
                Ladder la => la.Orientation,
                TxLine txl => txl.Orientation,
                DiscreteAppOffset dao => dao.OrientationHorizontal,
                AntennaOffset ao => ao.OrientationHorizontal,
                AntennaMountOffset amo => amo.OrientationHorizontal,
                MicrowaveAntennaOffset mao => mao.Azimuth,
                LadderOffset lo => lo.Orientation,
                TxLineOffset to => to.Orientation,
                _ => 0f
            };
        }

        /// <summary>
        /// Sets the horizontal orientation of an antenna-type component.
        /// </summary>
        public static void SetOrientationHorizontal(object component, float orientation)
        {
            // Normalized here like SetAzimuth, so an orientation of 400 is stored as 40.
            orientation = NormalizeAzimuth(orientation);
            switch (component)
            {
                case DiscreteApp da: da.OrientationHorizontal = orientation; break;
                case Antenna a: a.OrientationHorizontal = orientation; break;
                case AntennaMount am: am.OrientationHorizontal = orientation; break;
                case MicrowaveAntenna ma: ma.Azimuth = orientation; break;
                case Ladder la: la.Orientation = orientation; break;
                case TxLine txl: txl.Orientation = orientation; break;
                case DiscreteAppOffset dao: dao.OrientationHorizontal = orientation; break;
                case AntennaOffset ao: ao.OrientationHorizontal = orientation; break;
                case AntennaMountOffset amo: amo.OrientationHorizontal = orientation; break;
                case MicrowaveAntennaOffset mao: mao.Azimuth = orientation; break;
                case LadderOffset lo: lo.Orientation = orientation; break;
                case TxLineOffset to: to.Orientation = orientation; break;
            }
        }

        #endregion

        #region Distribution Operations

        /// <summary>
        /// Distributes a component (or group) around the tower by azimuth increments.
        /// Creates copies at radially distributed azimuths.
        /// </summary>
        /// <param name="tower">The tower model.</param>
        /// <param name="clickedComponent">The component to distribute (or first of a group).</param>
        /// <param name="copyCount">Number of copies to create (group counts as 1 copy).</param>
        /// <param name="azimuthIncrement">Degrees between each copy.</param>
        /// <param name="autoRotateOrientation">If true, aligns orientation with new azimuth.</param>
        /// <param name="orientationIncrement">Manual orientation increment per copy if autoRotate is false.</param>
        /// <returns>List of newly created component objects.</returns>
        public static List<object> DistributeAzimuth(Tower tower, object clickedComponent,
            int copyCount, float azimuthIncrement, bool keepOffset,
            bool autoRotateOrientation = true, float orientationIncrement = 0f)
        {
            // The group is resolved once, and every copy is built from the original members, not
            // from earlier copies.
            List<object> sourceGroup = ResolveGroup(tower, clickedComponent);
            List<object> newComponents = new List<object>();
            // Clones are not yet in the tower, so the base ID is read once and then counted up per
            // copy, which keeps copies apart from each other.
            int nextGroupID = GetNextGroupID(tower);

            for (int copy = 1; copy <= copyCount; copy++)
            {
                // Offsets grow from the original. Example: 2 copies at 120 degrees move a member
                // at 60 to 180 and then to 300.
                float azimuthOffset = copy * azimuthIncrement;
                // Each copy set gets its own group, so the copied group does not merge with the
                // source group or with the other copies.
                int copyGroupID = nextGroupID++;

                foreach (object member in sourceGroup)
                {
                    object clone = CloneComponentUntyped(member);
                    float origAzimuth = GetAzimuth(member);
                    // For offset types this also turns the clone's leg azimuth by the same amount
                    // through SetAzimuth.
                    SetAzimuth(clone, origAzimuth + azimuthOffset);

                    // Only members that were grouped get the new ID; ungrouped clones keep their
                    // copied zero.
                    if (GetGroupID(member) != 0)
                        SetGroupID(clone, copyGroupID);

                    if (autoRotateOrientation)
                    {
                        float origOrientation = GetOrientationHorizontal(member);
                        // Auto-rotation turns orientation by the same offset as azimuth, so each
                        // copy faces outward the way the original did relative to the tower.
                        SetOrientationHorizontal(clone, origOrientation + azimuthOffset);
                    }
                    else if (orientationIncrement != 0)
                    {
                        float origOrientation = GetOrientationHorizontal(member);
                        // With auto-rotation off and a zero increment, clones keep the original
                        // orientation unchanged.
                        SetOrientationHorizontal(clone, origOrientation + (copy * orientationIncrement));
                    }

                    newComponents.Add(clone);
                }
            }
            // Holds copyCount times the group size clones, in copy order, and is empty when
            // copyCount is zero or negative.
            return newComponents;
        }

        /// <summary>
        /// Distributes a component (or group) vertically with a fixed gap between each copy.
        /// </summary>
        public static List<object> DistributeVertical(Tower tower, object clickedComponent,
            int copyCount, float gap, bool directionUp)
        {
            List<object> sourceGroup = ResolveGroup(tower, clickedComponent);
            List<object> newComponents = new List<object>();
            int nextGroupID = GetNextGroupID(tower);
            // The sign is applied to the offset, so a gap of 10 going down places copy 2 at 20
            // below the original bottom.
            float direction = directionUp ? 1f : -1f;

            for (int copy = 1; copy <= copyCount; copy++)
            {
                float elevationOffset = copy * gap * direction;
                int copyGroupID = nextGroupID++;

                foreach (object member in sourceGroup)
                {
                    object clone = CloneComponentUntyped(member);
                    float origElevation = GetElevation(member);
                    // Ladders and transmission lines keep their height because SetElevation moves
                    // their top by the same amount.
                    SetElevation(clone, origElevation + elevationOffset);

                    if (GetGroupID(member) != 0)
                        SetGroupID(clone, copyGroupID);

                    newComponents.Add(clone);
                }
            }
            return newComponents;
        }

        /// <summary>
        /// Mirrors a component (or group) by creating a copy at azimuth + 180.
        /// </summary>
        public static List<object> Mirror(Tower tower, object clickedComponent)
        {
            // One copy turned by 180 with orientation auto-rotated, so the mirrored copy faces the
            // opposite way.
            return DistributeAzimuth(tower, clickedComponent, 1, 180f, true, true, 0f);
        }

        /// <summary>
        /// Copies a component to all remaining faces of the tower.
        /// </summary>
        public static List<object> CopyToAllFaces(Tower tower, object clickedComponent, int numberOfFaces)
        {
            // Fewer than two faces leave no other face to copy to, so nothing is created.
            if (numberOfFaces < 2)
                return new List<object>();

            float increment = 360f / numberOfFaces;
            // Example: 4 faces give 3 copies at 90, 180 and 270 degrees beyond the original, which
            // already occupies the first face.
            return DistributeAzimuth(tower, clickedComponent, numberOfFaces - 1, increment, true, true, 0f);
        }

        /// <summary>
        /// Creates an exact duplicate at the same location, in a new group.
        /// </summary>
        public static List<object> Duplicate(Tower tower, object clickedComponent)
        {
            List<object> sourceGroup = ResolveGroup(tower, clickedComponent);
            List<object> newComponents = new List<object>();
            // Unlike the distribution loops, every grouped clone here shares this one new ID, so
            // the duplicate stays together as one group.
            int nextGroupID = GetNextGroupID(tower);

            foreach (object member in sourceGroup)
            {
                object clone = CloneComponentUntyped(member);
                if (GetGroupID(member) != 0)
                    SetGroupID(clone, nextGroupID);
                newComponents.Add(clone);
            }
            return newComponents;
        }

        /// <summary>
        /// Aligns a component (or group) to the nearest tower face by azimuth.
        /// </summary>
        public static void AlignToNearestFace(Tower tower, object clickedComponent, int numberOfFaces, float towerAzimuth)
        {
            // Fewer than three faces returns at once and changes nothing.
            if (numberOfFaces < 3) return;

            // Works on the members themselves and moves each one separately, so members of a group
            // can end up on different faces.
            List<object> group = ResolveGroup(tower, clickedComponent);
            float faceAngle = 360f / numberOfFaces;
            // Faces lie halfway between legs. For 3 faces at tower azimuth 0, faces are at 60, 180
            // and 300; for 4, at 0, 90, 180 and 270.
            float halfFaceAngle = faceAngle / 2f;

            // Example for 3 faces at tower azimuth 0: a member at 100 is 40 from 60, 80 from 180
            // and 160 from 300, so it moves to 60.
            foreach (object member in group)
            {
                float currentAzimuth = GetAzimuth(member);
                float bestLeg = 0f;
                float bestDist = float.MaxValue;

                for (int f = 0; f < numberOfFaces; f++)
                {
                    // Legs at the first leg + f*faceAngle, faces halfway further on
                    float legAz = NormalizeAzimuth(FirstLegAzimuth(numberOfFaces, towerAzimuth) + (f * faceAngle) + halfFaceAngle);
                    float dist = AzimuthDistance(currentAzimuth, legAz);
                    // The strict comparison keeps the first candidate on a tie, so a member
                    // exactly between two faces goes to the one with the lower loop index.
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        bestLeg = legAz;
                    }
                }
                // For offset types this also turns the leg azimuth by the same step.
                SetAzimuth(member, bestLeg);
            }
        }

        /// <summary>
        /// Snaps each member of the group, in place, to the nearest leg azimuth; fewer than three
        /// legs changes nothing.
        /// </summary>
        public static void AlignToNearestLeg(Tower tower, object clickedComponent, int numberOfLegs, float towerAzimuth)
        {
            if (numberOfLegs < 3) return;

            List<object> group = ResolveGroup(tower, clickedComponent);
            float legAngle = 360f / numberOfLegs;

            foreach (object member in group)
            {
                float currentAzimuth = GetAzimuth(member);
                float bestLeg = 0f;
                float bestDist = float.MaxValue;

                for (int l = 0; l < numberOfLegs; l++)
                {
                    // Legs are at the first leg plus multiples of 360/n: 4 legs at tower azimuth 0
                    // are at 45, 135, 225 and 315.
                    float legAz = NormalizeAzimuth(FirstLegAzimuth(numberOfLegs, towerAzimuth) + (l * legAngle));
                    float dist = AzimuthDistance(currentAzimuth, legAz);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        bestLeg = legAz;
                    }
                }
                SetAzimuth(member, bestLeg);
            }
        }

        /// <summary>
        /// The first leg is at the tower azimuth, turned 45 for any leg count but 3, as the tower is
        /// drawn (TowerGeometryBuilder.GetLegAngle).
        /// </summary>
        private static float FirstLegAzimuth(int numberOfLegs, float towerAzimuth) =>
            towerAzimuth + (numberOfLegs == 3 ? 0f : 45f);

        /// <summary>
        /// Deletes a component (or all members of its group) from the tower.
        /// </summary>
        public static int DeleteComponent(Tower tower, object clickedComponent)
        {
            // Deleting any member removes its whole group, excluding comment-line members that
            // ResolveGroup filtered out.
            List<object> group = ResolveGroup(tower, clickedComponent);
            int deleted = 0;
            foreach (object member in group.ToList())
            {
                // Members not found in their tower list, or of an unknown type, are not counted,
                // so the result can be smaller than the group.
                if (RemoveFromTower(tower, member))
                    deleted++;
            }
            return deleted;
        }

        #endregion

        #region Add to Tower

        /// <summary>
        /// Adds a list of components to the appropriate tower collection.
        /// </summary>
        public static int AddToTower(Tower tower, IEnumerable<object> components)
        {
            // Returns how many were placed; items of unknown type are skipped and not counted.
            int added = 0;
            foreach (object component in components)
            {
                if (AddSingleToTower(tower, component))
                    added++;
            }
            return added;
        }

        /// <summary>
        /// Places one component in the tower list that matches its runtime type, creating that list
        /// if it is null; it does not check for duplicates, and it returns false for unknown types.
        /// </summary>
        public static bool AddSingleToTower(Tower tower, object component)
        {
            switch (component)
            {
                case DiscreteApp da:
                    tower.DiscreteApps ??= new List<DiscreteApp>();
                    tower.DiscreteApps.Add(da); return true;
                case Ladder la:
                    tower.Ladders ??= new List<Ladder>();
                    tower.Ladders.Add(la); return true;
                case TxLine txl:
                    tower.Txlines ??= new List<TxLine>();
                    tower.Txlines.Add(txl); return true;
                case Antenna a:
                    tower.Antennas ??= new List<Antenna>();
                    tower.Antennas.Add(a); return true;
                case AntennaMount am:
                    tower.AntennaMounts ??= new List<AntennaMount>();
                    tower.AntennaMounts.Add(am); return true;
                case MicrowaveAntenna ma:
                    tower.MicrowaveAntennas ??= new List<MicrowaveAntenna>();
                    tower.MicrowaveAntennas.Add(ma); return true;
                case DiscreteAppOffset dao:
                    tower.DiscreteAppsOffset ??= new List<DiscreteAppOffset>();
                    tower.DiscreteAppsOffset.Add(dao); return true;
                case LadderOffset lo:
                    tower.LaddersOffset ??= new List<LadderOffset>();
                    tower.LaddersOffset.Add(lo); return true;
                case TxLineOffset to:
                    tower.TxLinesOffset ??= new List<TxLineOffset>();
                    tower.TxLinesOffset.Add(to); return true;
                case AntennaOffset ao:
                    tower.AntennasOffset ??= new List<AntennaOffset>();
                    tower.AntennasOffset.Add(ao); return true;
                case AntennaMountOffset amo:
                    tower.AntennaMountsOffset ??= new List<AntennaMountOffset>();
                    tower.AntennaMountsOffset.Add(amo); return true;
                case MicrowaveAntennaOffset mao:
                    tower.MicrowaveAntennasOffset ??= new List<MicrowaveAntennaOffset>();
                    tower.MicrowaveAntennasOffset.Add(mao); return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Removes only the first match, as List.Remove decides equality, and returns false when
        /// the list is null, holds no match, or the type is unknown.
        /// </summary>
        public static bool RemoveFromTower(Tower tower, object component)
        {
            return component switch
            {
                DiscreteApp da => tower.DiscreteApps?.Remove(da) == true,
                Ladder la => tower.Ladders?.Remove(la) == true,
                TxLine txl => tower.Txlines?.Remove(txl) == true,
                Antenna a => tower.Antennas?.Remove(a) == true,
                AntennaMount am => tower.AntennaMounts?.Remove(am) == true,
                MicrowaveAntenna ma => tower.MicrowaveAntennas?.Remove(ma) == true,
                DiscreteAppOffset dao => tower.DiscreteAppsOffset?.Remove(dao) == true,
                LadderOffset lo => tower.LaddersOffset?.Remove(lo) == true,
                TxLineOffset to => tower.TxLinesOffset?.Remove(to) == true,
                AntennaOffset ao => tower.AntennasOffset?.Remove(ao) == true,
                AntennaMountOffset amo => tower.AntennaMountsOffset?.Remove(amo) == true,
                MicrowaveAntennaOffset mao => tower.MicrowaveAntennasOffset?.Remove(mao) == true,
                _ => false
            };
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Wraps any angle into 0 to under 360; the C# remainder keeps the sign of its input, so
        /// -30 stays -30 and the next line lifts it to 330, while 725 becomes 5.
        /// </summary>
        public static float NormalizeAzimuth(float azimuth)
        {
            azimuth = azimuth % 360f;
            if (azimuth < 0) azimuth += 360f;
            return azimuth;
        }

        /// <summary>
        /// Gives the shorter way around the circle, from 0 to 180. Example: 350 and 10 differ by
        /// 340, so the result is 20.
        /// </summary>
        private static float AzimuthDistance(float az1, float az2)
        {
            float diff = Math.Abs(NormalizeAzimuth(az1) - NormalizeAzimuth(az2));
            return Math.Min(diff, 360f - diff);
        }

        /// <summary>
        /// Gets a display name for the type of a component.
        /// </summary>
        public static string GetComponentTypeName(object component)
        {
            // The plain and offset forms of a type share one name; any other type falls back to
            // its runtime class name.
            return component switch
            {
                DiscreteApp or DiscreteAppOffset => "Discrete Appurtenance",
                Ladder or LadderOffset => "Ladder",
                TxLine or TxLineOffset => "Transmission Line",
                Antenna or AntennaOffset => "Antenna",
                AntennaMount or AntennaMountOffset => "Antenna Mount",
                MicrowaveAntenna or MicrowaveAntennaOffset => "Microwave Antenna",
                _ => component.GetType().Name
            };
        }

        /// <summary>
        /// Checks whether a component type supports azimuth, elevation, and orientation properties.
        /// </summary>
        public static bool IsDistributableComponent(object component)
        {
            // The twelve types listed here are the ones the accessor and tower-list switches
            // handle, so anything else would be read as 0 and be refused by AddSingleToTower.
            return component is DiscreteApp or Ladder or TxLine or Antenna or AntennaMount or MicrowaveAntenna
                or DiscreteAppOffset or LadderOffset or TxLineOffset or AntennaOffset or AntennaMountOffset or MicrowaveAntennaOffset;
        }

        /// <summary>
        /// Checks if a tower component has grouped siblings.
        /// </summary>
        public static bool IsGrouped(Tower tower, object component)
        {
            // A grouped component that has no siblings left, or whose siblings are all comment
            // lines, counts as not grouped.
            return ResolveGroup(tower, component).Count > 1;
        }

        /// <summary>
        /// Gets the number of group members.
        /// </summary>
        public static int GetGroupSize(Tower tower, object component)
        {
            return ResolveGroup(tower, component).Count;
        }

        /// <summary>
        /// Gets the elevation range string for a group (e.g., "150.32 to 155.32").
        /// </summary>
        public static string GetGroupElevationRange(Tower tower, object component)
        {
            var group = ResolveGroup(tower, component);
            // The single case formats the given component itself, which still works when
            // ResolveGroup dropped it as a comment line.
            if (group.Count <= 1)
                return $"{GetElevation(component):F2}";

            float min = group.Min(m => GetElevation(m));
            float max = group.Max(m => GetElevation(m));
            // Both bounds come from each member's bottom elevation and use two decimals in the
            // current culture's number format.
            return $"{min:F2} to {max:F2}";
        }

        #endregion
    }
}
