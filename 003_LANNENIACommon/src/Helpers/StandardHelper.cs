/*
 * Turns StandardType values into display labels and offers the selectable standards grouped by
 * country. GetDisplayName looks a label up in the fixed table and falls back to the enum name when
 * the value is missing from it. GetGroupedStandards does not use that table and lists only the
 * standards written out inside it.
 */
using System.Collections.Generic;
using LANNENIA.Core.Enums;

namespace LANNENIA.Common.Helpers
{
    public static class StandardHelper
    {
        /// <summary>
        /// Label table. None and CSA_S37_01 have labels here but appear in no group returned by
        /// GetGroupedStandards.
        /// </summary>
        private static readonly Dictionary<StandardType, string> StandardDisplayNames = new Dictionary<StandardType, string>
        {
            { StandardType.None, "No Standard Selected" },
            { StandardType.TIA_222_G, "TIA-222-G" },
            { StandardType.TIA_222_H, "TIA-222-H" },
            { StandardType.TIA_222_I, "TIA-222-I" },
            { StandardType.CSA_S37_01, "CSA-S37-01" },
            { StandardType.CSA_S37_13, "CSA-S37-13" },
            { StandardType.CSA_S37_18, "CSA-S37-18" },
            { StandardType.CSA_S37_24, "CSA-S37-24" },
            { StandardType.AS_NZS_1170_2, "AS/NZS 1170.2 (Australia/NZ)" },
            { StandardType.AS_3995, "AS 3995 (Australia)" },
            { StandardType.IS_875, "IS 875 (India)" }
        };

        public static string GetDisplayName(StandardType standard)
        {
            if (StandardDisplayNames.TryGetValue(standard, out var displayName))
            {
                return displayName;
            }
            // A value absent from the table, including an integer cast to StandardType, returns
            // its enum name, or the bare number when the enum defines no name for it.
            return standard.ToString();
        }

        public static Dictionary<string, List<StandardType>> GetGroupedStandards()
        {
            // A new dictionary and new lists are built on every call, so a caller can change the
            // result without affecting later calls.
            return new Dictionary<string, List<StandardType>>
            {
                {
                    "USA Standards", new List<StandardType>
                    {
                        StandardType.TIA_222_G,
                        StandardType.TIA_222_H,
                        StandardType.TIA_222_I
                    }
                },
                {
                    "Canadian Standards", new List<StandardType>
                    {
                        StandardType.CSA_S37_13,
                        StandardType.CSA_S37_18,
                        StandardType.CSA_S37_24
                    }
                },
                {
                    "Australian Standards", new List<StandardType>
                    {
                        StandardType.AS_NZS_1170_2,
                        StandardType.AS_3995
                    }
                },
                {
                    "Indian Standards", new List<StandardType>
                    {
                        StandardType.IS_875
                    }
                }
            };
        }
    }
}
