using LANNENIA.Core.Models;

namespace LANNENIA.DataAccess.Interfaces
{
    /// <summary>
    /// Repository interface for project file operations
    /// </summary>
    public interface IProjectRepository
    {
        /// <summary>
        /// Loads a project from the specified file path
        /// </summary>
        /// <param name="filePath">Path to the project file</param>
        /// <returns>The loaded project</returns>
        Project Load(string filePath);

        /// <summary>
        /// Saves a project to the specified file path
        /// </summary>
        /// <param name="project">The project to save</param>
        /// <param name="filePath">Path where to save the project</param>
        void Save(Project project, string filePath);

        /// <summary>
        /// Checks if a project file exists at the specified path
        /// </summary>
        /// <param name="filePath">Path to check</param>
        /// <returns>True if file exists, false otherwise</returns>
        bool Exists(string filePath);

        /// <summary>
        /// Creates a new, empty project file at the given path; the existing members give no
        /// guarantee about what happens when a file is already there.
        /// </summary>
        void CreateNew(string filePath);

        /// <summary>
        /// Gets metadata about a project file without loading the entire project
        /// </summary>
        /// <param name="filePath">Path to the project file</param>
        /// <returns>Project metadata</returns>
        ProjectMetadata GetMetadata(string filePath);

        /// <summary>
        /// Validates if a file is a valid LANNENIA SQLite project file
        /// </summary>
        /// <param name="filePath">Path to the file to validate</param>
        /// <returns>True if valid project file, false otherwise</returns>
        bool IsValidProjectFile(string filePath);
    }
}
