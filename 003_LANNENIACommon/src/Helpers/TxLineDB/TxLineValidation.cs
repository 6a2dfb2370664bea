using System;
using System.Collections.Generic;
using System.Linq;

namespace LANNENIA.Common.Helpers.TxLineDB
{
    public static class TxLineValidation
    {
        /// <summary>
        /// Attempts to find a transmission line type that best matches the given input string.
        /// Supports direct name matching, SxD hyphen-prefix matching, and parametric interpolation.
        /// </summary>
        /// <param name="typeName">The user input or requested transmission line name.</param>
        /// <param name="TxLineDB">The collection of available transmission line DBs.</param>
        /// <returns>The matched or interpolated <see cref="TxLineDBModel"/>, or <c>null</c> if no match can be determined.</returns>
        public static TxLineDBModel? FindTxLineType(string typeName, List<TxLineDBModel> TxLineDB)
        {
            // Lookup order matters: exact name, then hyphen-prefix match, then parsed type and
            // size with interpolation. The first stage that succeeds wins.
            var database = TxLineDB;

            // 1. Try direct name match
            var directMatch = database.FirstOrDefault(t =>
                string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase));

            if (directMatch != null)
                return directMatch;

            // 2. Name-prefix matching (multi-year SxD: "1131RP43S-1" matches "1131RP43S-1/0", etc.).
            // Real tower datasets can have multiple SxD profiles sharing the same base designation.
            var prefixCandidates = FindNamePrefixCandidates(typeName, database);
            // A single compatible entry is taken as the match.
            if (prefixCandidates.Count == 1)
                return prefixCandidates[0];
            // Several compatible entries make the input ambiguous, so null is returned rather than
            // an arbitrary pick, and interpolation is not attempted.
            if (prefixCandidates.Count > 1)
                return null;

            // 3. ACSR-style ("6x19") has no numeric tail to parse; bail before attempting split
            if (!CanParseAsTypeNameAndSize(typeName, out string parsedTypeName, out float parsedTypeSize))
                return null;

            // 4. Search and interpolate
            var result = SearchByTypeNameAndSize(parsedTypeName, parsedTypeSize, typeName, database);
            if (result != null)
                return result;

            return null;
        }

