/*
 * Builds a small binary tx-line catalogue in a temporary folder and checks that TxLineRepository
 * reads its header flag and records. It also checks that TxLineValidation.FindTxLineType resolves
 * a typed name against the loaded list. Record and WriteCatalogue lay out the bytes, and Catalogue
 * loads them for the lookup theory.
 */
using System.Text;
using LANNENIA.Common.Helpers.TxLineDB;

namespace LANNENIA.Tests;

public class TxLineTests : IDisposable
{
    private readonly TempWorkFolder _dir = new();
    public void Dispose() => _dir.Dispose();

    /// <summary>One 40-byte record of a tx-line catalogue file.</summary>
    private static byte[] Record(string type, float size, float dv, float dh, float weight, int shape, string name)
    {
        // The fields fill 32 bytes: 2 for the type, 4 each for the four floats and the int shape,
        // and 10 for the name. The last 8 bytes stay zero.
        var bytes = new byte[40];
        using var w = new BinaryWriter(new MemoryStream(bytes));
        w.Write(Encoding.ASCII.GetBytes(type.PadRight(2)));
        w.Write(size); w.Write(dv); w.Write(dh); w.Write(weight); w.Write(shape);
        w.Write(Encoding.ASCII.GetBytes(name.PadRight(10)));
        return bytes;
    }

    /// <summary>A catalogue file: header block (modifiedByUser = 7), five records, then 20 stray bytes.</summary>
    private string WriteCatalogue()
    {
        var header = new byte[40];
        BitConverter.GetBytes(7).CopyTo(header, 0);
        var path = _dir.File("TxlineI.db");
        // The 20 trailing bytes are shorter than a record, so loading must stop after five
        // records, as the first test asserts.
        File.WriteAllBytes(path, header
            .Concat(Record("CZ", 400, 1, 2, 3, 0, "CZ400"))
            .Concat(Record("CZ", 600, 3, 4, 5, 1, "CZ600"))
            .Concat(Record("LD", 4, 1.2f, 1.3f, 0.1f, 0, "LDF4-50A"))
            .Concat(Record("AV", 5, 1.5f, 1.6f, 0.2f, 1, "AVA5-50"))
            .Concat(Record("AV", 5, 1.7f, 1.8f, 0.3f, 1, "AVA5-50FX"))
            .Concat(new byte[20]).ToArray());
        return path;
    }

    private List<TxLineDBModel> Catalogue() => new TxLineRepository().LoadTxLines(WriteCatalogue(), out _);

    [Fact]
    public void LoadTxLines_ReadsEachFullRecord()
    {
        var lines = new TxLineRepository().LoadTxLines(WriteCatalogue(), out int modifiedByUser);

        Assert.Equal(7, modifiedByUser);
        Assert.Equal(new[] { "CZ400", "CZ600", "LDF4-50A", "AVA5-50", "AVA5-50FX" }, lines.Select(l => l.Name));
        var l = lines[2];
        Assert.Equal(("LD", 4f, 1.2f, 1.3f, 0.1f, 0), (l.TypeName, l.TypeSize, l.DV, l.DH, l.Weight, l.Shape));
    }

    [Fact]
    public void LoadTxLines_OfAnEmptyOrMissingFile()
    {
        var empty = _dir.File("empty.db");
        File.WriteAllBytes(empty, []);

        // An empty file yields no records and a zero flag instead of throwing.
        Assert.Empty(new TxLineRepository().LoadTxLines(empty, out int flag));
        Assert.Equal(0, flag);
        Assert.Throws<FileNotFoundException>(() => new TxLineRepository().LoadTxLines(_dir.File("missing.db"), out _));
    }

    [Theory]
    [InlineData("ava5-50", "AVA5-50", 1.5f, 1.6f, 0.2f)]   // exact name, ignoring case (its prefix alone would be ambiguous)
    [InlineData("LDF4", "LDF4-50A", 1.2f, 1.3f, 0.1f)]     // the only name with that hyphen prefix
    [InlineData("CZ500", "CZ500", 2f, 3f, 4f)]             // type CZ, size 500: halfway between 400 and 600
    [InlineData("AVA5-5", null, 0f, 0f, 0f)]               // two names fit the prefix
    [InlineData("CZ700", null, 0f, 0f, 0f)]                // beyond the largest CZ size
    public void FindTxLineType_ByNamePrefixOrInterpolatedSize(string input, string expectedName, float dv, float dh, float weight)
    {
        // For CZ500 the lookup reads type CZ and size 500, halfway between CZ400 and CZ600, so
        // each value is averaged: DV (1+3)/2 = 2, DH (2+4)/2 = 3, weight (3+5)/2 = 4. The result
        // carries the typed name.
        var found = TxLineValidation.FindTxLineType(input, Catalogue());

        if (expectedName == null)
            Assert.Null(found);
        else
            Assert.Equal((expectedName, dv, dh, weight), (found.Name, found.DV, found.DH, found.Weight));
    }
}
