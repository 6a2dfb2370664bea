/*
 * Exercises the SQLite .gmp project store through RepositoryFactory, which picks a store by file
 * extension. Each test writes and reads real files in a temporary folder that Dispose removes. The
 * cases cover a full round trip compared with Same.Project, overwriting an existing file, a save
 * that throws, the metadata summary, validity checks and creating an empty project file.
 */
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Binary;
using LANNENIA.DataAccess.Repository;
using LANNENIA.DataAccess.SQLite;
using Microsoft.Data.Sqlite;

namespace LANNENIA.Tests;

public class GmpProjectTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder and the fixed name
    /// p.gmp never collides.
    /// </summary>
    private readonly TempWorkFolder _dir = new();
    public void Dispose() => _dir.Dispose();

    /// <summary>A project whose tower holds one row in each of the seven lists a .gmp file stores.</summary>
    internal static Project FullProject() => new()
    {
        Name = "N-17", Title = "Hill Site", Standard = StandardType.CSA_S37_18, Units = UnitSystem.Metric,
        Location = "Ridge", Owner = "Owner Co", Fabricator = "Fab", Installer = "Inst", Client = "Client", Comment = "c",
        Towers =
        {
            new Tower
            {
                // TowerType is held as an int on the tower, hence the cast from the enum.
                TowerType = (int)TowerType.Lattice_SelfSupporting,
                Materials = { new Material { ID = 7, MaterialTypeCode = "L", MaterialType = MaterialType.Angle, Width = 3, Height = 3.5f, Orientation = 45, WebThickness = 0.25f, FlangeThickness = 0.3f, CornerRadius = 0.1f } },
                MaterialProperties = { new MaterialProperty { MaterialID = 7, ElasticModulus = 29000, UnitWeight = 490, Fu = 65, Fy = 50, ThermalCoeff = 6.5e-6f } },
                PanelGeometries = { new PanelGeometry { Type = PanelType.XS, NumberLegs = 4, SubDivide = 2, ElevationBottom = 0, ElevationTop = 20, FaceWidthBottom = 16, FaceWidthTop = 14, PanelHeight = 10 } },
                MastMaterials = { new MastMaterial { ElevationBottom = 0, ElevationTop = 20, MaterialLegsID = 7, MaterialDiagonalID = 8, MaterialHorizontalID = 9, MaterialInternalBracingID = 10, MaterialSubDiagonalID = 11, MaterialSubHorizontalID = 12, MaterialGussetID = 13 } },
                Ladders = { new Ladder { ElevationBottom = 1, ElevationTop = 19, Width = 1.5f, Step = 1.25f, DistanceBottom = 6, AzimuthBottom = 120, DistanceTop = 5, AzimuthTop = 121, Orientation = 90, MaterialRungID = 21, MaterialRailID = 22, MaterialSafetyRailID = 23 } },
                Txlines = { new TxLine { Type = "LDF4-50A", ElevationBottom = 2, ElevationTop = 18, Count = 6, DistanceBottom = 4, AzimuthBottom = 240, DistanceTop = 3.5f, AzimuthTop = 241, Orientation = 10, SpacingCC = 0.75f } },
                DiscreteApps = { new DiscreteApp { Elevation = 15, Length = 4, LocationAzimuth = 30, LocationDistance = 2.5f, OrientationHorizontal = 5, OrientationVertical = 6, OrientationRoll = 7, Ka = 0.8f, GroupID = 3, MaterialIDString = "7" } },
            }
        }
    };

    [Theory]
    [InlineData("p.gmp", typeof(SQLiteProjectRepository))]
    [InlineData("P.GMP", typeof(SQLiteProjectRepository))]
    [InlineData("p.min", typeof(BinaryLodRepository))]
    [InlineData("p.txt", null)]
    [InlineData("p", null)]
    public void CreateFromFile_PicksTheStoreByExtension(string name, Type expected)
    {
        // A null expected type marks an extension no store handles. The upper-case .GMP row shows
        // the match ignores case.
        if (expected == null)
            Assert.Throws<NotSupportedException>(() => RepositoryFactory.CreateFromFile(name));
        else
            Assert.IsType(expected, RepositoryFactory.CreateFromFile(name));
    }

    [Fact]
    public void Save_ThenLoad_GivesBackEveryStoredField()
    {
        var path = _dir.File("p.gmp");
        var project = FullProject();

        RepositoryFactory.CreateFromFile(path).Save(project, path);
        var loaded = RepositoryFactory.CreateFromFile(path).Load(path);

        // FullProject never sets UnitsCode, yet "M" comes back alongside Metric.
        Assert.Equal(("M", UnitSystem.Metric), (loaded.UnitsCode, loaded.Units));
        Same.Project(project, loaded);
    }

    [Fact]
    public void Save_OverAnExistingFile_ReplacesItsRows()
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        var first = FullProject();
        // The first save holds two towers, one with a ladder. A save that only added rows would
        // leave the extra tower or stray rows behind.
        first.Towers.Add(new Tower { TowerType = 1, Ladders = { new Ladder { Width = 2 } } });
        repo.Save(first, path);

        var second = new Project { Title = "Second", Standard = StandardType.TIA_222_H, Towers = { new Tower { TowerType = 3 } } };
        repo.Save(second, path);

        Same.Project(second, repo.Load(path));
    }

    [Fact]
    public void Save_ThatFails_LeavesThePreviousContents()
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        var saved = FullProject();
        repo.Save(saved, path);

        var broken = FullProject();
        broken.Title = "Broken";
        // The duplicate makes the save throw. The load below must still match the first save,
        // title included, so nothing of the broken project is kept.
        broken.Towers[0].Materials.Add(new Material { ID = 7 }); // Material.ID is the table's primary key

        Assert.Throws<SqliteException>(() => repo.Save(broken, path));
        Same.Project(saved, repo.Load(path));
    }

    [Fact]
    public void GetMetadata_ReadsTheSummaryWithoutTheTowers()
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        repo.Save(FullProject(), path);

        var meta = repo.GetMetadata(path);

        // TowerCount is 1 because FullProject has one tower. The standard comes back as text, and
        // the version text is set by the store, not the project.
        Assert.Equal(("Hill Site", "CSA-S37-18", 1, "1.0.0"), (meta.Title, meta.Standard, meta.TowerCount, meta.FileVersion));
        Assert.Equal(DateTimeKind.Local, meta.LastModified.Kind); // stored as UTC, handed back as local time
        // A five-minute window either side of now ties the time to this save without needing exact
        // clock values.
        Assert.InRange(meta.LastModified, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
    }

    [Theory]
    [InlineData("missing", typeof(FileNotFoundException))]
    [InlineData("new", typeof(InvalidDataException))]
    public void GetMetadata_WithoutAProject_Throws(string kind, Type expected)
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        // A missing file gives FileNotFoundException. A file made by CreateNew, which has no
        // project row, gives InvalidDataException.
        if (kind == "new") repo.CreateNew(path);

        Assert.Throws(expected, () => repo.GetMetadata(path));
    }

    [Theory]
    [InlineData("saved", true)]
    [InlineData("new", true)]
    [InlineData("text", false)]
    [InlineData("missing", false)]
    public void IsValidProjectFile_NeedsADatabaseWithAProjectTable(string kind, bool expected)
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        if (kind == "saved") repo.Save(FullProject(), path);
        if (kind == "new") repo.CreateNew(path);
        // Plain text at a .gmp path is not a database, so it is rejected even though the extension
        // fits.
        if (kind == "text") File.WriteAllText(path, "not a database, just some text");

        Assert.Equal(expected, repo.IsValidProjectFile(path));
        Assert.Equal(kind != "missing", File.Exists(path)); // checking a missing path leaves no file behind
    }

    [Fact]
    public void CreateNew_MakesAnEmptyProjectFileInPlaceOfAnExistingOne()
    {
        var path = _dir.File("p.gmp");
        var repo = RepositoryFactory.CreateFromFile(path);
        // Before any write the path does not exist. The text written next is a non-database file
        // that CreateNew must replace.
        Assert.False(repo.Exists(path));
        File.WriteAllText(path, "an old file");

        repo.CreateNew(path);

        Assert.True(repo.Exists(path));
        Assert.True(repo.IsValidProjectFile(path));
        Assert.Throws<InvalidDataException>(() => repo.Load(path)); // no project row yet
        // Saving into the freshly created file fills it, and its one tower comes back.
        repo.Save(FullProject(), path);
        Assert.Single(repo.Load(path).Towers);
    }
}
