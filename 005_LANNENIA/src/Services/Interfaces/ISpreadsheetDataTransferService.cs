using LANNENIA.DataAccess.Headers;

namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Handles extraction of data from spreadsheet sheets into ViewModel collections.
	/// </summary>
	public interface ISpreadsheetDataTransferService
	{
		/// <summary>
		/// Extracts sheet rows for the table into the given target collection, creating each row
		/// with the factory.
		/// </summary>
		void TransferFromSpreadsheet(
			TableDefinition table,
			ICollection<ISpreadsheetRow> targetCollection, Func<ISpreadsheetRow> rowFactory);
	}
}
