/*
 * Reads a text file of table definitions and returns one TableDefinition per block. Parse trims
 * every line and drops those starting with "//", then moves one shared index through each block in
 * a fixed order: an optional "~" standards line, the title, the meta line, the header grid rows,
 * units, alignment, imperial and metric formats, an optional three-line range block, and "/@"
 * footnotes. The meta line must be parsed first because it sizes HeaderGrid and creates the
 * ColumnDefinition list that every later per-column parser indexes into. A block ends at a blank
 * line or after its run of footnotes.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace LANNENIA.DataAccess.Headers.Parser;

public sealed class TableFileParser
{
    public List<TableDefinition> Parse(string filePath)
    {
        // Comment lines are removed before any indexing, so they never take one of the fixed
        // positional slots, even inside a header grid.
        var lines = File
            .ReadAllLines(filePath)
            .Select(l => l.Trim())
            .Where(l => !l.StartsWith("//"))
            .ToArray();

        var result = new List<TableDefinition>();

        int i = 0;

        while (i < lines.Length)
        {
            // Skip empty lines
            if (string.IsNullOrWhiteSpace(lines[i]))
            {
                i++;
                continue;
            }

            var table = new TableDefinition();

            // Optional standard/towertype line (start with '~')
            if (lines[i].Trim().StartsWith("~"))
            {
                // The index moves forward only when the optional "~" line is present, so the title
                // is always the next line either way.
                ParseStandardsAndTowerTypes(lines[i].Trim(), table);
                i++;
            }


            // Mandatory: title
            table.Title = lines[i];
            // The title and meta lines are read by position without a length check, so a block
            // that ends early makes the array index throw.
            i++;

            // Mandatory: meta line
            ParseMetaLine(lines[i], table);
            // ParseHeaderGrid then consumes exactly HeaderRows lines and moves i forward itself
            // through its ref parameter.
            i++;

            // Header grid
            ParseHeaderGrid(lines, ref i, table);

            // Units, Alignment, Formats
            ParseUnits(lines[i], table);
            i++;

            ParseAlignment(lines[i], table);
            i++;

            // Formats take two consecutive lines, imperial first and metric second.
            ParseFormats(lines[i], lines[i + 1], table);
            i += 2;

            // Range lines
            if (i < lines.Length &&
                !string.IsNullOrWhiteSpace(lines[i]) &&
                !lines[i].StartsWith("/@") &&
                i + 2 < lines.Length)
            {
                // The range block is read only if the next line is non-blank, is not a footnote,
                // and two more lines follow it; with fewer lines left, those lines fall through to
                // the skip loop below.
                ParseRangesAndConversions(lines[i], lines[i + 1], lines[i + 2], table);
                i += 3;
            }

            // Skip remaining definition lines up to the footnotes
            while (i < lines.Length &&
                   !string.IsNullOrWhiteSpace(lines[i]) &&
                   !lines[i].StartsWith("/@"))
            {
                // Any extra definition lines are passed over until a blank line or the first
                // footnote.
                i++;
            }

            // Footnotes
            while (i < lines.Length && lines[i].StartsWith("/@"))
            {
                // Substring(2) drops the "/@" marker, so "/@ Values in kips" is stored as "Values
                // in kips".
                table.Footers.Add(lines[i].Substring(2).Trim());
                i++;
            }

            // A table is added even when it has no footnotes.
            result.Add(table);
        }

        return result;
    }

    /// <summary>
    /// Expects "~std1,std2;type1,type2". Replace removes every '~' in the line, not only the
    /// leading one. Empty entries are dropped, so "~;LATTICE" gives empty Standards (treated as
    /// "any" by TableLayoutRepository) and TowerTypes ["LATTICE"].
    /// </summary>
    private void ParseStandardsAndTowerTypes(string line, TableDefinition table)
    {
        var l = line;
        if (string.IsNullOrWhiteSpace(l))
            return;

        if (l.StartsWith("~"))
            l = l.Replace("~", "").Trim();

        var parts = l.Split(';');

        // Standards
        table.Standards = parts[0]
            .Split(',')
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .ToList();

        // Tower Types (optional)
        if (parts.Length > 1)
        {
            table.TowerTypes = parts[1]
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }
    }

    /// <summary>
    /// For example, "3,5,0,T12" gives 3 header rows, 5 columns, Dummy 0 and TableId "T12".
    /// int.Parse throws FormatException on a non-numeric field. Without a fourth field, TableId
    /// stays null and TableLayoutRepository ignores the table.
    /// </summary>
    private void ParseMetaLine(string line, TableDefinition table)
    {
        var parts = line.Split(',');
        table.HeaderRows = int.Parse(parts[0]);
        table.HeaderColumns = int.Parse(parts[1]);
        table.Dummy = int.Parse(parts[2]);

        if (parts.Length > 3)
            table.TableId = parts[3].Trim();

        // The grid and the column list are both sized from HeaderColumns; units, alignment and
        // format parsing later loop over Columns.Count and index their split lines to match.
        table.HeaderGrid = new HeaderCell[table.HeaderRows, table.HeaderColumns];

        for (int c = 0; c < table.HeaderColumns; c++)
            table.Columns.Add(new ColumnDefinition());
    }

    private void ParseHeaderGrid(string[] lines, ref int index, TableDefinition table)
    {
        for (int r = 0; r < table.HeaderRows; r++)
        {
            // STRIP formatting codes ANYWHERE on the line: {...}
            lines[index] = Regex.Replace(lines[index], @"\{.*?\}", "");
            // The lazy {...} match removes each formatting code on its own, so "{b}A{i}" becomes
            // "A". The stripped text is written back into the caller's lines array. Cells are
            // split on plain commas, so header text cannot contain a comma.
            var cells = lines[index].Split(',');

            for (int c = 0; c < table.HeaderColumns; c++)
            {
                if (table.HeaderGrid[r, c] != null)
                    continue;

                var raw = cells[c].Trim();
                var cell = new HeaderCell();

                // Vertical merge
                if (raw.StartsWith("/mv"))
                {
                    // The span is fixed at 2. The covered cell in the next row or column is still
                    // parsed as its own HeaderCell from its own text.
                    cell.RowSpan = 2;
                    cell.Text = ExtractText(raw);
                }
                // Horizontal merge
                else if (raw.StartsWith("/mh"))
                {
                    cell.ColSpan = 2;
                    cell.Text = ExtractText(raw);
                }
                // Normal cell
                else
                {
                    cell.Text = ExtractText(raw);
                }

                table.HeaderGrid[r, c] = cell;
            }

            index++;
        }
    }

    private int CountVerticalSpan(string[] lines, int startRow, int col)
    {
        int span = 1;

        for (int r = startRow + 1; r < lines.Length; r++)
        {
            var cell = lines[r].Split(',')[col].Trim();
            if (!cell.StartsWith("/mv"))
                break;

            span++;
        }

        return span;
    }

    private int CountHorizontalSpan(string[] cells, int startCol)
    {
        int span = 1;

        for (int c = startCol + 1; c < cells.Length; c++)
        {
            if (!cells[c].Trim().StartsWith("/mh"))
                break;

            span++;
        }

        return span;
    }

    /// <summary>
    /// Markers are removed wherever they appear; a cell holding only "/mv" or "/mh" ends up with
    /// null Text.
    /// </summary>
    private string? ExtractText(string raw)
    {
        var cleaned = raw
            .Replace("/mv", "")
            .Replace("/mh", "")
            .Trim();

        return cleaned.Length == 0 ? null : cleaned;
    }

    /// <summary>
    /// Each comma field is "imperial;metric". For example, "ft;m" sets Imperial "ft" and Metric
    /// "m", while "ft" alone leaves Metric null because ElementAtOrDefault returns null for the
    /// missing part.
    /// </summary>
    private void ParseUnits(string line, TableDefinition table)
    {
        var units = line.Split(',');

        for (int c = 0; c < table.Columns.Count; c++)
        {
            var parts = units[c].Split(';');

            table.Columns[c].Units.Imperial = parts.ElementAtOrDefault(0)?.Trim();
            table.Columns[c].Units.Metric = parts.ElementAtOrDefault(1)?.Trim();
        }
    }

    /// <summary>
    /// "\qr" maps to Right and "\qc" to Center; anything else, including an empty field, maps to
    /// Left.
    /// </summary>
    private void ParseAlignment(string line, TableDefinition table)
    {
        var parts = line.Split(',');

        for (int i = 0; i < table.Columns.Count; i++)
        {
            var t = table.Columns[i];
            t.Alignment = parts[i].Trim() switch
            {
                @"\qr" => Alignment.Right,
                @"\qc" => Alignment.Center,
                _ => Alignment.Left,
            };
        }
    }

    /// <summary>
    /// Patterns are stored as given after trimming; an empty field becomes an empty string, not
    /// null.
    /// </summary>
    private void ParseFormats(string imperialLine, string metricLine, TableDefinition table)
    {
        var imperial = imperialLine.Split(',');
        var metric = metricLine.Split(',');

        for (int i = 0; i < table.Columns.Count; i++)
        {
            table.Columns[i].FormatImperial.Pattern = imperial[i].Trim();
            table.Columns[i].FormatMetric.Pattern = metric[i].Trim();
        }
    }

    /// <summary>
    /// Range fields are "min;max" with either side optional. TryParse leaves a bound null when it
    /// does not parse, so ";50" sets only MaxImperial = 50. Every loop stops at the shorter of the
    /// column list and the parsed fields, so a short line leaves the remaining columns unset.
    /// Parsing follows the current culture's number format.
    /// </summary>
    private void ParseRangesAndConversions(
        string imperialRangeLine,
        string metricRangeLine,
        string conversionLine,
        TableDefinition table)
    {
        var imperialParts = SplitRangeLinePreservingBrackets(imperialRangeLine);

        for (int c = 0; c < table.Columns.Count && c < imperialParts.Count; c++)
        {
            var part = imperialParts[c].Trim();

            // Enumeration: [LEG,DIAG]
            if (part.StartsWith("[") && part.Contains("]"))
            {
                var end = part.IndexOf(']');
                // The allowed values are the text between the leading '[' and the first ']'. For
                // example, "[LEG, DIAG]" gives ["LEG", "DIAG"].
                var inner = part.Substring(1, end - 1);

                table.Columns[c].AllowedValues =
                    inner.Split(',')
                         .Select(v => v.Trim())
                         .Where(v => v.Length > 0)
                         .ToList();
            }
            else if (!string.IsNullOrWhiteSpace(part))
            {
                var minMax = part.Split(';');

                if (minMax.Length >= 1 &&
                    decimal.TryParse(minMax[0], out var min))
                {
                    table.Columns[c].MinImperial = min;
                }

                if (minMax.Length >= 2 &&
                    decimal.TryParse(minMax[1], out var max))
                {
                    table.Columns[c].MaxImperial = max;
                }
            }
        }

        var metricParts = SplitRangeLinePreservingBrackets(metricRangeLine);

        for (int c = 0; c < table.Columns.Count && c < metricParts.Count; c++)
        {
            var part = metricParts[c].Trim();

            // Skip if enumerated
            if (table.Columns[c].AllowedValues.Count > 0)
                continue;

            if (!string.IsNullOrWhiteSpace(part))
            {
                var minMax = part.Split(';');

                if (minMax.Length >= 1 &&
                    decimal.TryParse(minMax[0], out var min))
                {
                    table.Columns[c].MinMetric = min;
                }

                if (minMax.Length >= 2 &&
                    decimal.TryParse(minMax[1], out var max))
                {
                    table.Columns[c].MaxMetric = max;
                }
            }
        }

        // Conversion factors
        var conv = conversionLine.Split(',');

        // Conversion factors are split on plain commas; a blank or non-numeric field leaves
        // ConversionFactor null.
        for (int c = 0; c < table.Columns.Count && c < conv.Length; c++)
        {
            if (decimal.TryParse(conv[c].Trim(), out var f))
                table.Columns[c].ConversionFactor = f;
        }
    }

    /// <summary>
    /// Commas inside [...] do not split, so enumerations stay one field. Empty fields in the middle
    /// are kept, which preserves column positions, but a trailing empty field is dropped:
    /// "0;10,,[A,B]," gives ["0;10", "", "[A,B]"].
    /// </summary>
    private List<string> SplitRangeLinePreservingBrackets(string line)
    {
        var result = new List<string>();
        var sb = new StringBuilder();
        bool inBrackets = false;

        foreach (var ch in line)
        {
            if (ch == '[')
            {
                inBrackets = true;
                sb.Append(ch);
                continue;
            }

            if (ch == ']')
            {
                inBrackets = false;
                sb.Append(ch);
                continue;
            }

            if (ch == ',' && !inBrackets)
            {
                result.Add(sb.ToString());
                sb.Clear();
                continue;
            }

            sb.Append(ch);
        }

        if (sb.Length > 0)
            result.Add(sb.ToString());

        return result;
    }

}
