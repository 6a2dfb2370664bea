/*
 * Checks that OffsetPolarConverter turns polar positions (radius, azimuth) into face and leg
 * offsets and back without loss, and that OffsetToModelConverter.ConvertLadders folds grouped
 * offset rows into ladders. The round-trip theory sweeps a grid of points per tower case and
 * collects every miss, so one bad point does not hide the rest.
 */
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Tests;

public class OffsetPolarTests
{
    private const int Lattice = (int)TowerType.Lattice_SelfSupporting;
    private const int Round = (int)TowerType.Monopole; // towerType 3 takes the round-tower path

    /// <summary>
    /// Smallest gap between two angles in degrees, across the 0/360 wrap: a=359, b=1 gives ((358 +
    /// 540) % 360) - 180 = -2, so 2. The +540 keeps the value positive, because C#'s % keeps the
    /// sign of a negative left operand.
    /// </summary>
    private static float AngleGap(float a, float b) => Math.Abs(((a - b) % 360 + 540) % 360 - 180);

    [Theory]
    [InlineData(3, 0f, Lattice)]
    [InlineData(3, 30f, Lattice)]
    [InlineData(4, 0f, Lattice)]
    [InlineData(4, 30f, Lattice)]
    [InlineData(4, 0f, Round)]
    [InlineData(4, 30f, Round)]
    public void PolarToOffsetToPolar_GivesThePointBack(int legs, float orientation, int towerType)
    {
        const float faceWidth = 10;
        var misses = new List<string>();
        // 30 radii times 144 azimuths gives 4320 points per case.
        for (float radius = 1; radius <= 30; radius += 1)
            for (float azimuth = 0; azimuth < 360; azimuth += 2.5f)
            {
                var off = OffsetPolarConverter.PolarToOffset(orientation, towerType, radius, azimuth, legs, faceWidth);
                var back = OffsetPolarConverter.OffsetToPolar(orientation, towerType, off.FaceAzimuth, off.FaceOffset, off.LegAzimuth, off.LegOffset, legs, faceWidth);
                if (Math.Abs(back.Radius - radius) > 1e-3 || AngleGap(back.Azimuth, azimuth) > 1e-2)
                    misses.Add($"r={radius} az={azimuth} -> r={back.Radius} az={back.Azimuth}");
            }

        // Only the first ten misses go in the message; the count covers all of them.
        Assert.True(misses.Count == 0, $"{misses.Count} points:\n" + string.Join("\n", misses.Take(10)));
    }

    [Theory]
    [InlineData(3, 0f, 60f, 5.7735f, 0f)]    // leg 1 of a 3-leg tower: fw / sqrt(3) due north
    [InlineData(4, 45f, 90f, 7.0711f, 45f)]  // leg 1 of a 4-leg tower: corner (fw/2, fw/2)
    public void OffsetToPolar_WithNoOffsets_IsTheLegCorner(int legs, float legAzimuth, float faceAzimuth, float radius, float azimuth)
    {
        var polar = OffsetPolarConverter.OffsetToPolar(0, Lattice, faceAzimuth, 0, legAzimuth, 0, legs, 10);

        // Both sides are rounded to four decimals so float noise does not fail the exact tuple
        // comparison.
        Assert.Equal((radius, azimuth), ((float)Math.Round(polar.Radius, 4), (float)Math.Round(polar.Azimuth, 4)));
    }

    [Fact]
    public void ConvertLadders_TurnsEachGroupOfRowsIntoOneLadder()
    {
        LadderOffset Row(int group, float elevation, string comment = "N") => new()
        {
            Group = group, Elevation = elevation, IsCommentLine = comment, FaceAzimuth = 60, FaceOffset = 1.5f, LegAzimuth = 0, LegOffset = 2,
            Width = elevation, Step = 1.25f, Orientation = 90, MaterialRailID = 5, MaterialRungID = 6, MaterialSafetyRailID = 7
        };
        // The test expects one ladder: group 2's single row gives none, and the "Y" row is left
        // out, so the ladder spans 10 to 30 and takes Width 10 from the lowest row.
        var rows = new List<LadderOffset> { Row(1, 30), Row(1, 10), Row(1, 20), Row(1, 50, "Y"), Row(2, 5) };
        // Face width falls with height: 19 at elevation 10, 17 at elevation 30, the values used
        // below.
        Func<double, double> faceWidth = e => 20 - e / 10;

        var ladder = Assert.Single(OffsetToModelConverter.ConvertLadders(rows, 15, Lattice, faceWidth, _ => 3));

        var bottom = OffsetPolarConverter.OffsetToPolar(15, Lattice, 60, 1.5f, 0, 2, 3, 19);
        var top = OffsetPolarConverter.OffsetToPolar(15, Lattice, 60, 1.5f, 0, 2, 3, 17);
        Assert.Equal((10f, 30f, 10f, 1.25f, 90f, 5, 6, 7), (ladder.ElevationBottom, ladder.ElevationTop, ladder.Width, ladder.Step,
            ladder.Orientation, ladder.MaterialRailID, ladder.MaterialRungID, ladder.MaterialSafetyRailID));
        Assert.Equal((bottom.Radius, bottom.Azimuth, top.Radius, top.Azimuth),
            (ladder.DistanceBottom, ladder.AzimuthBottom, ladder.DistanceTop, ladder.AzimuthTop));
        Assert.NotEqual(ladder.DistanceBottom, ladder.DistanceTop); // each end uses the face width at its own elevation
    }
}
