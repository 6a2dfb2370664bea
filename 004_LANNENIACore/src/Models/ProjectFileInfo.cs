using System;
using System.Collections.Generic;
using System.IO;

namespace LANNENIA.Core.Models
{
    /// <summary>
    /// Metadata about a project file for workspace browser display and filtering
    /// </summary>
    public class ProjectFileInfo
    {
        /// <summary>
        /// Full path to the .gym file
        /// </summary>
        public string FilePath { get; set; }
        
        /// <summary>
        /// Project name extracted from the file
        /// </summary>
        public string ProjectName { get; set; }
        
        /// <summary>
        /// Applicable code standard (e.g., "TIA-222-G", "CSA-S37")
        /// </summary>
        public string Standard { get; set; }
        
        /// <summary>
        /// Tower type (e.g., "Self-Supporting", "Guyed", "Monopole")
        /// </summary>
        public string TowerType { get; set; }
        
        /// <summary>
        /// HasLocation below uses this together with Longitude.
        /// </summary>
        public float Latitude { get; set; }
        
        public float Longitude { get; set; }
        
        /// <summary>
        /// Last modified date/time
        /// </summary>
        public DateTime LastModified { get; set; }
        
        /// <summary>
        /// Whether the project has geographic location metadata
        /// </summary>
        public bool HasLocation => Latitude != 0f && Longitude != 0f;
        
        /// <summary>
        /// Number of towers in the project
        /// </summary>
        public int TowerCount { get; set; }
        
        /// <summary>
        /// File version HexVersion (for format tracking)
        /// </summary>
        public string FileVersion { get; set; }
        
        /// <summary>
        /// Error message if metadata extraction failed
        /// </summary>
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// Whether metadata extraction completed successfully
        /// </summary>
        public bool HasMetadataError { get; set; }
        
        /// <summary>
        /// Gets all files in the project's folder that share the project file's base name
        /// </summary>
        public List<string> GetRelatedFiles()
        {
            // Stays empty, and is returned that way, when the file is missing.
            var files = new List<string>();
            
            // Without this guard, a null or missing path would reach GetDirectoryName and GetFiles
            // below.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                return files;
                
            var directory = Path.GetDirectoryName(FilePath);
            var baseFileName = Path.GetFileNameWithoutExtension(FilePath);
            
            // The pattern base + ".*" returns the project file itself along with any sibling that
            // shares its name. For example, tower.gym would match tower.gym and tower.bak. Only
            // the top folder is searched.
            var relatedFiles = Directory.GetFiles(directory, baseFileName + ".*");
            files.AddRange(relatedFiles);
            
            return files;
        }
    }
}
