using LANNENIA.DataAccess.Headers;

namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Manages spreadsheet layout changes including column widths,
	/// text wrapping, and other dynamic layout adjustments.
	/// </summary>
	public interface ISpreadsheetLayoutManager
	{
		/// <summary>
		/// Layout operations take the table definition; freezing takes a count of header rows.
		/// </summary>
		void ConfigureLayout(TableDefinition table);
		void FreezeHeaderRows(int headerRows);
		void AutoFitColumns(TableDefinition table);
		void ConfigureColumnWidths(TableDefinition table);
	}
}
