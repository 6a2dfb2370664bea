using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LANNENIA.Common.Helpers;
using LANNENIA.Common.Messages;
using LANNENIA.Common.RendererAppData;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Headers;
using LANNENIA.DataAccess.Headers.Parser;
using LANNENIA.DataAccess.Repository;
using LANNENIA.Services;
using LANNENIA.Services.UnitConversion;
using LANNENIA.Validators;
using Microsoft.Win32;
using ColumnDefinition = LANNENIA.DataAccess.Headers.ColumnDefinition;
using ValidationError = LANNENIA.Validators.ValidationError;

namespace LANNENIA
{
	/// <summary>
	/// The program window: the workspace pane, the 3D view of the open project's first tower and
	/// the tables pane, whose layouts come from the table header file.
	/// </summary>
	public partial class MainWindow : Window
	{
		private const string AppTitle = "LANNENIA 3D";
		private const string UnsavedChangesClose =
			"You have unsaved changes. Do you want to save before closing the project?";

		private readonly WorkspaceService _workspaceService = new WorkspaceService();
		private readonly UnitConversionService _unitConversion = new UnitConversionService();
		private readonly WorkspaceConfiguration _workspace;
		private readonly List<ValidationError> _errors = new List<ValidationError>();
		private WorkspaceNode _shownNode;
		private Project _project;
		private string _projectPath;
		private bool _isDirty;
		private TableLayoutRepository _tables;
		private TableDefinition _table;
		private ObservableCollection<SpreadsheetRow> _rows = new ObservableCollection<SpreadsheetRow>();
		private bool _settingUnits;
		private UnitSystem _tableUnits;

		public MainWindow()
		{
			InitializeComponent();
			_workspace = _workspaceService.LoadWorkspace();
			WorkspaceTree.ItemsSource = _workspace.RootNodes;
			UnitsBox.ItemsSource = Enum.GetValues<UnitSystem>();
			UpdateTitle();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (!ConfirmDiscard(UnsavedChangesClose))
			{
				e.Cancel = true;
				return;
			}
			try
			{
				_workspaceService.SaveWorkspace(_workspace);
			}
			catch (InvalidOperationException ex)
			{
				ShowError(ex.Message);
			}
		}

		#region Workspace pane

		private void AddFolder_Click(object sender, RoutedEventArgs e)
		{
			if (WorkspaceTree.SelectedItem is not WorkspaceNode parent)
			{
				ShowInfo(UIMessages.SelectParentForFolder);
				return;
			}
			var dialog = new OpenFolderDialog();
			if (dialog.ShowDialog(this) != true)
				return;

			var name = Path.GetFileName(dialog.FolderName.TrimEnd('\\', '/'));
			parent.Children.Add(new WorkspaceNode
			{
				// A drive root has no folder name of its own.
				Name = string.IsNullOrEmpty(name) ? dialog.FolderName : name,
				Type = WorkspaceNodeType.Folder,
				PhysicalPath = dialog.FolderName
			});
			// The nodes hold plain lists, so the tree is given its source again.
			WorkspaceTree.ItemsSource = null;
			WorkspaceTree.ItemsSource = _workspace.RootNodes;
		}

		private void WorkspaceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (e.NewValue is WorkspaceNode node)
				ShowFiles(node);
		}

		/// <summary>
		/// Lists the project files of a folder node with the metadata their own repository reads.
		/// </summary>
		private void ShowFiles(WorkspaceNode node)
		{
			_shownNode = node;
			FileList.ItemsSource = node == null
				? null
				: _workspaceService.GetProjectFiles(node).Select(ReadMetadata).ToList();
		}

		private ProjectFileInfo ReadMetadata(ProjectFileInfo file)
		{
			try
			{
				return _workspaceService.GetProjectMetadata(file.FilePath, RepositoryFactory.CreateFromFile(file.FilePath));
			}
			catch (Exception ex)
			{
				// An extension that only starts with .gmp or .min, or a file gone meanwhile.
				file.HasMetadataError = true;
				file.ErrorMessage = ex.Message;
				return file;
			}
		}

		private static IEnumerable<WorkspaceNode> AllNodes(IEnumerable<WorkspaceNode> nodes)
		{
			return nodes.SelectMany(node => AllNodes(node.Children).Prepend(node));
		}

