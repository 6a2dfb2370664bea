/*
 * Fixed file locations for the renderer's license, validation cache, workspace settings and table
 * headers, all under a per-user folder in the roaming application data directory.
 */
using System.IO;

namespace LANNENIA.Common.RendererAppData
{
    public static class AppData
    {
        // Data folder
        public static readonly string AppDataFolder =
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Calbezo", "LANNENIA Renderer");

        // Stored license key
        public static readonly string LicenseKeyFile =
            Path.Combine(AppDataFolder, "license.dat");

        // Cached validation result
        public static readonly string ValidationCacheFile =
            Path.Combine(AppDataFolder, "validation.cache");

        public static readonly string LicenseFile =
            Path.Combine(AppDataFolder, "license.lic");

        public static readonly string WorkspaceConfig =
            Path.Combine(AppDataFolder, "workspace_config.json");

        /// <summary>
        /// This points into a TableHeaders subfolder; nothing in this class creates AppDataFolder
        /// or that subfolder.
        /// </summary>
        public static readonly string TableHeaders =
            Path.Combine(AppDataFolder, "TableHeaders", "tables_test.tbl"); 
    }
}
