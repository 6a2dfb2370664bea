using LANNENIA.Common;
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Interfaces;
using System.IO;
using System.Text.Json;

namespace LANNENIA.Services
{
	/// <summary>
	/// Implementation of workspace service for managing workspace persistence,
	/// file operations, and search functionality.
	/// </summary>
	public class WorkspaceService : IWorkspaceService
	{
		private readonly string _configPath;
		/// <summary>
		/// A default folder node is added only if this fixed path exists when the default workspace
		/// is built.
		/// </summary>
		private const string DefaultWorkspaceFolder = "C:\\LANNENIA Workspace";
		/// <summary>
		/// Enums are written as names rather than numbers, so renaming an enum member stops older
		/// saved files from loading.
		/// </summary>
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			WriteIndented = true,
			Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
		};

		/// <summary>
		/// Initializes a new instance of the WorkspaceService class.
		/// </summary>
		/// <param name="configPath">Optional path to workspace configuration file. If not provided, uses AppData.WorkspaceConfig</param>
		public WorkspaceService(string configPath = null)
		{
			// A null argument falls back to the application's workspace config path.
			_configPath = configPath ?? LANNENIA.Common.RendererAppData.AppData.WorkspaceConfig;
		}

		/// <summary>
		/// Loads the workspace configuration from persisted storage.
		/// If the configuration doesn't exist or is invalid, returns a default configuration.
		/// </summary>
		/// <returns>Loaded WorkspaceConfiguration or default if not found</returns>
		public WorkspaceConfiguration LoadWorkspace()
		{
			try
			{
				if (!File.Exists(_configPath))
				{
					// A missing file gives a fresh default configuration without writing anything
					// to disk.
					return CreateDefaultConfiguration();
				}

				var jsonContent = File.ReadAllText(_configPath);
				var config = JsonSerializer.Deserialize<WorkspaceConfiguration>(jsonContent, JsonOptions);
				// Deserialize returns null when the JSON text is the literal null; that case also
				// falls back to the default.
				return config ?? CreateDefaultConfiguration();
			}
			catch (Exception)
			{
				// Return default configuration
				return CreateDefaultConfiguration();
			}
		}

