using LANNENIA.DataAccess.Headers;

namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Handles formatting and styling of spreadsheet cells.
	/// </summary>
	public interface ISpreadsheetStyler
	{
		/// <summary>
		/// Each call styles one area of the table: the title, headers, data or units.
		/// </summary>
		void ApplyTitleStyle(TableDefinition table);
		void ApplyHeaderStyle(TableDefinition table);
		void ApplyDataAreaStyle(TableDefinition table);
		void ApplyUnitStyle(TableDefinition table);
	}
}
