/*
 * Pins down the component distribution service on small in-memory towers. Copy jobs (azimuth
 * steps, mirror, vertical steps, all faces, duplicate) return new rows and leave the tower's lists
 * alone until AddToTower appends them, while align and delete change the tower in place. A clicked
 * grouped item brings its non-comment group members along, and copies get group ids above the
 * highest id in the tower's grouped lists. Group 0 counts as ungrouped. Expected values are worked
 * numbers traced from the inputs.
 */
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using Svc = LANNENIA.Rendering.Services.ComponentDistributionService;

namespace LANNENIA.Tests;

/// <summary>
/// The Shift+right-click jobs of the 3D view on a Tower: the service makes
/// copies (the view then adds them with AddToTower), or moves and removes the clicked item and
/// its group in place.
/// </summary>
public class ComponentDistributionTests
{
    /// <summary>
    /// Every item has distance 2.5 and horizontal orientation 10, so the tests can see copies keep
    /// the distance and turn the orientation from 10.
    /// </summary>
    private static DiscreteApp App(float elevation, float azimuth, int group, string comment = "N") => new()
    {
        Elevation = elevation, LocationAzimuth = azimuth, LocationDistance = 2.5f,
        OrientationHorizontal = 10, GroupID = group, IsCommentLine = comment,
    };

    /// <summary>Group 7 (two members, one comment line) and a comment line holding the highest group id, 9.</summary>
    private static (Tower, DiscreteApp) GroupedTower()
    {
        var tower = new Tower();
        tower.DiscreteApps.AddRange([App(105, 30, 7), App(100, 30, 7), App(110, 30, 7, "Y"), App(50, 0, 3), App(60, 0, 9, "Y")]);
        // The clicked item is the group-7 member at 105. Its partner at 100 joins by group id,
        // while the group-7 row at 110 is a comment line.
        return (tower, tower.DiscreteApps[0]);
    }

    [Fact]
    public void DistributeAzimuth_CopiesTheGroupPerIncrement_WithNewGroupIdsAndTurnedOrientation()
    {
        var (tower, clicked) = GroupedTower();

        // Three steps of 90 from azimuth 30 give 120, 210 and 300. Orientation 10 turns by the
        // same amount to 100, 190 and 280. The highest id on the tower is 9, on a comment line, so
        // the three copied groups get 10, 11 and 12.
        var copies = Svc.DistributeAzimuth(tower, clicked, copyCount: 3, azimuthIncrement: 90, keepOffset: true)
            .Cast<DiscreteApp>().ToList();

        Assert.Equal(5, tower.DiscreteApps.Count); // nothing is added by the service itself
        // per copy step, the non-comment members ordered by elevation; ids above every id on the tower
        Assert.Equal(new[] { (100f, 120f, 100f, 10), (105f, 120f, 100f, 10), (100f, 210f, 190f, 11), (105f, 210f, 190f, 11),
                             (100f, 300f, 280f, 12), (105f, 300f, 280f, 12) },
            copies.Select(c => (c.Elevation, c.LocationAzimuth, c.OrientationHorizontal, c.GroupID)));
        Assert.All(copies, c => Assert.Equal(2.5f, c.LocationDistance));
        Assert.Equal((30f, 10f, 7), (clicked.LocationAzimuth, clicked.OrientationHorizontal, clicked.GroupID));

        // AddToTower returns the number of rows it appended: two members times three steps.
        Assert.Equal(6, Svc.AddToTower(tower, copies));
        Assert.Equal(11, tower.DiscreteApps.Count);
    }

    [Fact]
    public void DistributeAzimuth_WithoutAutoRotate_StepsOrientationByItsOwnIncrement_AndWrapsAt360()
    {
        var single = App(80, 300, group: 0);
        var tower = new Tower();
        tower.DiscreteApps.Add(single);

        // With auto-rotate off, orientation steps by 355 per copy, so 10 wraps to 5 and then to 0.
        // Azimuth goes 300+45=345, then 390, which wraps to 30.
        var copies = Svc.DistributeAzimuth(tower, single, 2, 45, keepOffset: true, autoRotateOrientation: false, orientationIncrement: 355)
            .Cast<DiscreteApp>();

        // ungrouped items stay ungrouped
        Assert.Equal(new[] { (345f, 5f, 0), (30f, 0f, 0) }, copies.Select(c => (c.LocationAzimuth, c.OrientationHorizontal, c.GroupID)));
    }

