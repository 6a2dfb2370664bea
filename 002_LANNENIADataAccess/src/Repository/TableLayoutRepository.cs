/*
 * Indexes parsed table definitions by TableId and returns, for a given standard and tower type,
 * the most specific variant. GetTable tries four tiers in order: both lists non-empty and
 * matching, standards only, tower types only, and finally a variant with both lists empty. Within
 * each tier, the first variant in file order wins.
 */
using LANNENIA.DataAccess.Headers;

namespace LANNENIA.DataAccess.Repository;

public class TableLayoutRepository
{
    private readonly Dictionary<string, List<TableDefinition>> _tablesById;

    public TableLayoutRepository(IEnumerable<TableDefinition> tables)
    {
        // Tables with a null TableId are dropped. Id keys use the default string comparer, so ids
        // are case-sensitive while standard and tower-type matching is not.
        _tablesById = tables
            .Where(t => t.TableId != null)
            .GroupBy(t => t.TableId)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    public IReadOnlyList<TableKey> GetTableKeys()
    {
        // Each key takes its title from the first variant with that id, and the keys are ordered
        // by title.
        return _tablesById
            .Select(g => new TableKey(
                g.Key,
                g.Value.First().Title))
            .OrderBy(k => k.Title)
            .ToList();
    }

    public TableDefinition GetTable(
        string tableId,
        string standard,
        string towerType)
    {
        if (!_tablesById.TryGetValue(tableId, out var variants))
            throw new KeyNotFoundException($"TableId '{tableId}' not found.");

        // Best case
        var candidate =
            variants.FirstOrDefault(t =>
                MatchesStandard(t, standard) &&
                MatchesTowerType(t, towerType) &&
                t.Standards.Any() &&
                t.TowerTypes.Any());

        if (candidate != null)
            return candidate;

        // Standard-only
        candidate =
            variants.FirstOrDefault(t =>
                t.Standards.Any() &&
                MatchesStandard(t, standard) &&
                !t.TowerTypes.Any());

        if (candidate != null)
            return candidate;

        // Tower-only
        candidate =
            variants.FirstOrDefault(t =>
                t.TowerTypes.Any() &&
                MatchesTowerType(t, towerType) &&
                !t.Standards.Any());

        if (candidate != null)
            return candidate;

        // Fallback
        candidate =
            variants.FirstOrDefault(t =>
                !t.Standards.Any() &&
                !t.TowerTypes.Any());

        if (candidate != null)
            return candidate;

        throw new InvalidOperationException(
            $"No matching table found for '{tableId}' (Standard={standard}, TowerType={towerType}).");
    }

    private static bool MatchesStandard(
        TableDefinition table,
        string standard)
        => !table.Standards.Any() ||
           table.Standards.Contains(
               standard,
               StringComparer.OrdinalIgnoreCase);

    private static bool MatchesTowerType(
        TableDefinition table,
        string towerType)
        => !table.TowerTypes.Any() ||
           table.TowerTypes.Contains(
               towerType,
               StringComparer.OrdinalIgnoreCase);


}
