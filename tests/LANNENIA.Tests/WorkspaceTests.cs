/*
 * Covers WorkspaceService: saving and loading the workspace tree as JSON, and listing, describing,
 * copying, deleting and searching project files. Each test gets a fresh temporary folder, with the
 * config path in a config subfolder of it. MakeFiles creates folders of small files whose content
 * is their own name. Project files are written through RepositoryFactory with the project from
 * GmpProjectTests, so their metadata can be read back.
 */
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Repository;
using LANNENIA.DataAccess.SQLite;
using LANNENIA.Services;

namespace LANNENIA.Tests;

public class WorkspaceTests : IDisposable
{
    private readonly TempWorkFolder _dir = new();
    private string ConfigPath => Path.Combine(_dir.Path, "config", "workspace_config.json");
    private WorkspaceService Service() => new(ConfigPath);
    public void Dispose() => _dir.Dispose();

    private string MakeFiles(string folder, params string[] names)
    {
        var path = Directory.CreateDirectory(Path.Combine(_dir.Path, folder)).FullName;
        foreach (var name in names) File.WriteAllText(Path.Combine(path, name), name);
        return path;
    }

    /// <summary>
    /// File names are sorted so the assertions do not depend on the order of the directory listing.
    /// </summary>
    private static string[] Names(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).Order().ToArray();

    [Fact]
    public void SaveThenLoad_GivesBackTheTree()
    {
        var jobs = new WorkspaceNode { Name = "Jobs", Type = WorkspaceNodeType.Folder, PhysicalPath = _dir.Path };
        var group = new WorkspaceNode { Name = "Clients", Type = WorkspaceNodeType.Group, Children = { jobs } };
        var config = new WorkspaceConfiguration
        {
            RootNodes = { new WorkspaceNode { Name = "Top", Type = WorkspaceNodeType.Root, Children = { group } } },
            LastOpenedNodeId = jobs.Id
        };

        Service().SaveWorkspace(config); // the "config" folder does not exist yet
        var loaded = Service().LoadWorkspace();

        var root = Assert.Single(loaded.RootNodes);
        var lg = Assert.Single(root.Children);
        var lj = Assert.Single(lg.Children);
        Assert.Equal(("Top", WorkspaceNodeType.Root), (root.Name, root.Type));
        // Node ids survive the round trip, which keeps LastOpenedNodeId pointing at the Jobs node
        // after loading.
        Assert.Equal((group.Id, "Clients", WorkspaceNodeType.Group), (lg.Id, lg.Name, lg.Type));
        Assert.Equal((jobs.Id, "Jobs", WorkspaceNodeType.Folder, _dir.Path), (lj.Id, lj.Name, lj.Type, lj.PhysicalPath));
        // The loaded LastSaved matches the value on the configuration object that was saved.
        Assert.Equal((jobs.Id, config.LastSaved), (loaded.LastOpenedNodeId, loaded.LastSaved));
        Assert.Contains("\"Type\": \"Folder\"", File.ReadAllText(ConfigPath)); // enums are stored by name
    }

    [Theory]
    [InlineData(null)]            // no file
    [InlineData("{ \"RootNodes\": [")] // broken JSON
    [InlineData("null")]          // JSON null
    public void Load_OfAMissingOrBrokenFile_GivesTheDefault(string content)
    {
        if (content != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, content);
        }

        // All three cases fall back to the same default with a single root node.
        var root = Assert.Single(Service().LoadWorkspace().RootNodes);

