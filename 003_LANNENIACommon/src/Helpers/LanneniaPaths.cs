/*
 * Resolves where the application's data lives and holds user preferences read from a positional
 * text settings file under the common application data folder. The single shared instance is built
 * lazily: its constructor sets defaults and then calls Load, which overwrites each value from a
 * fixed line of the file. Load records success in IsLoaded or a message in LoadError. Lookup
 * helpers search the user folder, then the built-in folder, for antenna and mount .txt files. They
 * also read transmission line names from per-unit databases and cache them until Reload or
 * ClearTxLineCache. The class also reads and decodes header details from a separate file in the
 * base folder.
 */
using LANNENIA.Common.Helpers.TxLineDB;
using LANNENIA.Core.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LANNENIA.Common.Helpers
{
    /// <summary>
    /// Singleton for LANNENIA installation paths and user preferences.
    /// Reads mastin.env on first access.
    ///
    /// Before using:
    ///   1. Ensure the database files exist at the paths specified in mastin.env
    ///
    /// Usage:
    ///   var paths = LanneniaPaths.Instance;
    ///   var antennaFile = paths.UserAntennaDbPath + @"\A3762DCU08.txt";
    /// </summary>
    public class LanneniaPaths
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once even under concurrent first
        /// access, so Load runs once per process unless Reload is called.
        /// </summary>
        private static readonly Lazy<LanneniaPaths> _instance =
            new Lazy<LanneniaPaths>(() => new LanneniaPaths());

        /// <summary>
        /// The first read of Instance constructs the object and reads the settings file; later
        /// reads return that same object.
        /// </summary>
        public static LanneniaPaths Instance => _instance.Value;

        // User folders (from ENV - user-customizable)
        public string UserAntennaDbPath { get; private set; }
        public string UserAntennaMountDbPath { get; private set; }

        // Built-in folders (relative to DefaultBasePath - not user-customizable)
        public static readonly string DefaultBasePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALBEZO");
        /// <summary>
        /// The settings file sits one folder below DefaultBasePath; both are static, so they are
        /// fixed at type initialization and shared by every access.
        /// </summary>
        public static readonly string EnvFilePath =
            Path.Combine(DefaultBasePath, "LANNENIA", "mastin.env");
        /// <summary>
        /// Built-in folders are recomputed from DefaultBasePath on each read and can't be
        /// redirected through the settings file.
        /// </summary>
        public string BuiltInAntennaDbPath => System.IO.Path.Combine(DefaultBasePath, "AntennasDB");
        public string BuiltInAntennaMountDbPath => System.IO.Path.Combine(DefaultBasePath, "AntennaMountsDB");

        // Combined search arrays
        public string[] AntennaSearchPaths =>
            new[] { UserAntennaDbPath, BuiltInAntennaDbPath };
        /// <summary>
        /// As with AntennaSearchPaths, each read returns a new array with the user folder first and
        /// the built-in folder second.
        /// </summary>
        public string[] AntennaMountSearchPaths =>
            new[] { UserAntennaMountDbPath, BuiltInAntennaMountDbPath };

        /// <summary>
        /// Folder holding both tx line databases; it defaults to DefaultBasePath and can be
        /// redirected by lines[21] of the settings file.
        /// </summary>
        public string TxLineDbPath { get; private set; }
        public string GuyDbPath { get; private set; }

        // Database file accessors
        public string TxLineImperialDbFile => System.IO.Path.Combine(TxLineDbPath, "TxlineI.db");
        /// <summary>
        /// The imperial file is used when UnitSystem.Imperial is requested, and the metric file is
        /// used for any other unit value.
        /// </summary>
        public string TxLineMetricDbFile => System.IO.Path.Combine(TxLineDbPath, "TxlineM.db");
        public string GuyImperialDbFile => Path.Combine(GuyDbPath, "guyinfoI.db");
        public string GuyMetricDbFile => Path.Combine(GuyDbPath, "guyinfoM.db");
        /// <summary>
        /// The header file read by ReadCompanyNameFromDMI lives directly in DefaultBasePath, not in
        /// a configurable folder.
        /// </summary>
        public string DmiFile => System.IO.Path.Combine(DefaultBasePath, "dmi.hed");

        // User preferences (directly from ENV)
        public bool ShowPopupDialogs { get; private set; }
        /// <summary>
        /// This stays the int exactly as parsed, not a bool; a non-numeric line leaves 0, as with
        /// GenerateCsvResults and UseUserTableHeaders.
        /// </summary>
        public int ConsiderKa { get; private set; }
        public string TextEditor { get; private set; }
        public string LastProjectUnits { get; private set; }
        public string LastProjectStandard { get; private set; }
        public int GenerateCsvResults { get; private set; }
        public string UserTableHeadersPath { get; private set; }
        public int UseUserTableHeaders { get; private set; }

        // Load status
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// LoadError is null after a successful Load and holds a message after a missing file or a
        /// read failure; IsLoaded is true only in the success case.
        /// </summary>
        public string LoadError { get; private set; }

        /// <summary>
        /// The constructor is private, so only the Lazy factory creates the object. Defaults are
        /// set before Load so that every property has a usable value even if the file is missing or
        /// unreadable; they match the fallbacks Load passes to its getters.
        /// </summary>
        private LanneniaPaths()
        {
            // Set defaults
            UserAntennaDbPath = Path.Combine(DefaultBasePath, "UserAntennasDB");
            UserAntennaMountDbPath = Path.Combine(DefaultBasePath, "UserAntennaMountsDB");
            TxLineDbPath = DefaultBasePath;
            GuyDbPath = DefaultBasePath;
            UserTableHeadersPath = DefaultBasePath;
            TextEditor = "notepad.exe";
            LastProjectUnits = "I";
            LastProjectStandard = "";

            Load();
        }

        /// <summary>
        /// Cached tx line names are dropped before re-reading, so the next name lookup uses
        /// database paths from the new settings.
        /// </summary>
        public void Reload()
        {
            ClearTxLineCache();
            Load();
        }

        private void Load()
        {
            // Status is reset first, so a failed reload doesn't leave a stale IsLoaded of true.
            IsLoaded = false;
            LoadError = null;

            if (!File.Exists(EnvFilePath))
            {
                // This returns without touching any value, so properties keep the constructor
                // defaults or the results of an earlier successful load.
                LoadError = $"ENV file not found: {EnvFilePath}";
                return;
            }

            try
            {
                // Settings are positional: only zero-based odd indices 1 through 23 are read, and
                // even-indexed lines are never examined here. For example, lines[13], the 14th
                // line, supplies UserAntennaDbPath.
                var lines = File.ReadAllLines(EnvFilePath);

                // A line that doesn't parse as true or false, such as 1 or yes, keeps the default
                // of true.
                ShowPopupDialogs = GetBool(lines, 1, true);

                ConsiderKa = GetInt(lines, 3, 0);
                TextEditor = GetString(lines, 5, "notepad.exe");
                LastProjectUnits = GetString(lines, 7, "I");
                LastProjectStandard = GetString(lines, 9, "");
                GenerateCsvResults = GetInt(lines, 11, 0);
                UserAntennaDbPath = GetPath(lines, 13, Path.Combine(DefaultBasePath, "UserAntennasDB"));
                UserAntennaMountDbPath = GetPath(lines, 15, Path.Combine(DefaultBasePath, "UserAntennaMountsDB"));
                UserTableHeadersPath = GetPath(lines, 17, DefaultBasePath);
                UseUserTableHeaders = GetInt(lines, 19, 0);
                TxLineDbPath = GetPath(lines, 21, DefaultBasePath);
                GuyDbPath = GetPath(lines, 23, DefaultBasePath);

                // This is reached even for a short file; each line past the end simply takes its
                // default.
                IsLoaded = true;
            }
            catch (Exception ex)
            {
                // An exception from reading the file leaves IsLoaded false, with the message kept
                // for callers to inspect.
                LoadError = $"Error reading ENV file: {ex.Message}";
            }
        }

        /// <summary>
        /// Returns the trimmed line at index. It returns defaultValue when the index is past the
        /// end or the line is empty or whitespace only.
        /// </summary>
        private static string GetString(string[] lines, int index, string defaultValue)
        {
            if (index < lines.Length)
            {
                var value = lines[index].Trim();
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return defaultValue;
        }

        private static string GetPath(string[] lines, int index, string defaultValue)
        {
            // Trailing separators are stripped, so C:\Data\ becomes C:\Data, and callers that
            // append a separator by string concatenation don't get a doubled one.
            return GetString(lines, index, defaultValue).TrimEnd('\\', '/');
        }

        private static bool GetBool(string[] lines, int index, bool defaultValue)
        {
            // A missing or blank line reaches TryParse as an empty string, fails, and falls back
            // to defaultValue.
            if (bool.TryParse(GetString(lines, index, ""), out bool result)) return result;
            return defaultValue;
        }

        private static int GetInt(string[] lines, int index, int defaultValue)
        {
            // A non-integer line such as 2.5, or a value outside the int range, fails TryParse and
            // returns defaultValue.
            if (int.TryParse(GetString(lines, index, ""), out int result)) return result;
            return defaultValue;
        }

        /// <summary>
        /// Get list of all available antenna names from all folders (user + built-in).
        /// </summary>
        public List<string> GetAvailableAntennaNames()
        {
            return ScanDbFolders(UserAntennaDbPath, BuiltInAntennaDbPath);
        }

        /// <summary>
        /// Get list of all available antenna mount names from all folders (user + built-in).
        /// </summary>
        public List<string> GetAvailableAntennaMountNames()
        {
            return ScanDbFolders(UserAntennaMountDbPath, BuiltInAntennaMountDbPath);
        }

        /// <summary>
        /// Collects names without extension from every .txt file in each folder and its subfolders.
        /// The first spelling seen of each name is kept, compared case-insensitively, and the
        /// result is sorted the same way, so folder order only decides which spelling survives. For
        /// example, Ant1.txt in the user folder and ANT1.txt in the built-in folder give one entry,
        /// Ant1.
        /// </summary>
        private static List<string> ScanDbFolders(params string[] folderPaths)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names = new List<string>();

            foreach (var folderPath in folderPaths)
            {
                // A missing folder is skipped, so an absent user folder just contributes nothing.
                if (!Directory.Exists(folderPath)) continue;
                try
                {
                    // GetFiles builds the whole array before returning, so an access error
                    // anywhere under a folder drops every name from that folder, not just from the
                    // failing subfolder.
                    foreach (var file in Directory.GetFiles(folderPath, "*.txt", SearchOption.AllDirectories))
                    {
                        var name = Path.GetFileNameWithoutExtension(file);
                        if (!string.IsNullOrWhiteSpace(name) && seen.Add(name))
                            names.Add(name);
                    }
                }
                catch
                {
                    // Skip if can't read
                }
            }

            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }

        /// <summary>
        /// Recursively search folders for a specific antenna file.
        /// </summary>
        /// <param name="name">Antenna name without .txt</param>
        /// <returns>True if the file exists in any search folder</returns>
        public bool AntennaExists(string name)
        {
            return FileExistsInFolders(name, UserAntennaDbPath, BuiltInAntennaDbPath);
        }

        /// <summary>
        /// Recursively search folders for a specific antenna mount file.
        /// </summary>
        /// <param name="name">Mount name without .txt</param>
        /// <returns>True if the file exists in any search folder</returns>
        public bool AntennaMountExists(string name)
        {
            return FileExistsInFolders(name, UserAntennaMountDbPath, BuiltInAntennaMountDbPath);
        }

        private static bool FileExistsInFolders(string name, params string[] folderPaths)
        {
            // Null, empty or whitespace names return false without touching the disk.
            if (string.IsNullOrWhiteSpace(name)) return false;

            // For example, Mast1 becomes Mast1.txt, while Mast1.TXT is kept as is.
            var fileName = name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)
                ? name
                : name + ".txt";

            foreach (var folderPath in folderPaths)
            {
                if (!Directory.Exists(folderPath)) continue;

                // The file name is used as the search pattern, so * or ? inside it act as
                // wildcards. Unlike ScanDbFolders there is no catch here, so an access error
                // reaches the caller.
                var files = Directory.GetFiles(folderPath, fileName, SearchOption.AllDirectories);
                if (files.Length > 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Per-unit name caches, where null means not yet loaded; they are filled on first request
        /// and reset by ClearTxLineCache.
        /// </summary>
        private List<string> _txLineNamesImperial;
        private List<string> _txLineNamesMetric;

        /// <summary>
        /// Get list of all available transmission line names from the appropriate database.
        /// </summary>
        /// <param name="units">Imperial or Metric</param>
        public List<string> GetAvailableTxLineNames(UnitSystem units)
        {
            // Any unit value other than Imperial takes the metric branch.
            if (units == UnitSystem.Imperial)
            {
                if (_txLineNamesImperial == null)
                    _txLineNamesImperial = LoadTxLineNamesFromDb(TxLineImperialDbFile);
                // The cached list itself is returned, so a caller that modifies it changes what
                // later calls see. An empty list from a missing or unreadable database is cached
                // too and isn't retried until the cache is cleared.
                return _txLineNamesImperial;
            }
            else
            {
                if (_txLineNamesMetric == null)
                    _txLineNamesMetric = LoadTxLineNamesFromDb(TxLineMetricDbFile);
                return _txLineNamesMetric;
            }
        }

            /// <summary>
            /// Check if a tx line name exists in the current units database.
            /// </summary>
            public bool TxLineExists(string name, UnitSystem units)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            // This doesn't use the name cache: each call loads every record from the selected
            // database through a new TxLineRepository, and the count output is ignored.
            var repository = new TxLineRepository();
            int count;
            var models = repository.LoadTxLines(units == UnitSystem.Imperial ? TxLineImperialDbFile : TxLineMetricDbFile, out count);
            // A non-null result from FindTxLineType is taken as a match.
            return TxLineValidation.FindTxLineType(name, models) != null;
        }

        private List<string> LoadTxLineNamesFromDb(string dbFilePath)
        {
            var names = new List<string>();
            // A missing file returns an empty list without creating a repository.
            if (!File.Exists(dbFilePath)) return names;

            try
            {
                var repository = new TxLineRepository();
                int count;
                var models = repository.LoadTxLines(dbFilePath, out count);
                // Blank names are dropped, and names differing only in case collapse to the first
                // one. The result is sorted case-insensitively.
                names = models
                    .Where(t => !string.IsNullOrWhiteSpace(t.Name))
                    .Select(t => t.Name)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch
            {
                // Return empty list if database cannot be read
            }

            return names;
        }

        /// <summary>
        /// Clear cached transmission line names (call after reloading paths).
        /// </summary>
        public void ClearTxLineCache()
        {
            // Nulling both caches makes the next GetAvailableTxLineNames call for each unit read
            // its database again.
            _txLineNamesImperial = null;
            _txLineNamesMetric = null;
        }

        public string ReadCompanyNameFromDMI(out string address, out string phone, out string fax)
        {
            // The out parameters are set to empty first, so every return path, including the
            // catch, leaves them assigned.
            address = "";
            phone = "";
            fax = "";

            string filepath = DmiFile;

            try
            {
                // Check for existing DMI file first
                if (!File.Exists(filepath))
                    return string.Empty;

                // Registering the code-pages provider makes code page 1252 available on .NET Core
                // and later. DecryptText asks for the same encoding, so it depends on this having
                // run first.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                Encoding ansiEncoding = Encoding.GetEncoding(1252);

                // Read all lines
                string[] lines = File.ReadAllLines(filepath, ansiEncoding);

                // Fewer than seven lines returns an empty company name. The fields after it are
                // optional: with eight lines, only address is filled and phone and fax stay empty.
                if (lines.Length >= 7)
                {
                    // Line 7: Company name (index 6)
                    string companyName = DecryptText(lines[6]);

                    if (lines.Length >= 8)
                        address = DecryptText(lines[7]);
                    if (lines.Length >= 9)
                        phone = DecryptText(lines[8]);
                    if (lines.Length >= 10)
                        fax = DecryptText(lines[9]);

                    return companyName;
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Reverses a byte-wise shift: each character's code page 1252 byte has the matching key
        /// byte subtracted, wrapped into 0 to 255, and mapped back to a character. It must only run
        /// after ReadCompanyNameFromDMI has registered the code-pages provider.
        /// </summary>
        private string DecryptText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            string AW1 = "08AW7458";
            Encoding ansiEncoding = Encoding.GetEncoding(1252);
            StringBuilder decrypted = new StringBuilder();

            try
            {
                for (int i = 0; i < text.Length; i++)
                {
                    // Calculate position: i + 1 and adjust for 8-character array
                    int position = ((i + 1) % AW1.Length);

                    // Get the character and decryption key
                    byte encryptedByte = ansiEncoding.GetBytes(new char[] { text[i] })[0];
                    // The key index starts at 1 and cycles through the key: i = 0 uses index 1, i
                    // = 6 uses index 7, and i = 7 wraps to index 0.
                    byte keyByte = ansiEncoding.GetBytes(new char[] { AW1[position] })[0];

                    // Decrypt: subtract the key byte
                    int decryptedValue = encryptedByte - keyByte;

                    // Handle negative values
                    if (decryptedValue < 0)
                        decryptedValue = decryptedValue + 256;  // Convert to unsigned byte

                    // Convert back to character
                    char decryptedChar = ansiEncoding.GetChars(new byte[] { (byte)decryptedValue })[0];
                    // Example of the wrap: an input byte of 40 with a key byte of 50 gives -10,
                    // which becomes 246 before conversion.
                    decrypted.Append(decryptedChar);
                }

                return decrypted.ToString();
            }
            catch (Exception ex)
            {
                // A failure is only written to the console and yields an empty string, which the
                // caller returns or stores as that field's value.
                Console.WriteLine("Error: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
