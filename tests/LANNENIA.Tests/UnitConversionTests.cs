/*
 * Parses a one-table header with three numeric columns and one text column and fetches it through
 * TableLayoutRepository. It then converts two grid rows from imperial to metric and back with
 * UnitConversionService. The culture switched for parsing and conversion is restored, and the temp
 * file deleted, in the finally block.
 */
using System.Globalization;
using LANNENIA.Core.Enums;
using LANNENIA.DataAccess.Headers.Parser;
using LANNENIA.DataAccess.Repository;
using LANNENIA.Services;
using LANNENIA.Services.UnitConversion;

namespace LANNENIA.Tests;

public class UnitConversionTests
{
    // Elevation ft;m and Width in;mm carry factors, Count has none, Type is a text column.
    private const string Header = """
        ~TIA-222-H;Lattice_SelfSupporting
        Ladders
        1,4,0,TableId_Ladder
        Elevation,Width,Count,Type
        ft;m,in;mm,,
        \qr,\qr,\qr,\ql
        0.00,0.00,0,
        0.000,0.0,0,
        0;2000,0;100,1;50,
        0;600,0;2540,1;50,
        0.3048,25.4,,
        """;

    [Fact]
    public void Rows_go_imperial_to_metric_and_back()
    {
        var culture = CultureInfo.CurrentCulture;
        var file = Path.GetTempFileName();
        try
        {
            // The parser and the row read numbers in the current culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            File.WriteAllText(file, Header);
            var table = new TableLayoutRepository(new TableFileParser().Parse(file))
                .GetTable("TableId_Ladder", "TIA-222-H", "Lattice_SelfSupporting");

            // Cells typed as in the grid: numbers become floats, other text stays text.
            var first = new SpreadsheetRow { [0] = "100", [1] = "see note", [2] = "3", [3] = "LDF5-50A" };
            var second = new SpreadsheetRow { [0] = "50", [1] = "18", [2] = "2" };
            var rows = new[] { first, second };
            var service = new UnitConversionService();

            // Columns with a factor are multiplied by it: 100 ft × 0.3048 = 30.48 m and 18 in ×
            // 25.4 = 457.2 mm. Count has no factor, so 3 only turns from text into a float, and
            // text that is not a number is left as it is.
            service.ConvertViewModels(rows, table, UnitSystem.Imperial, UnitSystem.Metric);
            Assert.Equal(30.48f, (float)first[0], 3);
            Assert.Equal("see note", first[1]);
            Assert.Equal(3f, first[2]);
            Assert.Equal("LDF5-50A", first[3]);
            Assert.Equal(15.24f, (float)second[0], 3);
            Assert.Equal(457.2f, (float)second[1], 2);
            Assert.Equal(2f, second[2]);
            // A cell never set reads as null and stays null.
            Assert.Null(second[3]);

            // The reverse direction undoes the factor, so 30.48 / 0.3048 gives 100 again.
            service.ConvertViewModels(rows, table, UnitSystem.Metric, UnitSystem.Imperial);
            Assert.Equal(100f, (float)first[0], 3);
            Assert.Equal("see note", first[1]);
            Assert.Equal(3f, first[2]);
            Assert.Equal(50f, (float)second[0], 3);
            Assert.Equal(18f, (float)second[1], 3);
            Assert.Equal(2f, second[2]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            File.Delete(file);
        }
    }
}