		private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FileOpen_Click(sender, e);
		}

		private void FileOpen_Click(object sender, RoutedEventArgs e)
		{
			if (FileList.SelectedItem is ProjectFileInfo file)
				OpenProjectFile(file.FilePath);
		}

		/// <summary>
		/// Offers every workspace node as a copy target.
		/// </summary>
		private void CopyToMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var menu = (MenuItem)sender;
			if (e.OriginalSource != menu)
				return;
			menu.Items.Clear();
			foreach (var node in AllNodes(_workspace.RootNodes))
			{
				var item = new MenuItem { Header = node.Name, Tag = node };
				item.Click += CopyTo_Click;
				menu.Items.Add(item);
			}
		}

		private void CopyTo_Click(object sender, RoutedEventArgs e)
		{
			if (FileList.SelectedItem is not ProjectFileInfo file)
				return;
			var node = (WorkspaceNode)((MenuItem)sender).Tag;
			if (node.Type != WorkspaceNodeType.Folder)
			{
				ShowInfo(UIMessages.CanOnlyCopyToFolders);
				return;
			}
			if (!Directory.Exists(node.PhysicalPath))
			{
				ShowInfo(UIMessages.TargetFolderNotExist);
				return;
			}
			try
			{
				_workspaceService.CopyProject(file, node.PhysicalPath);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
			ShowFiles(_shownNode);
		}

		private void FileDelete_Click(object sender, RoutedEventArgs e)
		{
			if (FileList.SelectedItem is not ProjectFileInfo file)
				return;
			if (MessageBox.Show(this, $"Delete {file.ProjectName} and every {file.ProjectName}.* file beside it?",
				AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
				return;
			try
			{
				_workspaceService.DeleteProject(file);
				ShowInfo(UIMessages.ProjectDeletedSuccess);
			}
			catch (InvalidOperationException ex)
			{
				ShowError(ex.Message);
			}
			ShowFiles(_shownNode);
		}

		private void FileExplorer_Click(object sender, RoutedEventArgs e)
		{
			if (FileList.SelectedItem is not ProjectFileInfo file)
				return;
			try
			{
				_workspaceService.OpenInExplorer(Path.GetDirectoryName(file.FilePath));
			}
			catch (InvalidOperationException ex)
			{
				ShowError(ex.Message);
			}
		}

		private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Search matches names only; the repository it takes is not read.
			SearchResults.ItemsSource = _workspaceService.Search(_workspace, SearchBox.Text,
				RepositoryFactory.Create(FileFormat.SQLite));
		}

		private void SearchResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (SearchResults.SelectedItem is not SearchResult result)
				return;
			if (result.IsProjectFile)
				OpenProjectFile(result.ProjectFilePath);
			else
				ShowFiles(AllNodes(_workspace.RootNodes).FirstOrDefault(n => n.Id == result.NodeId));
		}

		#endregion

		#region Project

		private void Open_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "LANNENIA projects (*.gmp;*.min)|*.gmp;*.min" };
			if (dialog.ShowDialog(this) == true)
				OpenProjectFile(dialog.FileName);
		}

		private void OpenProjectFile(string path)
		{
			if (!ConfirmDiscard(UIMessages.UnsavedChangesOpenProject))
				return;
			try
			{
				ShowProject(RepositoryFactory.CreateFromFile(path).Load(path), path);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void OpenSample_Click(object sender, RoutedEventArgs e)
		{
			if (ConfirmDiscard(UIMessages.UnsavedChangesNewProject))
				ShowProject(new TowerDataService().GetSampleProject(), null);
		}

		/// <summary>
		/// Hands the project, its units and its first tower to the 3D view (project first, for its
		/// azimuth; the tower setter does not rebuild) and lays the chosen table out again for the
		/// project's standard and tower type, in the project's units.
		/// </summary>
		private void ShowProject(Project project, string path)
		{
			_project = project;
			_projectPath = path;
			_isDirty = false;
			View3D.Project = project;
			View3D.Units = project.Units;
			View3D.Tower = project.Towers.FirstOrDefault();
			View3D.Refresh();
			_tableUnits = project.Units;
			SetUnitsBox(project.Units);
			ShowTable();
			UpdateTitle();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			SaveProject(false);
		}

		private void SaveAs_Click(object sender, RoutedEventArgs e)
		{
			SaveProject(true);
		}

		/// <summary>
		/// Saves in the format of the file's extension; the sample project has no file yet and is
		/// always saved as.
		/// </summary>
		private bool SaveProject(bool askForPath)
		{
			if (_project == null)
			{
				ShowInfo(UIMessages.NoProjectToSave);
				return false;
			}
			var path = _projectPath;
			if (askForPath || path == null)
			{
				var dialog = new SaveFileDialog { Filter = "SQLite project (*.gmp)|*.gmp|LOD project (*.min)|*.min" };
				if (dialog.ShowDialog(this) != true)
					return false;
				path = dialog.FileName;
			}
			try
			{
				RepositoryFactory.CreateFromFile(path).Save(_project, path);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
				return false;
			}
			_projectPath = path;
			_isDirty = false;
			UpdateTitle();
			ShowFiles(_shownNode);
			return true;
		}

		private void CloseProject_Click(object sender, RoutedEventArgs e)
		{
			if (_project == null)
			{
				ShowInfo(UIMessages.NoProjectOpen);
				return;
			}
			if (!ConfirmDiscard(UnsavedChangesClose))
				return;
			_project = null;
			_projectPath = null;
			_isDirty = false;
			View3D.ResetView();
			SetUnitsBox(null);
			ShowTable();
			UpdateTitle();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void View3D_DataModifiedIn3D(object sender, EventArgs e)
		{
			_isDirty = true;
			UpdateTitle();
		}

		/// <summary>
		/// True when the caller may go on: nothing unsaved, the user saved, or chose not to.
		/// </summary>
		private bool ConfirmDiscard(string question)
		{
			if (!_isDirty)
				return true;
			return MessageBox.Show(this, question, AppTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) switch
			{
				MessageBoxResult.Yes => SaveProject(false),
				MessageBoxResult.No => true,
				_ => false
			};
		}

		private void UpdateTitle()
		{
			Title = _project == null
				? AppTitle
				: $"{AppTitle} - {(_projectPath == null ? "Sample project" : Path.GetFileName(_projectPath))}{(_isDirty ? " *" : "")}";
		}

		#endregion

		#region Tables pane

		/// <summary>
		/// Reads the table header file: AppData.TableHeaders, or the file of the same name in
		/// UserTableHeadersPath when mastin.env sets UseUserTableHeaders.
		/// </summary>
		private void LoadTables_Click(object sender, RoutedEventArgs e)
		{
			if (_tables != null)
			{
				ShowInfo(UIMessages.TablesAlreadyLoaded);
				return;
			}
			var paths = LanneniaPaths.Instance;
			var file = paths.UseUserTableHeaders != 0
				? Path.Combine(paths.UserTableHeadersPath, Path.GetFileName(AppData.TableHeaders))
				: AppData.TableHeaders;
			try
			{
				_tables = new TableLayoutRepository(new TableFileParser().Parse(file));
			}
			catch (Exception ex)
			{
				ShowError($"{file}: {ex.Message}");
				return;
			}
			TableBox.ItemsSource = _tables.GetTableKeys();
		}

		private void TableBox_DropDownOpened(object sender, EventArgs e)
		{
			if (_tables != null)
				return;
			TableBox.IsDropDownOpen = false;
			ShowInfo(UIMessages.PleaseLoadTablesFirst);
		}

		private void TableBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_project == null && TableBox.SelectedItem != null)
				ShowInfo(UIMessages.NoProjectOpen);
			ShowTable();
		}

		/// <summary>
		/// Lays out the chosen table for the open project's standard and first tower's type, with
		/// no rows yet.
		/// </summary>
		private void ShowTable()
		{
			_table = null;
			_rows = new ObservableCollection<SpreadsheetRow>();
			TableGrid.ItemsSource = null;
			TableGrid.Columns.Clear();
			if (_project == null || TableBox.SelectedItem is not TableKey key)
				return;

			var towerType = (TowerType)(_project.Towers.FirstOrDefault()?.TowerType ?? 0);
			try
			{
				_table = _tables.GetTable(key.Id, StandardHelper.GetDisplayName(_project.Standard), towerType.ToString());
			}
			catch (InvalidOperationException ex)
			{
				ShowError(ex.Message);
				return;
			}
			BuildColumns();
			TableGrid.ItemsSource = _rows;
		}

		/// <summary>
		/// One text column per column definition: its title and the unit of the table's unit
		/// system, bound to the row's value at the column's position.
		/// </summary>
		private void BuildColumns()
		{
			TableGrid.Columns.Clear();
			for (int c = 0; c < _table.Columns.Count; c++)
			{
				var units = _table.Columns[c].Units;
				var unit = _tableUnits == UnitSystem.Metric ? units.Metric : units.Imperial;
				var title = ColumnTitle(c);
				TableGrid.Columns.Add(new DataGridTextColumn
				{
					Header = string.IsNullOrEmpty(unit) ? title : $"{title} ({unit})",
					Binding = new Binding($"[{c}]")
				});
			}
		}

		/// <summary>
		/// The column's base title, else its header cells from top to bottom; the right half of a
		/// horizontal merge takes the text of the cell it continues.
		/// </summary>
		private string ColumnTitle(int c)
		{
			if (!string.IsNullOrEmpty(_table.Columns[c].BaseTitle))
				return _table.Columns[c].BaseTitle;
			var parts = new List<string>();
			for (int r = 0; r < _table.HeaderRows; r++)
			{
				var text = _table.HeaderGrid[r, c]?.Text;
				if (text == null && c > 0 && _table.HeaderGrid[r, c - 1]?.ColSpan > 1)
					text = _table.HeaderGrid[r, c - 1].Text;
				if (!string.IsNullOrEmpty(text))
					parts.Add(text);
			}
			return string.Join(" ", parts);
		}

		/// <summary>
		/// Checks the typed text with the column's rules and lists the first failure of the cell.
		/// </summary>
		private void TableGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (e.EditAction != DataGridEditAction.Commit || _table == null)
				return;
			var row = e.Row.GetIndex();
			var column = TableGrid.Columns.IndexOf(e.Column);
			var text = ((TextBox)e.EditingElement).Text;

			_errors.RemoveAll(x => x.TableId == _table.TableId && x.Row == row && x.Column == column);
			foreach (var rule in GetRules(_table.Columns[column]))
			{
				if (rule.Validate(text, out var message))
					continue;
				_errors.Add(new ValidationError
				{
					TableId = _table.TableId,
					TableTitle = _table.Title,
					Row = row,
					Column = column,
					ColumnName = (string)e.Column.Header,
					CellValue = text,
					ErrorMessage = message,
					ErrorType = rule switch
					{
						PatternValidationRule => ValidationErrorType.InvalidFormat,
						RangeValidationRule => ValidationErrorType.OutOfRange,
						ListValidationRule => ValidationErrorType.InvalidValue,
						_ => ValidationErrorType.Custom
					}
				});
				break;
			}
			ShowErrors();
		}

		/// <summary>
		/// The rules a column definition calls for, in the table's units: a number format
		/// ("0", "0.00", "0+.00") asks for a number, whole when the format has no decimals; a range
		/// (either bound may be missing) for RangeValidationRule; allowed values for
		/// ListValidationRule.
		/// </summary>
		private List<IValidationRule> GetRules(ColumnDefinition column)
		{
			var metric = _tableUnits == UnitSystem.Metric;
			var min = metric ? column.MinMetric : column.MinImperial;
			var max = metric ? column.MaxMetric : column.MaxImperial;
			var format = (metric ? column.FormatMetric : column.FormatImperial).Pattern;
			var rules = new List<IValidationRule>();

			if (column.AllowedValues.Count > 0)
				rules.Add(new ListValidationRule(column.AllowedValues.ToArray()));
			else if (!string.IsNullOrEmpty(format) && format.All(ch => "0#+.".Contains(ch)))
				rules.Add(new PatternValidationRule(format.Contains('.') ? @"^[-+]?(\d+([.,]\d*)?|[.,]\d+)$" : @"^[-+]?\d+$"));
			if (min.HasValue || max.HasValue)
				rules.Add(new RangeValidationRule(min.HasValue ? (double)min.Value : double.MinValue,
					max.HasValue ? (double)max.Value : double.MaxValue));
			return rules;
		}

		private void ShowErrors()
		{
			ErrorList.ItemsSource = _errors.Select(x => x.GetDisplayText()).ToList();
		}

		private void ClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if (_errors.Count == 0)
				return;
			if (MessageBox.Show(this, UIMessages.ConfirmClearAllErrors, AppTitle, MessageBoxButton.YesNo,
				MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;
			_errors.Clear();
			ShowErrors();
		}

		/// <summary>
		/// Switching the units converts the rows of the table shown and relabels its columns; the
		/// rows are the window's own, so the project keeps its units.
		/// </summary>
		private void UnitsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_settingUnits || UnitsBox.SelectedItem is not UnitSystem units)
				return;
			if (_project == null)
			{
				ShowInfo(UIMessages.NoProjectOpen);
				SetUnitsBox(null);
				return;
			}
			if (units == _tableUnits)
				return;

			TableGrid.CommitEdit(DataGridEditingUnit.Row, true);
			if (_table != null)
				_unitConversion.ConvertViewModels(_rows, _table, _tableUnits, units);
			_tableUnits = units;
			if (_table != null)
				BuildColumns();
		}

		private void SetUnitsBox(object units)
		{
			_settingUnits = true;
			UnitsBox.SelectedItem = units;
			_settingUnits = false;
		}

		#endregion

		private void ShowInfo(string text)
		{
			MessageBox.Show(this, text, AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void ShowError(string text)
		{
			MessageBox.Show(this, text, AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
