/*
 * Declares the contract for loading and saving the workspace configuration, listing and inspecting
 * project files under workspace nodes, deleting, copying and searching projects, and opening a
 * folder in the file browser.
 */
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Interfaces;

namespace LANNENIA.Services
{
	/// <summary>
	/// Workspace persistence, project file operations and search.
	/// </summary>
	public interface IWorkspaceService
	{
		WorkspaceConfiguration LoadWorkspace();
		void SaveWorkspace(WorkspaceConfiguration config);
		/// <summary>
		/// The default is a comma-separated list of file patterns; WorkspaceService splits it on
		/// commas and trims each pattern.
		/// </summary>
		List<ProjectFileInfo> GetProjectFiles(WorkspaceNode node, string fileExtension = "*.gmp,*.min");
		/// <summary>
		/// The caller passes the repository, so the caller decides which reader parses the file.
		/// </summary>
		ProjectFileInfo GetProjectMetadata(string filePath, IProjectRepository repository);
		void DeleteProject(ProjectFileInfo projectFile);
		void CopyProject(ProjectFileInfo projectFile, string destinationFolder);
		WorkspaceNode CreateDefaultWorkspace();
		void OpenInExplorer(string folderPath);
		List<SearchResult> Search(WorkspaceConfiguration config, string searchText, IProjectRepository repository);
	}
}
