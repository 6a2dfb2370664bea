/*
 * Round-trips projects through the .min store and checks them by reflection. Fill gives every
 * settable text, enum and number property of each row a distinct value. AssertSameScalars compares
 * those properties after Load, skipping the ones the library computes. The tower type and location
 * format decide which Tower lists get rows, and every other list must load back empty. Further
 * tests read a saved file's header and check how a text file and a missing path are handled.
 */
using System.Collections;
using System.Reflection;
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Repository;

namespace LANNENIA.Tests;

/// <summary>.min projects: BinaryLodRepository over the native Lodrwc.dll.</summary>
public class MinProjectTests : IDisposable
{
    private readonly TempWorkFolder _dir = new();
    public void Dispose() => _dir.Dispose();

    // The lists BinaryLodRepository.Save writes: some for every tower, the others by tower type and location format.
    private static readonly string[] Always = { nameof(Tower.Materials), nameof(Tower.MaterialProperties), nameof(Tower.TxLinesCluster), nameof(Tower.GuyCables), nameof(Tower.Shrouds) };
    private static readonly string[] LatticeLists = { nameof(Tower.PanelGeometries), nameof(Tower.MastMaterials), nameof(Tower.TowerComponents), nameof(Tower.Outriggers) };
    private static readonly string[] PoleLists =
    {
        nameof(Tower.PoleSections), nameof(Tower.PoleAssemblies), nameof(Tower.PoleFlanges), nameof(Tower.FlangeGussets),
        nameof(Tower.HolesInShell), nameof(Tower.Reinforcings), nameof(Tower.WeldLines), nameof(Tower.WeldGroups),
    };
    private static readonly string[] PolarLists =
    {
        nameof(Tower.Ladders), nameof(Tower.Txlines), nameof(Tower.DiscreteApps),
        nameof(Tower.MicrowaveAntennas), nameof(Tower.Antennas), nameof(Tower.AntennaMounts),
    };
    private static readonly string[] OffsetLists =
    {
        nameof(Tower.LaddersOffset), nameof(Tower.TxLinesOffset), nameof(Tower.DiscreteAppsOffset),
        nameof(Tower.MicrowaveAntennasOffset), nameof(Tower.AntennasOffset), nameof(Tower.AntennaMountsOffset),
    };

    /// <summary>Computed by the library, never written by the program.</summary>
    private static readonly HashSet<string> ComputedByLibrary = new() { "PoleSectionId", "ActualTopElevation", "ActualBottomElevation", "Ratio", "SlipLength" };

    private static readonly string[] MaterialCodes = { "L", "P" }; // Angle, Pipe: neither is the fallback of an unknown code

    private int _next = 1; // every field gets its own value, so two fields swapped on the way show up