        Assert.Equal(("LANNENIA Workspace", WorkspaceNodeType.Root), (root.Name, root.Type));
    }

    [Fact]
    public void Save_ThatCannotWrite_ThrowsInvalidOperation()
    {
        // A file named blocker sits where the config folder would have to be created, so the save
        // fails and surfaces as InvalidOperationException.
        File.WriteAllText(_dir.File("blocker"), "a file where the folder should be");

        var service = new WorkspaceService(Path.Combine(_dir.File("blocker"), "workspace_config.json"));

        Assert.Throws<InvalidOperationException>(() => service.SaveWorkspace(new WorkspaceConfiguration()));
    }

    [Fact]
    public void GetProjectFiles_ListsProjectFilesDirectlyInTheFolder()
    {
        var folder = MakeFiles("jobs", "a.gmp", "b.min", "notes.txt");
        MakeFiles(Path.Combine("jobs", "sub"), "c.gmp");
        var node = new WorkspaceNode { Type = WorkspaceNodeType.Folder, PhysicalPath = folder };

        // Only .gmp and .min files directly in the folder count, so notes.txt and sub/c.gmp are
        // skipped. ProjectName is the file name without its extension.
        var files = Service().GetProjectFiles(node);

        Assert.Equal(new[] { ("a", Path.Combine(folder, "a.gmp")), ("b", Path.Combine(folder, "b.min")) },
            files.Select(f => (f.ProjectName, f.FilePath)).Order());
    }

    [Fact]
    public void GetProjectFiles_OfARootNodeOrAMissingFolder_IsEmpty()
    {
        var folder = MakeFiles("jobs", "a.gmp");

        // A Root node yields nothing even with a real folder path, and a missing folder yields
        // nothing instead of throwing.
        Assert.Empty(Service().GetProjectFiles(new WorkspaceNode { Type = WorkspaceNodeType.Root, PhysicalPath = folder }));
        Assert.Empty(Service().GetProjectFiles(new WorkspaceNode { Type = WorkspaceNodeType.Folder, PhysicalPath = Path.Combine(folder, "gone") }));
    }

    [Fact]
    public void GetProjectMetadata_ReadsTheFileThroughItsRepository()
    {
        var path = _dir.File("site.gmp");
        RepositoryFactory.CreateFromFile(path).Save(GmpProjectTests.FullProject(), path);

        // ProjectName comes from the file name, and the other expected values come from the
        // project that was saved.
        var info = Service().GetProjectMetadata(path, RepositoryFactory.CreateFromFile(path));

        Assert.False(info.HasMetadataError, info.ErrorMessage);
        Assert.Equal(("site", "CSA-S37-18", 1, "1.0.0", "Self Supporting Lattice"),
            (info.ProjectName, info.Standard, info.TowerCount, info.FileVersion, info.TowerType));
    }

    [Fact]
    public void GetProjectMetadata_OfAnUnreadableFile_FlagsTheError()
    {
        var path = _dir.File("junk.gmp");
        File.WriteAllText(path, "this is not a database file at all");

        // Reading a file that is not a database does not throw: the error is flagged with a
        // message, and the name still comes from the file name.
        var info = Service().GetProjectMetadata(path, RepositoryFactory.CreateFromFile(path));

        Assert.True(info.HasMetadataError);
        Assert.False(string.IsNullOrEmpty(info.ErrorMessage));
        Assert.Equal("junk", info.ProjectName);
    }

    [Fact]
    public void CopyProject_CopiesTheFilesSharingItsName()
    {
        var source = MakeFiles("src", "a.gmp", "a.bak", "b.gmp");
        var dest = MakeFiles("dest");

        // Every file sharing the base name of a.gmp is copied, so a.bak goes along and b.gmp
        // stays. A destination folder that does not exist throws DirectoryNotFoundException.
        Service().CopyProject(new ProjectFileInfo { FilePath = Path.Combine(source, "a.gmp") }, dest);

        Assert.Equal(new[] { "a.bak", "a.gmp" }, Names(dest));
        Assert.Throws<DirectoryNotFoundException>(() =>
            Service().CopyProject(new ProjectFileInfo { FilePath = Path.Combine(source, "a.gmp") }, Path.Combine(dest, "missing")));
    }

    [Fact]
    public void DeleteProject_DeletesTheFilesSharingItsName()
    {
        var folder = MakeFiles("jobs", "a.gmp", "a.bak", "b.gmp");

        // a.gmp and a.bak are removed, and b.gmp stays.
        Service().DeleteProject(new ProjectFileInfo { FilePath = Path.Combine(folder, "a.gmp") });

        Assert.Equal(new[] { "b.gmp" }, Names(folder));
    }

    [Fact]
    public void DeleteProject_OfAListedGmp_LeavesItsPathFreeToSaveAgain()
    {
        var path = _dir.File("mast.gmp");
        RepositoryFactory.CreateFromFile(path).Save(GmpProjectTests.FullProject(), path);
        // The file is first opened for metadata, as a listed project would be. After deleting it,
        // a fresh save at the same path must load back with the new title, not the old project's.
        var listed = Service().GetProjectMetadata(path, RepositoryFactory.CreateFromFile(path));

        Service().DeleteProject(listed);
        var again = GmpProjectTests.FullProject();
        again.Title = "Rebuilt";
        RepositoryFactory.CreateFromFile(path).Save(again, path);

        Assert.Equal("Rebuilt", RepositoryFactory.CreateFromFile(path).Load(path).Title);
    }

    [Fact]
    public void Search_FindsNodesThenProjectFilesByName()
    {
        var folder = MakeFiles("north", "Alpha-7.gmp", "beta.gmp");
        var config = new WorkspaceConfiguration
        {
            RootNodes =
            {
                new WorkspaceNode
                {
                    Name = "Top", Type = WorkspaceNodeType.Root,
                    Children =
                    {
                        new WorkspaceNode { Name = "North Jobs", Type = WorkspaceNodeType.Folder, PhysicalPath = folder },
                        new WorkspaceNode { Name = "alpha clients", Type = WorkspaceNodeType.Group },
                    }
                }
            }
        };
        var repo = new SQLiteProjectRepository();

        // Matching ignores case. The group node is found by its name, then the folder node's files
        // are matched by file name, giving Alpha-7 with its full path, while node hits have a null
        // path. Searching north finds only the node name, not its folder path or files, and a
        // blank query returns nothing.
        var found = Service().Search(config, "ALPHA", repo);

        Assert.Equal(new[] { ("alpha clients", false, (string)null), ("Alpha-7", true, Path.Combine(folder, "Alpha-7.gmp")) },
            found.Select(r => (r.NodeName, r.IsProjectFile, r.ProjectFilePath)));
        Assert.Equal(new[] { "North Jobs" }, Service().Search(config, "north", repo).Select(r => r.NodeName));
        Assert.Empty(Service().Search(config, "  ", repo));
    }
}
