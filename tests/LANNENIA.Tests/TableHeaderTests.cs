/*
 * Checks that a table header file parses into table definitions and that TableLayoutRepository
 * picks the right variant of a table. Each test writes the text into its own temporary folder and
 * parses it. It then inspects the definitions or asks the repository for a table by TableId,
 * standard and tower type.
 */
using System.Globalization;
using LANNENIA.DataAccess.Headers;
using LANNENIA.DataAccess.Headers.Parser;
using LANNENIA.DataAccess.Repository;

namespace LANNENIA.Tests;

public class TableHeaderTests : IDisposable
{
    // A whole table header file: a comment, the standards and tower types it serves, two tables.
    private const string Example = """
        // comment lines start with //
        ~TIA-222-H,CSA-S37-18;Lattice_SelfSupporting
        Panel Geometry
        2,4,0,TableId_Panel
        {\b}/mv Elevation,/mh Face Width,,/mv Type
        ,Bottom,Top,
        ft;m,ft;m,ft;m,
        \qc,\qr,\qr,\ql
        0.00,0.000,0.000,
        0.00,0.000,0.000,
        0;2000,0;100,0;100,[A,V,X,XS]
        0;600,0;30,0;30,
        0.3048,0.3048,0.3048,
        /@ Elevations are measured from the base.
        /@ Face widths are leg centre to leg centre.

        Mat Legs
        1,2,0,TableId_MatLeg
        Elevation,Material
        ft;m,
        \qr,\ql
        0.00,0
        0.00,0
        """;

    // Four variants of one table, the generic one first, plus a definition without a TableId.
    private const string Variants = """
        Generic
        1,1,0,T
        A
        ft;m
        \ql
        0
        0

        ~STD-1;Lattice_Guyed
        Both
        1,1,0,T
        A
        ft;m
        \ql
        0
        0

        ~STD-1
        StandardOnly
        1,1,0,T
        A
        ft;m
        \ql
        0
        0

        ~;Monopole
        TowerTypeOnly
        1,1,0,T
        A
        ft;m
        \ql
        0
        0

        No Id
        1,1,0
        A
        ft;m
        \ql
        0
        0
        """;

    /// <summary>
    /// Each test instance gets its own folder, so the fixed file name tables.tbl never collides
    /// between tests.
    /// </summary>
    private readonly TempWorkFolder _dir = new();
    public void Dispose() => _dir.Dispose();

    private List<TableDefinition> Parse(string text)
    {
        var path = _dir.File("tables.tbl");
        File.WriteAllText(path, text);
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // ranges and factors use the current culture
        return new TableFileParser().Parse(path);
    }