    [Fact]
    public void Mirror_CopiesAnOffsetGroupToTheOppositeFace_KeepingItsOffsets()
    {
        var tower = new Tower();
        tower.LaddersOffset.AddRange([
            new LadderOffset { Group = 4, Elevation = 0, FaceAzimuth = 60, LegAzimuth = 60, FaceOffset = 1.5f, LegOffset = 0.5f, Orientation = 90 },
            new LadderOffset { Group = 4, Elevation = 40, FaceAzimuth = 60, LegAzimuth = 60, FaceOffset = 1.5f, LegOffset = 0.5f, Orientation = 90 },
            new LadderOffset { Group = 0, Elevation = 0, FaceAzimuth = 180 }]);

        // Clicking the row at 40 copies both group-4 rows but not the group-0 row. Face and leg
        // azimuth 60 move by 180 to 240, orientation 90 becomes 270 and the offsets stay. The new
        // group is 5, one above the highest id, 4.
        var copies = Svc.Mirror(tower, tower.LaddersOffset[1]).Cast<LadderOffset>().ToList();

        Assert.Equal(new[] { (0f, 240f, 240f, 1.5f, 0.5f, 270f, 5), (40f, 240f, 240f, 1.5f, 0.5f, 270f, 5) },
            copies.Select(c => (c.Elevation, c.FaceAzimuth, c.LegAzimuth, c.FaceOffset, c.LegOffset, c.Orientation, c.Group)));
    }

    [Fact]
    public void DistributeVertical_Down_MovesBothLadderEnds_AndMayGoBelowZero()
    {
        var ladder = new Ladder { ElevationBottom = 100, ElevationTop = 120, AzimuthBottom = 30 };
        var tower = new Tower();
        tower.Ladders.Add(ladder);

        // Copy k is shifted down by k times the gap. Copy 1 moves by 60, giving 40 to 60, and copy
        // 2 by 120, giving -20 to 0.
        var copies = Svc.DistributeVertical(tower, ladder, copyCount: 2, gap: 60, directionUp: false).Cast<Ladder>();

        Assert.Equal(new[] { (40f, 60f, 30f), (-20f, 0f, 30f) }, copies.Select(c => (c.ElevationBottom, c.ElevationTop, c.AzimuthBottom)));
    }

    [Fact]
    public void DistributeVertical_Up_GivesEachCopiedGroupOneNewId()
    {
        var (tower, clicked) = GroupedTower();

        // Only the non-comment members at 100 and 105 are copied, each raised by k times 10. So
        // 110 and 115 share new id 10, and 120 and 125 share 11.
        var copies = Svc.DistributeVertical(tower, clicked, copyCount: 2, gap: 10, directionUp: true).Cast<DiscreteApp>();

        Assert.Equal(new[] { (110f, 10), (115f, 10), (120f, 11), (125f, 11) }, copies.Select(c => (c.Elevation, c.GroupID)));
    }

    [Fact]
    public void CopyToAllFaces_FillsTheOtherFaces_AndNeedsTwoFaces()
    {
        var line = new TxLine { AzimuthBottom = 10, AzimuthTop = 25, Orientation = 0, ElevationBottom = 5, ElevationTop = 50 };
        var tower = new Tower();
        tower.Txlines.Add(line);

        // Faces are 120 apart, so bottom azimuth 10 goes to 130 and 250, the top's 25 is not kept,
        // and orientation 0 turns by the same 120.
        var copies = Svc.CopyToAllFaces(tower, line, numberOfFaces: 3).Cast<TxLine>();

        // a copy gets one azimuth for both ends
        Assert.Equal(new[] { (130f, 130f, 120f), (250f, 250f, 240f) }, copies.Select(c => (c.AzimuthBottom, c.AzimuthTop, c.Orientation)));
        Assert.Empty(Svc.CopyToAllFaces(tower, line, numberOfFaces: 1));
    }

    [Fact]
    public void Duplicate_CopiesTheGroupInPlace_UnderOneNewId()
    {
        var tower = new Tower();
        tower.DiscreteAppsOffset.AddRange([
            new DiscreteAppOffset { GroupID = 2, Elevation = 10, FaceAzimuth = 60, FaceOffset = 3 },
            new DiscreteAppOffset { GroupID = 2, Elevation = 20, FaceAzimuth = 60, FaceOffset = 3 }]);
        // Group 6 of the ladder offset row is the tower's highest id, so the duplicated group-2
        // rows get 7. Elevation, face azimuth and face offset stay as they were.
        tower.LaddersOffset.Add(new LadderOffset { Group = 6 });

        var copies = Svc.Duplicate(tower, tower.DiscreteAppsOffset[0]).Cast<DiscreteAppOffset>();

        // group ids are counted over every grouped list of the tower
        Assert.Equal(new[] { (10f, 60f, 3f, 7), (20f, 60f, 3f, 7) }, copies.Select(c => (c.Elevation, c.FaceAzimuth, c.FaceOffset, c.GroupID)));
    }