        /// <summary>
        /// Finds all database entries whose names share the same <c>base</c> portion before the first
        /// hyphen and whose suffixes are prefix-compatible with the input's suffix. Used to resolve
        /// multi-year SxD designations like 1131RP43S-1.
        /// </summary>
        private static List<TxLineDBModel> FindNamePrefixCandidates(string input, List<TxLineDBModel> database)
        {
            // An input with no hyphen has an empty suffix, which is prefix-compatible with every
            // suffix, so it matches every entry sharing its base.
            SplitOnFirstHyphen(input, out string inputBase, out string inputSuffix);

            var candidates = new List<TxLineDBModel>();
            foreach (var entry in database)
            {
                if (entry.Name == null)
                    continue;

                // Entries are compared only after splitting; null names were skipped above.
                SplitOnFirstHyphen(entry.Name, out string entryBase, out string entrySuffix);
                if (!string.Equals(inputBase, entryBase, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (IsPrefixCompatible(inputSuffix, entrySuffix))
                    candidates.Add(entry);
            }

            return candidates;
        }

        /// <summary>
        /// Splits a name on its first hyphen. Names without a hyphen return the whole name as the base
        /// and an empty suffix.
        /// </summary>
        private static void SplitOnFirstHyphen(string name, out string baseName, out string suffix)
        {
            baseName = name ?? string.Empty;
            suffix = string.Empty;
            if (string.IsNullOrEmpty(name))
                return;

            int idx = name.IndexOf('-');
            if (idx < 0)
            {
                baseName = name;
                suffix = string.Empty;
                return;
            }

            baseName = name.Substring(0, idx);
            suffix = name.Substring(idx + 1);
        }

        /// <summary>
        /// Symmetric prefix check: either suffix may extend the other. This lets "1131RP43S-1" match
        /// "1131RP43S-1/0" (user supplied the shorter form) while also letting "1131RP43S-1/0" match
        /// "1131RP43S-1" (user supplied the longer form).
        /// </summary>
        private static bool IsPrefixCompatible(string a, string b)
        {
            // Null is treated as empty, and an empty suffix is compatible with any suffix.
            a ??= string.Empty;
            b ??= string.Empty;
            if (a.Length > b.Length)
                return a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
            return b.StartsWith(a, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Attempts to parse an input name in "TypeName+Size" format (e.g., "CZ500", "DRAKE1000", "WREN1/0").
        /// </summary>
        private static bool CanParseAsTypeNameAndSize(string name, out string typeName, out float typeSize)
        {
            typeName = string.Empty;
            typeSize = 0f;

            // Basic validation: null or whitespace check
            if (string.IsNullOrWhiteSpace(name) )
                return false;

            // Heuristic: Stranded Wires and Conductors will always start with a letter.
            if (!char.IsLetter(name[0]))
                return false;

            int idx = -1;

            // Find the first digit
            for (int i = 0; i < name.Length; i++)
            {
                if (char.IsDigit(name[i]))
                {
                    idx = i;
                    break;
                }
            }

            // If no digit found or it's at index 0, fail
            if (idx <= 0)
                return false;

            string prefix = name.Substring(0, idx).Trim();
            string suffix = name.Substring(idx);
            // A hyphenated tail cannot be a size; such names only ever match through the earlier
            // stages.
            if (suffix.Contains("-"))
                return false;

            // float.TryParse uses the current culture, so "1/0" fails and a decimal comma or point
            // is read per locale; "DRAKE1000" yields "DRAKE" and 1000.
            if (float.TryParse(suffix, out var parsedSize))
            {
                typeName = prefix;
                typeSize = parsedSize;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches the database for transmission line entity by type name and size.
        /// </summary>
        /// <returns>The matching entity, or null if no match found.</returns>
        private static TxLineDBModel SearchByTypeNameAndSize(string parsedTypeName, float parsedTypeSize, string originalName, List<TxLineDBModel> database)
        {
            // Filter by type name
            var typeMatches = database
                .Where(t => string.Equals(t.TypeName, parsedTypeName, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.TypeSize)
                .ToList();

            if (typeMatches.Count == 0)
                return null;

            // Try exact size match
            var exactMatch = typeMatches.FirstOrDefault(t => Math.Abs(t.TypeSize - parsedTypeSize) < 0.01f);
            if (exactMatch != null)
                return exactMatch;

            // Try interpolation between nearest sizes
            var smaller = typeMatches.LastOrDefault(t => t.TypeSize < parsedTypeSize);
            var larger = typeMatches.FirstOrDefault(t => t.TypeSize > parsedTypeSize);

            // Sizes outside the catalogue range return null; values are never extrapolated.
            if (smaller != null && larger != null)
            {
                return InterpolateTxLineType(smaller, larger, parsedTypeSize, originalName);
            }

            // No valid match for type name and size combination
            return null;
        }

        /// <summary>
        /// Performs linear interpolation between two transmission line types.
        /// </summary>
        private static TxLineDBModel InterpolateTxLineType(
            TxLineDBModel smaller,
            TxLineDBModel larger,
            float targetSize,
            string originalName)
        {
            // The denominator cannot be zero because the two neighbours lie strictly on either
            // side of the target. Example: sizes 400 and 600 with target 500 give a ratio of 0.5.
            float ratio = (targetSize - smaller.TypeSize) / (larger.TypeSize - smaller.TypeSize);

            // Shape and TypeName come from the smaller neighbour, since discrete values cannot be
            // blended. The result is a new object that is not added to the catalogue.
            return new TxLineDBModel
            {
                Name = originalName,
                TypeName = smaller.TypeName,
                TypeSize = targetSize,
                DV = Lerp(smaller.DV, larger.DV, ratio),
                DH = Lerp(smaller.DH, larger.DH, ratio),
                Weight = Lerp(smaller.Weight, larger.Weight, ratio),
                Shape = smaller.Shape
            };
        }

        /// <summary>
        /// Linear interpolation between two values.
        /// </summary>
        private static float Lerp(float a, float b, float t)
        {
            // With t between 0 and 1 the result lies between a and b, e.g. a=2, b=4, t=0.5 gives
            // 3.
            return a + (b - a) * t;
        }
    }
}