    [Theory]
    [InlineData(TowerType.Lattice_Guyed, 0)]          // lattice lists, polar appurtenances
    [InlineData(TowerType.Lattice_SelfSupporting, 1)] // lattice lists, offset appurtenances
    [InlineData(TowerType.Monopole, 0)]               // pole lists
    public void Save_ThenLoad_GivesBackEverySavedField(TowerType towerType, int locationFormat)
    {
        // Guyed and self-supporting lattice towers take the lattice lists; any other type, here
        // the monopole, takes the pole lists.
        bool lattice = towerType is TowerType.Lattice_Guyed or TowerType.Lattice_SelfSupporting;
        // Location format 1 selects the offset appurtenance lists and 0 the polar ones, matching
        // the choice in the loop below.
        var tower = new Tower { TowerType = (int)towerType, AppurtenanceLocationFormat = locationFormat, DiscreteAppurtenanceFormat = 1 };
        foreach (var name in Always.Concat(lattice ? LatticeLists : PoleLists).Concat(locationFormat == 1 ? OffsetLists : PolarLists))
        {
            // Each list is found by property name and filled through IList, so its row type comes
            // from the list's generic argument. Two rows make the first a comment row and the
            // second a normal one.
            var list = (IList)typeof(Tower).GetProperty(name)!.GetValue(tower)!;
            var rowType = list.GetType().GetGenericArguments()[0];
            for (int row = 0; row < 2; row++) list.Add(Fill(rowType, row));
        }
        var project = new Project
        {
            Name = "tower", // Load takes the name from the file name
            Title = $"{towerType} site", Standard = StandardType.TIA_222_H, Units = UnitSystem.Metric, TowerAzimuth = 12.5f,
            Latitude = 45.25f, Longitude = -73.5f, Location = "Ridge", Owner = "Owner Co", Fabricator = "Fab Co",
            Installer = "Install Co", Client = "Client Co", Comment = "Project comment\nsecond line",
            Towers = { tower },
        };
        var path = _dir.File("tower.min");

        RepositoryFactory.CreateFromFile(path).Save(project, path);
        var loaded = RepositoryFactory.CreateFromFile(path).Load(path);

        // Project and tower scalars are compared first. Then every IList property of Tower is
        // checked, including lists not filled here, which must come back with zero rows.
        AssertSameScalars(project, loaded, "Project");
        var back = Assert.Single(loaded.Towers);
        AssertSameScalars(tower, back, "Tower");
        foreach (var list in typeof(Tower).GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
        {
            var (saved, got) = ((IList)list.GetValue(tower)!, (IList)list.GetValue(back)!);
            // Counts are checked before rows, so a missing or extra row is reported as such rather
            // than as a field mismatch.
            Assert.True(saved.Count == got.Count, $"Tower.{list.Name}: saved {saved.Count} rows, loaded {got.Count}");
            for (int i = 0; i < saved.Count; i++) AssertSameScalars(saved[i]!, got[i]!, $"{list.Name}[{i}]");
        }
    }

    [Fact]
    public void GetMetadata_ReadsTheHeaderOfASavedFile()
    {
        var path = SavedFile();

        var meta = RepositoryFactory.CreateFromFile(path).GetMetadata(path);

        // The tower type comes back as display text, not as the enum.
        Assert.Equal(("Hill Site", "CSA-S37-18", "Self Supporting Lattice", 51.5f, -114.25f),
            (meta.Title, meta.Standard, meta.TowerType, meta.Latitude, meta.Longitude));
        // Of the version text, only a positive integer is required.
        Assert.True(int.TryParse(meta.FileVersion, out var version) && version > 0, $"file version '{meta.FileVersion}'");
    }

    [Theory]
    [InlineData("saved", true)]
    [InlineData("text", false)]
    public void IsValidProjectFile_AcceptsOnlyASavedProject(string kind, bool expected)
    {
        var path = MakeFile(kind);

        Assert.Equal(expected, RepositoryFactory.CreateFromFile(path).IsValidProjectFile(path));
    }

    [Theory]
    [InlineData("missing", typeof(FileNotFoundException))]
    [InlineData("text", typeof(InvalidOperationException))]
    public void Load_OfAFileThatIsNoProject_Throws(string kind, Type expected)
    {
        // A missing path gives FileNotFoundException. An existing file that is not a project gives
        // InvalidOperationException, unlike the InvalidDataException of the .gmp store.
        var path = MakeFile(kind);

        Assert.Throws(expected, () => RepositoryFactory.CreateFromFile(path).Load(path));
    }

    private string MakeFile(string kind)
    {
        if (kind == "saved") return SavedFile();
        // Any kind but saved and text, such as missing, yields a path in the folder with no file
        // at it.
        var path = _dir.File(kind + ".min");
        if (kind == "text") File.WriteAllText(path, "just some text, not a tower project\n");
        return path;
    }

    private string SavedFile()
    {
        var path = _dir.File("site.min");
        var project = new Project
        {
            Title = "Hill Site", Standard = StandardType.CSA_S37_18, Latitude = 51.5f, Longitude = -114.25f,
            Towers = { new Tower { TowerType = (int)TowerType.Lattice_SelfSupporting } },
        };
        RepositoryFactory.CreateFromFile(path).Save(project, path);
        return path;
    }

    /// <summary>A record whose settable text, enum and number fields all hold distinct values that fit the file.</summary>
    private object Fill(Type type, int row)
    {
        // Activator needs a public parameterless constructor on each row type.
        var record = Activator.CreateInstance(type)!;
        foreach (var p in Scalars(type))
        {
            // The counter moves on for every property, even those given fixed values below, so
            // values stay unique across all rows of one test.
            int v = _next++;
            // Named cases come first. Fields that must hold valid codes, one character, or links
            // between lists get fixed per-row values; the rest fall through by type.
            object value = p.Name switch
            {
                "IsCommentLine" => row == 0 ? "Y" : "N", // the first row of each list is a comment row
                "CommentText" => $"{type.Name} row {row} comment",
                "MaterialTypeCode" => MaterialCodes[row],
                "MaterialType" when p.PropertyType == typeof(MaterialType) => MaterialTypeMapper.FromCode(MaterialCodes[row]), // derived from the code on load
                "Flange" => row == 0 ? "Y" : "N", // one character
                "SectionName" => "SEC" + row, // ties pole assemblies and holes to the pole sections
                _ when p.PropertyType == typeof(PanelType) => row == 0 ? PanelType.XS : PanelType.V,
                _ when p.PropertyType == typeof(string) => "s" + v, // within the 6 characters of the shortest text fields
                _ when p.PropertyType == typeof(short) => (short)v,
                _ when p.PropertyType == typeof(float) => v + 0.25f,
                _ => v,
            };
            p.SetValue(record, value);
        }
        return record;
    }

    /// <summary>
    /// Only public instance properties with a getter and a setter and a primitive, enum or string
    /// type count. Collections and nested objects are left to the list loop.
    /// </summary>
    private static IEnumerable<PropertyInfo> Scalars(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.CanWrite && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)));

    private static void AssertSameScalars(object saved, object loaded, string where)
    {
        // object.Equals on the boxed values means a float must come back exactly equal and an enum
        // as the same enum value.
        foreach (var p in Scalars(saved.GetType()).Where(p => !ComputedByLibrary.Contains(p.Name)))
            Assert.True(Equals(p.GetValue(saved), p.GetValue(loaded)),
                $"{where}.{p.Name}: saved '{p.GetValue(saved)}', loaded '{p.GetValue(loaded)}'");
    }
}
