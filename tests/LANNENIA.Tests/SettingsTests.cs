/*
 * Tests the settings reader by writing key and value lines to its fixed file, calling Reload on
 * the shared instance and reading the parsed properties. The constructor records and creates any
 * missing folders above the file. Dispose restores or deletes the file, removes those folders and
 * reloads, so later code sees the settings as they were.
 */
using LANNENIA.Common.Helpers;

namespace LANNENIA.Tests;

[CollectionDefinition(nameof(SettingsTests), DisableParallelization = true)]
public class SettingsCollection { }

/// <summary>
/// LanneniaPaths reads only the fixed LanneniaPaths.EnvFilePath (under CommonApplicationData) and
/// offers Reload() to read it again, so these tests write that file, and put back whatever was there
/// afterwards. They run alone because the singleton is shared with the .min store.
/// </summary>
[Collection(nameof(SettingsTests))]
public class SettingsTests : IDisposable
{
    private static readonly string Env = LanneniaPaths.EnvFilePath;
    private static readonly string Def = LanneniaPaths.DefaultBasePath;
    /// <summary>
    /// A field initializer runs before the constructor creates anything, so Dispose can write back
    /// the exact bytes found.
    /// </summary>
    private readonly byte[] _original = File.Exists(Env) ? File.ReadAllBytes(Env) : null;
    private readonly List<string> _madeFolders = new();

    public SettingsTests()
    {
        // This walks up until it finds an existing folder, recording the deepest one first.
        // Dispose then deletes child before parent, as a non-recursive Directory.Delete only
        // removes empty folders.
        for (var d = Path.GetDirectoryName(Env); !Directory.Exists(d); d = Path.GetDirectoryName(d))
            _madeFolders.Add(d);
        Directory.CreateDirectory(Path.GetDirectoryName(Env));
    }

    public void Dispose()
    {
        if (_original != null) File.WriteAllBytes(Env, _original);
        else File.Delete(Env);
        foreach (var d in _madeFolders) Directory.Delete(d);
        LanneniaPaths.Instance.Reload();
    }

    private static LanneniaPaths Read(params string[] lines)
    {
        // Lines alternate key and value. The file is written and then reread, so the singleton
        // reflects exactly these lines.
        File.WriteAllLines(Env, lines);
        LanneniaPaths.Instance.Reload();
        return LanneniaPaths.Instance;
    }

    [Fact]
    public void Reload_ReadsEveryValueLine()
    {
        var p = Read("ShowPopupDialogs", "False", "ConsiderKa", "1", "TextEditor", " vim ", "LastProjectUnits", "M",
            "LastProjectStandard", "TIA-222-H", "GenerateCsvResults", "2", "UserAntennaDbPath", "/data/ant/",
            "UserAntennaMountDbPath", @"D:\Mounts\", "UserTableHeadersPath", "/data/tables", "UseUserTableHeaders", "1",
            "TxLineDbPath", "/data/tx//", "GuyDbPath", "/data/guy");

        Assert.True(p.IsLoaded, p.LoadError);
        // Values are trimmed, so " vim " is read as vim.
        Assert.Equal((false, 1, "vim", "M", "TIA-222-H", 2), (p.ShowPopupDialogs, p.ConsiderKa, p.TextEditor, p.LastProjectUnits, p.LastProjectStandard, p.GenerateCsvResults));
        // Trailing separators are dropped, both / and \, including a doubled one as in /data/tx//.
        Assert.Equal(("/data/ant", @"D:\Mounts", "/data/tables", 1, "/data/tx", "/data/guy"),
            (p.UserAntennaDbPath, p.UserAntennaMountDbPath, p.UserTableHeadersPath, p.UseUserTableHeaders, p.TxLineDbPath, p.GuyDbPath));
        Assert.Equal(Path.Combine("/data/tx", "TxlineM.db"), p.TxLineMetricDbFile);
        // The user antenna folder is searched before the default AntennasDB folder.
        Assert.Equal(new[] { "/data/ant", Path.Combine(Def, "AntennasDB") }, p.AntennaSearchPaths);
    }

    [Fact]
    public void Reload_KeepsTheDefaultForBlankUnparsableOrMissingLines()
    {
        Read(Enumerable.Repeat("x", 24).ToArray()); // first set non-defaults everywhere

        // Unparsable "yes" and "one", blank text and a key with no value line all fall back to
        // defaults rather than keeping the values read just before.
        var p = Read("ShowPopupDialogs", "yes", "ConsiderKa", "one", "TextEditor", "   ", "LastProjectUnits");

        Assert.True(p.IsLoaded, p.LoadError);
        Assert.Equal((true, 0, "notepad.exe", "I", "", 0), (p.ShowPopupDialogs, p.ConsiderKa, p.TextEditor, p.LastProjectUnits, p.LastProjectStandard, p.GenerateCsvResults));
        Assert.Equal((Path.Combine(Def, "UserAntennasDB"), Path.Combine(Def, "UserAntennaMountsDB"), Def, 0, Def, Def),
            (p.UserAntennaDbPath, p.UserAntennaMountDbPath, p.UserTableHeadersPath, p.UseUserTableHeaders, p.TxLineDbPath, p.GuyDbPath));
    }

    [Fact]
    public void Reload_WithoutTheFile_ReportsItNotLoaded()
    {
        Read("ShowPopupDialogs", "true");
        File.Delete(Env);

        // An earlier successful read does not keep IsLoaded true once the file is gone.
        LanneniaPaths.Instance.Reload();

        Assert.False(LanneniaPaths.Instance.IsLoaded);
        Assert.Contains(Env, LanneniaPaths.Instance.LoadError);
    }
}
