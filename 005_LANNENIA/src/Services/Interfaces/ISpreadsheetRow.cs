namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Interface for data rows that can be populated to spreadsheet.
	/// Repositories and ViewModels implement this to be spreadsheet-aware.
	/// </summary>
	public interface ISpreadsheetRow
	{
		/// <summary>
		/// Gets the value for a column by its ID from DataAccess TableDefinition.
		/// </summary>
		/// <param name="columnId">Column ID from the table definition</param>
		/// <returns>The value to place in the cell</returns>
		object GetValue(int columnId);

		/// <summary>
		/// Sets the value for a column by its ID from DataAccess TableDefinition.
		/// </summary>
		/// <param name="columnId">Column ID from the table definition</param>
		/// <param name="value">The value to set</param>
		void SetValue(int columnId, object value);
	}
}
