using System.Collections;

namespace LANNENIA.Tests;

/// <summary>A fresh folder under the temp path, removed on Dispose.</summary>
internal sealed class TempWorkFolder : IDisposable
{
    public string Path { get; } = Directory.CreateDirectory(
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lannenia-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        try { Directory.Delete(Path, recursive: true); } catch (IOException) { }
    }
}

internal static class Same
{
    /// <summary>Every string, enum and primitive property of the two objects is equal.</summary>
    public static void Scalars(object expected, object actual)
    {
        foreach (var p in expected.GetType().GetProperties()
                     .Where(p => p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)))
            Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)),
                $"{expected.GetType().Name}.{p.Name}: expected {p.GetValue(expected)}, got {p.GetValue(actual)}");
    }

    /// <summary>Project fields, then each tower's fields and the rows of every list the tower holds.</summary>
    public static void Project(Core.Models.Project expected, Core.Models.Project actual)
    {
        Scalars(expected, actual);
        Assert.Equal(expected.Towers.Count, actual.Towers.Count);
        foreach (var (e, a) in expected.Towers.Zip(actual.Towers))
        {
            Scalars(e, a);
            foreach (var list in e.GetType().GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
            {
                var (el, al) = ((IList)list.GetValue(e), (IList)list.GetValue(a));
                Assert.True(el.Count == al.Count, $"Tower.{list.Name}: expected {el.Count} rows, got {al.Count}");
                for (int i = 0; i < el.Count; i++) Scalars(el[i], al[i]);
            }
        }
    }
}
