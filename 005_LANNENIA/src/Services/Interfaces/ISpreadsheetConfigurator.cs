using LANNENIA.DataAccess.Headers;

namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Configures Excel workbook headers and formatting.
	/// Receives TableDefinition with full metadata.
	/// </summary>
	public interface ISpreadsheetConfigurator
	{
		/// <summary>
		/// Sets up the worksheet for a table from its full definition.
		/// </summary>
		void ConfigureWorksheet(TableDefinition table);
		bool WorksheetExists(string tableId);
		bool WorkSheetNewAdded();
	}
}
