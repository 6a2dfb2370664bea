namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Populates Excel cells with data rows.
	/// </summary>
	public interface ISpreadsheetDataPopulator
	{
		/// <summary>
		/// Writes rows, clears them, and reads them back; the factory creates one new row object
		/// for each extracted row.
		/// </summary>
		void PopulateData(IEnumerable<ISpreadsheetRow> dataRows);
		void ClearData();
		IEnumerable<ISpreadsheetRow> ExtractData(Func<ISpreadsheetRow> rowFactory);
	}
}
