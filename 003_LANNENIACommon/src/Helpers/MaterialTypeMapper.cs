/*
 * Converts between text section codes and MaterialType values in both directions. Lookups ignore
 * letter case, and several aliases map to one type. ToCode returns one chosen code per type, so a
 * round trip doesn't always give back the input: P becomes Pipe, which becomes RHS.
 */
using System;
using System.Collections.Generic;
using LANNENIA.Core.Enums;

namespace LANNENIA.Common.Helpers
{
    public static class MaterialTypeMapper
    {
        private static readonly Dictionary<string, MaterialType> _fromCode = new(StringComparer.OrdinalIgnoreCase)
        {
            ["SR"] = MaterialType.SolidRound, ["STD"] = MaterialType.SolidRound, ["XS"] = MaterialType.SolidRound, ["XXS"] = MaterialType.SolidRound, ["BAR"] = MaterialType.SolidRound, ["SOLIDROUND"] = MaterialType.SolidRound,
            ["L"] = MaterialType.Angle, ["ANGLE"] = MaterialType.Angle,
            ["P"] = MaterialType.Pipe, ["PIPE"] = MaterialType.Pipe, ["TUBE"] = MaterialType.Pipe, ["RHS"] = MaterialType.Pipe, ["RHSS"] = MaterialType.Pipe,
            ["T"] = MaterialType.Tee, ["TEE"] = MaterialType.Tee,
            ["WF"] = MaterialType.WideFlange, ["WIDEFLANGE"] = MaterialType.WideFlange,
            ["HSS"] = MaterialType.Hollow, ["HOLLOW"] = MaterialType.Hollow,
            ["PL"] = MaterialType.Plate, ["PLATE"] = MaterialType.Plate, ["BPLATE"] = MaterialType.Plate,
            ["C"] = MaterialType.Channel, ["CH"] = MaterialType.Channel, ["CHANNEL"] = MaterialType.Channel,
        };

        private static readonly Dictionary<MaterialType, string> _toCode = new()
        {
            [MaterialType.SolidRound] = "SR", [MaterialType.Angle] = "L",
            [MaterialType.Pipe] = "RHS", [MaterialType.Tee] = "T",
            [MaterialType.WideFlange] = "WF", [MaterialType.Hollow] = "HSS",
            [MaterialType.Plate] = "PL", [MaterialType.Channel] = "C",
        };

        public static MaterialType FromCode(string code)
        {
            // Any code containing SCH anywhere, such as SCH40, is treated as Pipe before the table
            // is consulted. The code must not be null, since Contains is called on it directly.
            if (code.Contains("SCH", StringComparison.OrdinalIgnoreCase))
                return MaterialType.Pipe;
            // Surrounding whitespace is trimmed only for the table lookup, and an unrecognized
            // code such as XYZ returns SolidRound.
            return _fromCode.TryGetValue(code.Trim(), out var type) ? type : MaterialType.SolidRound;
        }

        public static MaterialType ValidateFromCode(string code)
        {
            if (code.Contains("SCH", StringComparison.OrdinalIgnoreCase))
                return MaterialType.Pipe;
            // Same rules as FromCode, but an unknown code returns MaterialType.Error instead of
            // SolidRound, so callers can tell it apart.
            return _fromCode.TryGetValue(code.Trim(), out var type) ? type : MaterialType.Error;
        }

        public static string ToCode(MaterialType type)
        {
            // Types without an entry, including Error, throw ArgumentException.
            if (!_toCode.TryGetValue(type, out var code))
                throw new ArgumentException($"No code mapping for material type: {type}");
            return code;
        }
    }
}
