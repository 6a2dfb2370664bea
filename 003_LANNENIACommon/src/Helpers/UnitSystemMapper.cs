using System;
using LANNENIA.Core.Enums;

namespace LANNENIA.Common.Helpers
{
    public static class UnitSystemMapper
    {
        public static UnitSystem FromCode(string code)
        {
            switch (code)
            {
                case "I": return UnitSystem.Imperial;
                case "M": return UnitSystem.Metric;
                // Matching is case-sensitive, so "i" or a null code throws ArgumentException.
                default: throw new ArgumentException($"Unknown unit code: {code}");
            }
        }

        public static string ToCode(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Imperial: return "I";
                case UnitSystem.Metric: return "M";
                // Any other value, such as an undefined cast integer, throws.
                default: throw new ArgumentOutOfRangeException(nameof(units));
            }
        }
    }
}