		/// <summary>
		/// Saves the workspace configuration to persisted storage as JSON.
		/// </summary>
		/// <param name="config">Workspace configuration to save</param>
		/// <exception cref="InvalidOperationException">Thrown when save operation fails</exception>
		public void SaveWorkspace(WorkspaceConfiguration config)
		{
			try
			{
				// LastSaved is set on the caller's object before writing, so it changes even if
				// the write later fails.
				config.LastSaved = DateTime.Now;
				var directory = Path.GetDirectoryName(_configPath);
				// The parent directory is created on first save; a bare file name gives an empty
				// directory and fails here, which surfaces as InvalidOperationException.
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				var jsonContent = JsonSerializer.Serialize(config, JsonOptions);
				File.WriteAllText(_configPath, jsonContent);
			}
			catch (Exception ex)
			{
				// Every failure is wrapped so callers only need to catch
				// InvalidOperationException.
				throw new InvalidOperationException("Failed to save workspace configuration: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Creates a default workspace with minimum structure.
		/// Includes a single folder node pointing to the default workspace folder if it exists.
		/// </summary>
		/// <returns>WorkspaceNode with default structure</returns>
		public WorkspaceNode CreateDefaultWorkspace()
		{
			// The root node always exists, even when it has no children.
			var root = new WorkspaceNode
			{
				Name = "LANNENIA Workspace",
				Type = WorkspaceNodeType.Root
			};

			// Add default folder if default workspace folder exists
			if (Directory.Exists(DefaultWorkspaceFolder))
			{
				var defaultFolder = new WorkspaceNode
				{
					Name = "Default Folder",
					Type = WorkspaceNodeType.Folder,
					PhysicalPath = DefaultWorkspaceFolder
				};
				root.Children.Add(defaultFolder);
			}

			return root;
		}

		/// <summary>
		/// Gets all project files (.gmp) in the specified workspace node.
		/// Only returns files from custom folder nodes; root folder nodes return empty.
		/// </summary>
		/// <param name="node">Workspace node to search</param>
		/// <param name="fileExtensions">File extensions to search for (.gmp, .min)</param>
		/// <returns>List of ProjectFileInfo objects representing found files</returns>
		public List<ProjectFileInfo> GetProjectFiles(WorkspaceNode node, string fileExtensions = "*.gmp,*.min")
		{
			// Returns an empty list for file and root nodes, for a missing path, and on access or
			// IO errors.
			var results = new List<ProjectFileInfo>();

			// Only search custom folder nodes, not root folder or files
			if (node.Type == WorkspaceNodeType.Root)
			{
				return results;
			}

			if (string.IsNullOrEmpty(node.PhysicalPath) || !Directory.Exists(node.PhysicalPath))
			{
				return results;
			}

			try
			{
				// Search for multiple extensions (e.g., "*.gmp,*.min")
				var extensions = fileExtensions.Split(',');
				foreach (var extension in extensions)
				{
					// Only the top level of the folder is searched; subfolders are not included.
					var files = Directory.GetFiles(node.PhysicalPath, extension.Trim());
					foreach (var file in files)
					{
						// A file that matches more than one pattern is added once for each
						// pattern.
						var fileInfo = new ProjectFileInfo
						{
							FilePath = file,
							ProjectName = Path.GetFileNameWithoutExtension(file),
							LastModified = File.GetLastWriteTime(file)
						};
						results.Add(fileInfo);
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Permission denied - return empty list
			}
			catch (IOException)
			{
				// Path not found or other IO error - return empty list
			}

			return results;
		}

		/// <summary>
		/// Gets metadata for a project file by querying the specified repository type.
		/// Returns metadata if successful, or basic file info with HasMetadataError flag if not.
		/// </summary>
		/// <param name="filePath">Path to project file</param>
		/// <param name="repository">Repository instance to use for metadata retrieval (format-specific)</param>
		/// <returns>ProjectFileInfo with metadata or error information</returns>
		public ProjectFileInfo GetProjectMetadata(string filePath, IProjectRepository repository)
		{
			// Name and write time come from the file system first, so a result is returned even
			// when the repository fails.
			var result = new ProjectFileInfo
			{
				FilePath = filePath,
				ProjectName = Path.GetFileNameWithoutExtension(filePath),
				LastModified = File.GetLastWriteTime(filePath)
			};

			try
			{
				var metadata = repository.GetMetadata(filePath);

				result.Standard = metadata.Standard;
				result.TowerCount = metadata.TowerCount;
				result.FileVersion = metadata.FileVersion;
				// The repository's LastModified replaces the file system time read above.
				result.LastModified = metadata.LastModified;
				result.Latitude = metadata.Latitude;
				result.Longitude = metadata.Longitude;

				if (!string.IsNullOrEmpty(metadata.TowerType))
				{
					result.TowerType = metadata.TowerType;
				}
				else
				{
					// Try loading full config to get tower type from first tower
					var project = repository.Load(filePath);
					// The full project is loaded only when the metadata has no tower type, which
					// costs more than reading metadata alone.
					if (project.Towers != null && project.Towers.Any())
					{
						// The stored integer is cast to the enum without any range check.
						var towerType = (Core.Enums.TowerType)project.Towers[0].TowerType;
						result.TowerType = TowerTypeHelper.GetDisplayName(towerType);
					}
				}
			}
			catch (Exception ex)
			{
				// If we couldn't read metadata, still return the ProjectFileInfo but flag the error
				result.HasMetadataError = true;
				// All exceptions, including ones from File.GetLastWriteTime above the try, are not
				// caught here; only repository failures are flagged.
				result.ErrorMessage = ex.Message;
			}

			return result;
		}
		public void DeleteProject(ProjectFileInfo projectFile)
		{
			// A null or pathless project is ignored silently, while CopyProject throws for the
			// same input.
			if (projectFile == null || string.IsNullOrEmpty(projectFile.FilePath))
			{
				return;
			}

			// Deletion stops at the first failing file, so earlier files in the list are already
			// gone when the exception is raised.
			var filesToDelete = projectFile.GetRelatedFiles();
			foreach (var filePath in filesToDelete)
			{
				try
				{
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException($"Failed to delete {Path.GetFileName(filePath)}: {ex.Message}", ex);
				}
			}
		}

		public void CopyProject(ProjectFileInfo projectFile, string destinationFolder)
		{
			if (projectFile == null || string.IsNullOrEmpty(projectFile.FilePath))
			{
				// A missing FilePath is also reported as ArgumentNullException for the project
				// argument.
				throw new ArgumentNullException(nameof(projectFile));
			}

			if (string.IsNullOrEmpty(destinationFolder) || !Directory.Exists(destinationFolder))
			{
				throw new DirectoryNotFoundException($"Destination folder not found: {destinationFolder}");
			}

			var filesToCopy = projectFile.GetRelatedFiles();
			var errors = new List<string>();

			foreach (var sourceFile in filesToCopy)
			{
				try
				{
					var fileName = Path.GetFileName(sourceFile);
					var destinationPath = Path.Combine(destinationFolder, fileName);
					// Files with the same name in the destination are overwritten.
					File.Copy(sourceFile, destinationPath, overwrite: true);
				}
				catch (Exception ex)
				{
					// Failures are collected so the remaining files are still copied; a single
					// exception listing all failures is thrown after the loop.
					errors.Add($"{Path.GetFileName(sourceFile)}: {ex.Message}");
				}
			}

			if (errors.Any())
			{
				throw new InvalidOperationException("Failed to copy some files:\n" + string.Join("\n", errors));
			}
		}

		public void OpenInExplorer(string folderPath)
		{
			if (string.IsNullOrEmpty(folderPath))
			{
				return;
			}

			try
			{
				if (Directory.Exists(folderPath))
				{
					// This launches Windows Explorer, so the call only works on Windows.
					System.Diagnostics.Process.Start("explorer.exe", folderPath);
				}
				else
				{
					// Thrown inside the try so that it reaches the caller wrapped as
					// InvalidOperationException.
					throw new DirectoryNotFoundException($"Folder not found: {folderPath}");
				}
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Failed to open explorer: " + ex.Message, ex);
			}
		}

		public List<SearchResult> Search(
			WorkspaceConfiguration config,
			string searchText,
			IProjectRepository repository)
		{
			var results = new List<SearchResult>();

			if (string.IsNullOrWhiteSpace(searchText))
			{
				return results;
			}

			// ToLower uses the current culture, both here and on the names it is compared against.
			var searchLower = searchText.ToLower();

			// Search folder nodes
			foreach (var rootNode in config.RootNodes)
			{
				// Matching folder nodes come first in the results, then matching project files,
				// because these are two separate passes.
				SearchNodesRecursive(rootNode, searchLower, results);
			}

			// Search project files in folder nodes
			foreach (var rootNode in config.RootNodes)
			{
				// The repository is passed down but project matching uses only file names.
				SearchProjectFilesRecursive(rootNode, searchLower, results, repository);
			}

			return results;
		}

		private WorkspaceConfiguration CreateDefaultConfiguration()
		{
			return new WorkspaceConfiguration
			{
				RootNodes = new List<WorkspaceNode> { CreateDefaultWorkspace() },
				LastSaved = DateTime.Now
			};
		}

		private void SearchNodesRecursive(
			WorkspaceNode node,
			string searchLower,
			List<SearchResult> results)
		{
			// Names match as substrings without regard to case; nodes with no name are skipped.
			if (node.Name?.ToLower().Contains(searchLower) == true)
			{
				results.Add(new SearchResult
				{
					NodeId = node.Id,
					NodeName = node.Name,
					NodePath = node.PhysicalPath,
					IsProjectFile = false
				});
			}

			foreach (var child in node.Children)
			{
				SearchNodesRecursive(child, searchLower, results);
			}
		}

		private void SearchProjectFilesRecursive(
			WorkspaceNode node,
			string searchLower,
			List<SearchResult> results,
			IProjectRepository repository)
		{
			// Only search folder nodes (not root folder or files)
			if (node.Type == WorkspaceNodeType.Folder && node.IsValid)
			{
				// Disk is read again for every folder node on each search, using the default
				// patterns for project files.
				var projectFiles = GetProjectFiles(node);
				foreach (var projectFile in projectFiles)
				{
					if (projectFile.ProjectName.ToLower().Contains(searchLower))
					{
						results.Add(new SearchResult
						{
							NodeId = node.Id,
							NodeName = projectFile.ProjectName,
							NodePath = node.PhysicalPath,
							IsProjectFile = true,
							ProjectFilePath = projectFile.FilePath
						});
					}
				}
			}

			foreach (var child in node.Children)
			{
				SearchProjectFilesRecursive(child, searchLower, results, repository);
			}
		}
	}

	/// <summary>
	/// Represents a search result item.
	/// </summary>
	public class SearchResult
	{
		public string NodeId { get; set; }
		public string NodeName { get; set; }
		public string NodePath { get; set; }
		public bool IsProjectFile { get; set; }
		public string ProjectFilePath { get; set; }
	}
}
