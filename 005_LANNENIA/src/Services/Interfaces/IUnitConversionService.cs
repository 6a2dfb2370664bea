using LANNENIA.Core.Enums;
using LANNENIA.DataAccess.Headers;

namespace LANNENIA.Services.Interfaces
{
	/// <summary>
	/// Converts spreadsheet row values between unit systems.
	/// </summary>
	public interface IUnitConversionService
	{
		/// <summary>
		/// Converts values in place on the given rows using the column definitions of the table.
		/// </summary>
		void ConvertViewModels(
			IEnumerable<ISpreadsheetRow> viewModels,
			TableDefinition tableDefinition,
			UnitSystem fromSystem,
			UnitSystem toSystem);
	}
}