    [Fact]
    public void AlignToNearestFace_SnapsEachGroupMemberToTheClosestFace_AndNeedsThreeFaces()
    {
        var tower = new Tower();
        tower.DiscreteApps.AddRange([App(10, 100, 1), App(20, 250, 1)]);

        // Two faces are fewer than the three the service needs, so both azimuths stay as they are.
        Svc.AlignToNearestFace(tower, tower.DiscreteApps[0], numberOfFaces: 2, towerAzimuth: 0);
        Assert.Equal(new[] { 100f, 250f }, tower.DiscreteApps.Select(a => a.LocationAzimuth));

        // 3 faces at tower azimuth 0 lie at 60, 180 and 300
        Svc.AlignToNearestFace(tower, tower.DiscreteApps[0], numberOfFaces: 3, towerAzimuth: 0);
        // Each group-1 member snaps to its own nearest face. 100 is 40 from 60 and 80 from 180,
        // and 250 is 50 from 300 and 70 from 180.
        Assert.Equal(new[] { 60f, 300f }, tower.DiscreteApps.Select(a => a.LocationAzimuth));
    }

    [Fact]
    public void AlignToNearestLeg_MeasuresAroundTheCircle_AndTurnsTheLegAzimuthOfOffsetRowsWithTheFace()
    {
        var row = new AntennaOffset { FaceAzimuth = 350, LegAzimuth = 200 };
        var tower = new Tower();
        tower.AntennasOffset.Add(row);

        // legs at 10, 130 and 250: 350 is 20 from the leg at 10
        Svc.AlignToNearestLeg(tower, row, numberOfLegs: 3, towerAzimuth: 10);

        // The face azimuth snaps from 350 to 10, a turn of +20 across 0. The leg azimuth 200 is
        // turned by the same 20 to 220, not snapped itself.
        Assert.Equal((10f, 220f), (row.FaceAzimuth, row.LegAzimuth));
    }

    [Fact]
    public void Align_OnASquareTower_UsesItsLegsAndFacesWhereTheTowerIsDrawn()
    {
        var tower = new Tower();
        tower.DiscreteApps.AddRange([App(10, 40, 0), App(20, 10, 0)]);

        // legs at 45, 135, 225 and 315, faces at 0, 90, 180 and 270
        Svc.AlignToNearestLeg(tower, tower.DiscreteApps[0], numberOfLegs: 4, towerAzimuth: 0);
        Svc.AlignToNearestFace(tower, tower.DiscreteApps[1], numberOfFaces: 4, towerAzimuth: 0);

        // 40 is 5 from the leg at 45, and 10 is 10 from the face at 0.
        Assert.Equal(new[] { 45f, 0f }, tower.DiscreteApps.Select(a => a.LocationAzimuth));
    }

    [Fact]
    public void CopyToAllFaces_OfAnOffsetRow_KeepsItsPlaceOnEachFace()
    {
        // on face 60, measured from the face's second leg (120)
        var row = new DiscreteAppOffset { FaceAzimuth = 60, FaceOffset = 1.5f, LegAzimuth = 120, LegOffset = 2 };
        var tower = new Tower();
        tower.DiscreteAppsOffset.Add(row);
        (double, double) Polar(DiscreteAppOffset r)
        {
            // Every row is converted with the same fixed tower arguments, so the original and its
            // copies are compared alike. Rounding absorbs float error, and % 360 folds the azimuth
            // into one turn.
            var p = OffsetPolarConverter.OffsetToPolar(0, (int)TowerType.Lattice_SelfSupporting, r.FaceAzimuth, r.FaceOffset, r.LegAzimuth, r.LegOffset, 3, 10);
            return (Math.Round(p.Radius, 3), Math.Round(p.Azimuth % 360, 2));
        }
        var (radius, azimuth) = Polar(row);

        var copies = Svc.CopyToAllFaces(tower, row, numberOfFaces: 3).Cast<DiscreteAppOffset>();

        // Each copy must keep the original's radius, turned by 120 and 240, whatever face and leg
        // values the service wrote.
        Assert.Equal(new[] { (radius, Math.Round((azimuth + 120) % 360, 2)), (radius, Math.Round((azimuth + 240) % 360, 2)) },
            copies.Select(Polar));
    }

    [Fact]
    public void DeleteComponent_RemovesTheGroupButNotItsCommentLines_OrOnlyTheItem()
    {
        var (tower, clicked) = GroupedTower();

        // Both non-comment group-7 rows go and the count 2 is returned. The group-7 comment line
        // at 110 and the other groups remain.
        Assert.Equal(2, Svc.DeleteComponent(tower, clicked));
        Assert.Equal(new[] { (110f, 7), (50f, 3), (60f, 9) }, tower.DiscreteApps.Select(a => (a.Elevation, a.GroupID)));

        var ladder = new Ladder();
        tower.Ladders.AddRange([ladder, new Ladder()]);
        Assert.Equal(1, Svc.DeleteComponent(tower, ladder));
        Assert.Single(tower.Ladders);
        Assert.Equal(0, Svc.DeleteComponent(tower, ladder)); // no longer on the tower
    }
}
