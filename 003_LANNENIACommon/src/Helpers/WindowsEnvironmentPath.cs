/*
 * Gives the machine-wide application data folder, the CALBEZO folder inside it, and the running
 * application's base directory.
 */
using System;
using System.IO;

namespace LANNENIA.Common.Helpers
{
    public static class WindowsEnvironmentPath
    {
        public static string GetProgramDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public static string GetProgramDataCalbezoPath()
        {
            // The trailing backslash makes the returned path end with a separator.
            return Path.Combine(GetProgramDataPath(), "CALBEZO\\");
        }

        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
