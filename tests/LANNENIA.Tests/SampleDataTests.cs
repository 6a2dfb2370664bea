using LANNENIA.Core.Enums;
using LANNENIA.DataAccess.Repository;
using LANNENIA.Services;

namespace LANNENIA.Tests;

public class SampleDataTests
{
    [Fact]
    public void SampleProject_SavedAsGmp_OpensAgainUnchanged()
    {
        using var dir = new TempWorkFolder();
        var path = dir.File("sample.gmp");
        var sample = new TowerDataService().GetSampleProject();

        RepositoryFactory.CreateFromFile(path).Save(sample, path);
        var loaded = RepositoryFactory.CreateFromFile(path).Load(path);

        Assert.Equal((3, 3, 1), (loaded.Towers[0].PanelGeometries.Count, loaded.Towers[0].Ladders.Count, loaded.Towers[0].Materials.Count));
        // The sample sets only the material code ("SR"); the file stores the code and Load rebuilds the type from it.
        Assert.Equal(MaterialType.SolidRound, loaded.Towers[0].Materials[0].MaterialType);
        sample.Towers[0].Materials[0].MaterialType = MaterialType.SolidRound;
        Same.Project(sample, loaded);
    }
}