    [Fact]
    public void Parse_ReadsEveryPartOfADefinition()
    {
        var tables = Parse(Example);

        Assert.Equal(new[] { "TableId_Panel", "TableId_MatLeg" }, tables.Select(t => t.TableId));
        var p = tables[0];
        Assert.Equal(("Panel Geometry", 2, 4), (p.Title, p.HeaderRows, p.HeaderColumns));
        Assert.Equal(new[] { "TIA-222-H", "CSA-S37-18" }, p.Standards);
        Assert.Equal(new[] { "Lattice_SelfSupporting" }, p.TowerTypes);
        // The grid is two rows of four cells, read row by row. /mv makes Elevation and Type span
        // both rows and /mh makes Face Width span two columns, so the cells they cover come back
        // null. The {\b} marker is not kept in the text.
        Assert.Equal(new[] { ("Elevation", 2, 1), ("Face Width", 1, 2), (null, 1, 1), ("Type", 2, 1), (null, 1, 1), ("Bottom", 1, 1), ("Top", 1, 1), (null, 1, 1) },
            p.HeaderGrid.Cast<HeaderCell>().Select(c => (c.Text, c.RowSpan, c.ColSpan)));
        // Each column gets its units from ft;m, imperial first then metric, and its alignment from
        // \qc, \qr or \ql. It then takes the imperial and metric formats, the imperial and metric
        // min;max ranges, and the factor. The text column with empty fields gets an empty imperial
        // unit, a null metric unit and null bounds.
        Assert.Equal(new (string, string, Alignment, string, string, decimal?, decimal?, decimal?, decimal?, decimal?)[]
            {
                ("ft", "m", Alignment.Center, "0.00", "0.00", 0m, 2000m, 0m, 600m, 0.3048m),
                ("ft", "m", Alignment.Right, "0.000", "0.000", 0m, 100m, 0m, 30m, 0.3048m),
                ("ft", "m", Alignment.Right, "0.000", "0.000", 0m, 100m, 0m, 30m, 0.3048m),
                ("", null, Alignment.Left, "", "", null, null, null, null, null),
            },
            p.Columns.Select(c => (c.Units.Imperial, c.Units.Metric, c.Alignment, c.FormatImperial.Pattern, c.FormatMetric.Pattern,
                c.MinImperial, c.MaxImperial, c.MinMetric, c.MaxMetric, c.ConversionFactor)));
        // The bracketed list in the imperial range line becomes the column's allowed values.
        Assert.Equal(new[] { "A", "V", "X", "XS" }, p.Columns[3].AllowedValues);
        // Footer lines lose their /@ marker and the space after it.
        Assert.Equal(new[] { "Elevations are measured from the base.", "Face widths are leg centre to leg centre." }, p.Footers);

        var m = tables[1];
        // Without a ~ line both lists are empty, which lets Mat Legs fit any standard and tower
        // type, as the repository test relies on.
        Assert.Equal(("Mat Legs", 0, 0), (m.Title, m.Standards.Count, m.TowerTypes.Count));
        Assert.Equal(new[] { "Elevation", "Material" }, m.HeaderGrid.Cast<HeaderCell>().Select(c => c.Text));
        Assert.All(m.Columns, c => Assert.Null(c.MinImperial ?? c.MaxMetric ?? c.ConversionFactor));
        Assert.Empty(m.Footers);
    }

    [Fact]
    public void Repository_ListsKeysByTitle_AndFindsAFittingVariant()
    {
        var repo = new TableLayoutRepository(Parse(Example));

        // Keys come back sorted by title, not in file order.
        Assert.Equal(new[] { ("TableId_MatLeg", "Mat Legs"), ("TableId_Panel", "Panel Geometry") },
            repo.GetTableKeys().Select(k => (k.Id, k.Title)));
        Assert.Equal("Panel Geometry", repo.GetTable("TableId_Panel", "tia-222-h", "lattice_selfsupporting").Title);
        Assert.Equal("Mat Legs", repo.GetTable("TableId_MatLeg", "anything", "Monopole").Title);
    }

    /// <summary>
    /// STD-1 with Monopole fits both StandardOnly and TowerTypeOnly, and StandardOnly wins, so a
    /// standard match outranks a tower type match. STD-9 with Lattice_Guyed fails Both on the
    /// standard and falls back to Generic.
    /// </summary>
    [Theory]
    [InlineData("std-1", "LATTICE_GUYED", "Both")]          // both lists match, ahead of the generic one earlier in the file
    [InlineData("STD-1", "Monopole", "StandardOnly")]
    [InlineData("STD-9", "Monopole", "TowerTypeOnly")]
    [InlineData("STD-9", "Lattice_Guyed", "Generic")]
    public void GetTable_FallsBackFromSpecificToGeneric(string standard, string towerType, string expectedTitle)
    {
        var repo = new TableLayoutRepository(Parse(Variants));

        Assert.Equal("T", Assert.Single(repo.GetTableKeys()).Id); // the definition without a TableId is dropped
        Assert.Equal(expectedTitle, repo.GetTable("T", standard, towerType).Title);
    }

    [Fact]
    public void GetTable_OfAnUnknownIdOrWithNoFit_Throws()
    {
        var repo = new TableLayoutRepository(Parse(Example));

        // An unknown id and a known id with no fitting variant throw different exceptions. Panel
        // Geometry lists only Lattice_SelfSupporting, so Monopole fails it even though the
        // standard matches.
        Assert.Throws<KeyNotFoundException>(() => repo.GetTable("TableId_None", "TIA-222-H", "Monopole"));
        Assert.Throws<InvalidOperationException>(() => repo.GetTable("TableId_Panel", "tia-222-h", "Monopole"));
    }
}
