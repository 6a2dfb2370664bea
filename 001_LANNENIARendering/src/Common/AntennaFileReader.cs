using LANNENIA.Core.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LANNENIA.Rendering.Common
{
    /// <summary>
    /// Reads and decrypts antenna definition files (.txt).
    /// </summary>
    public class AntennaFileReader
    {
        #region Constants

        /// <summary>
        /// The same key both encrypts and decrypts, so changing it makes every existing file
        /// unreadable.
        /// </summary>
        private const string ENCRYPT_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
        private const double IN_TO_FT = 1.0 / 12.0;
        private const double IN_TO_M = 0.0254;

        #endregion

        #region Data Structures

        /// <summary>
        /// Size fields (Vertical, Horizontal, Thickness, Flange) and position fields (Elevation,
        /// Distance, Length) are scaled differently by unit system; Density and the angles are
        /// never converted.
        /// </summary>
        public class AntennaElement
        {
            public string MaterialName { get; set; } = string.Empty;
            public double Vertical { get; set; }
            public double Horizontal { get; set; }
            public double Thickness { get; set; }
            public double Flange { get; set; }
            public double Density { get; set; }
            public double Elevation { get; set; }
            public double Distance { get; set; }
            public double Azimuth { get; set; }
            public double HorizontalOrientation { get; set; }
            public double VerticalOrientation { get; set; }
            public double Length { get; set; }
            public string ElementType { get; set; } = string.Empty;
            public int ElementID { get; set; }
        }

        public class AntennaDefinition
        {
            public string AntennaDef { get; set; } = string.Empty;
            public string AntennaType { get; set; } = string.Empty;
            public List<AntennaElement> Elements { get; set; } = new List<AntennaElement>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Searches for an antenna file in multiple likely directories
        /// </summary>
        public static string? FindAntennaFile(string antennaName, params string[] searchPaths)
        {
            // Null, empty or whitespace names return null without searching.
            if (string.IsNullOrWhiteSpace(antennaName))
                return null;

            // Ensure .txt extension
            string fileName = antennaName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)
                ? antennaName
                : antennaName + ".txt";

            // Search each directory and its subdirectories
            foreach (string searchPath in searchPaths)
            {
                // Paths that do not exist are skipped silently, so a bad entry in searchPaths does
                // not stop the search.
                if (Directory.Exists(searchPath))
                {
                    // Search recursively
                    var files = Directory.GetFiles(searchPath, fileName, SearchOption.AllDirectories);
                    if (files.Length > 0)
                    {
                        // Search paths are tried in the order given, and the first match wins;
                        // when one directory holds several matches, which one comes first depends
                        // on the file system enumeration order.
                        return files[0]; // Return first match
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads and parses an antenna definition file
        /// </summary>
        public static AntennaDefinition? ReadAntennaFile(string filePath, UnitSystem units)
        {
            // A missing file and a file that fails to read or decrypt both return null, so callers
            // cannot tell the two cases apart.
            if (!File.Exists(filePath))
            {
                return null;
            }

            // Bytes are turned into text as Latin-1 before the XOR, one character per byte, as
            // AntennaFileEncryptor writes them.
            try
            {
                // Read raw bytes
                byte[] rawBytes = File.ReadAllBytes(filePath);

                // Decrypt using XOR cipher
                string decryptedContent = XOREncryption(Encoding.Latin1.GetString(rawBytes), ENCRYPT_KEY);

                // Parse the content
                return ParseAntennaContent(decryptedContent, units);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading antenna file {filePath}: {ex.Message}");
                return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses the decrypted antenna file content
        /// </summary>
        private static AntennaDefinition ParseAntennaContent(string content, UnitSystem units)
        {
            var antenna = new AntennaDefinition();

            // Split into lines - handle both \n and \r\n line endings
            string[] lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
                return antenna;

            // First line: AntennaDef, AntennaType
            string[] firstLineParts = lines[0].Split(',');
            // A header with fewer than two fields leaves AntennaDef and AntennaType empty, but the
            // element lines are still parsed.
            if (firstLineParts.Length >= 2)
            {
                antenna.AntennaDef = firstLineParts[0].Trim();
                antenna.AntennaType = firstLineParts[1].Trim();
            }

            // Parse elements (lines 2 onwards)
            for (int i = 1; i < lines.Length; i++)
            {
                string[] parts = lines[i].Split(',');
                // Lines with fewer than 13 fields are skipped. Field 0 is never read.
                if (parts.Length < 13)
                    continue;

                try
                {
                    // ParseDouble returns 0 instead of throwing, so a non-numeric field becomes 0
                    // rather than causing the line to be skipped.
                    var element = new AntennaElement
                    {
                        MaterialName = parts[1].Trim().ToUpperInvariant(),
                        Vertical = ParseDouble(parts[2]),
                        Horizontal = ParseDouble(parts[3]),
                        Thickness = ParseDouble(parts[4]),
                        Flange = ParseDouble(parts[5]),
                        Density = ParseDouble(parts[6]),
                        Elevation = ParseDouble(parts[7]),
                        Distance = ParseDouble(parts[8]),
                        Azimuth = ParseDouble(parts[9]),
                        HorizontalOrientation = ParseDouble(parts[10]),
                        VerticalOrientation = ParseDouble(parts[11]),
                        Length = ParseDouble(parts[12])
                    };

                    // Convert units
                    if (units == UnitSystem.Imperial)
                    {
                        // Convert from inches to feet
                        element.Elevation *= IN_TO_FT;
                        // US example: 120 in becomes 10 ft. Size fields stay in inches.
                        element.Distance *= IN_TO_FT;
                        element.Length *= IN_TO_FT;
                    }
                    else
                    {
                        // US file is always in inches, need to convert to mm
                        // First, convert element dimensions from inches to mm
                        element.Vertical *= 25.4;     // inches to mm
                        // Metric example: 2 in becomes 50.8 mm for the size fields, while
                        // Elevation 120 in becomes 3.048 m.
                        element.Horizontal *= 25.4;   // inches to mm
                        element.Thickness *= 25.4;    // inches to mm
                        element.Flange *= 25.4;       // inches to mm
                        // Then convert spatial dimensions from inches to meters
                        element.Elevation *= IN_TO_M; // inches to meters
                        element.Distance *= IN_TO_M;  // inches to meters
                        element.Length *= IN_TO_M;    // inches to meters
                    }

                    // Optional fields
                    if (parts.Length > 13)
                        element.ElementType = parts[13].Trim();

                    // The ID is parsed as a double and then cast, so "7.9" becomes 7.
                    if (parts.Length > 14)
                        element.ElementID = (int)ParseDouble(parts[14]);

                    antenna.Elements.Add(element);
                }
                catch
                {
                    // Skip malformed lines
                    continue;
                }
            }

            return antenna;
        }

        /// <summary>
        /// XOR encryption/decryption using the key
        /// </summary>
        private static string XOREncryption(string text, string key)
        {
            StringBuilder result = new StringBuilder(text.Length);
            int keyLength = key.Length;

            for (int i = 0; i < text.Length; i++)
            {
                char textChar = text[i];
                // The key index starts at 1, not 0: character 0 uses key[1], and the index wraps
                // to key[0] at i = keyLength - 1. Any other tool that writes these files must use
                // the same offset.
                char keyChar = key[(i + 1) % keyLength];
                char xorChar = (char)(textChar ^ keyChar);
                result.Append(xorChar);
            }

            return result.ToString();
        }

        /// <summary>
        /// Safely parses a double value, including scientific notation
        /// </summary>
        private static double ParseDouble(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0.0;

            // Trim whitespace
            value = value.Trim();

            // Handles scientific notation (e.g., "2.00000000000000E+000" or "0.00000000000e+000")
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                return result;

            // Text that cannot be parsed becomes 0.0, which looks exactly like a real zero value.
            return 0.0;
        }

        #endregion
    }
}
