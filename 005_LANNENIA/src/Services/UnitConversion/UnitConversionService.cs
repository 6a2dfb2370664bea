using LANNENIA.Core.Enums;
using LANNENIA.DataAccess.Headers;
using LANNENIA.Services.Interfaces;

namespace LANNENIA.Services.UnitConversion
{
	public class UnitConversionService : IUnitConversionService
	{
		/// <summary>
		/// Converts numeric values in view model rows between unit systems (in-place modification).
		/// Uses Column.ConversionFactor to determine if conversion is needed.
		/// </summary>
		public void ConvertViewModels(
			IEnumerable<ISpreadsheetRow> viewModels,
			TableDefinition tableDefinition,
			UnitSystem fromSystem,
			UnitSystem toSystem)
		{
			// Identical unit systems leave the rows untouched.
			if (fromSystem == toSystem)
				return;  // No conversion needed

			if (tableDefinition?.Columns == null || !tableDefinition.Columns.Any())
				return;

			// Determine conversion direction
			bool isImperialToMetric = fromSystem == UnitSystem.Imperial && toSystem == UnitSystem.Metric;

			// Iterate through each ViewModel
			foreach (var viewModel in viewModels)
			{
				// Iterate through each column in the table definition
				for (int columnIndex = 0; columnIndex < tableDefinition.Columns.Count; columnIndex++)
				{
					var column = tableDefinition.Columns[columnIndex];

					// Skip columns that don't have conversion factor or don't need conversion
					if (!column.ConversionFactor.HasValue || column.ConversionFactor.Value == 0 ||
						column.ConversionFactor.Value == 1)
						continue;

					// The column's list position is used as the column ID, so Columns must be
					// ordered by ID starting at 0.
					var cellValue = viewModel.GetValue(columnIndex);
					if (cellValue == null)
						continue;

					// Only convert numeric values
					float convertedValue;
					// Every numeric value is written back as a float whatever its original type,
					// so double and decimal columns lose precision and change type.
					if (cellValue is float floatVal)
						convertedValue = ConvertValue(floatVal, column.ConversionFactor.Value, isImperialToMetric);
					else if (cellValue is double doubleVal)
						convertedValue = ConvertValue((float)doubleVal, column.ConversionFactor.Value, isImperialToMetric);
					else if (cellValue is decimal decimalVal)
						convertedValue = ConvertValue((float)decimalVal, column.ConversionFactor.Value, isImperialToMetric);
					else
						continue;  // Not a numeric type, skip

					viewModel.SetValue(columnIndex, convertedValue);
				}
			}
		}

		/// <summary>
		/// Converts a single value based on conversion factor and direction.
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="conversionFactor">Conversion multiplier (e.g., 0.0254 for inches to meters)</param>
		/// <param name="isImperialToMetric">true = Imperial to Metric (multiply), false = Metric to Imperial (divide)</param>
		/// <returns>Converted value</returns>
		private float ConvertValue(float value, decimal conversionFactor, bool isImperialToMetric)
		{
			// The decimal factor is narrowed to float, so converting a value there and back may
			// not return exactly the original number.
			float factor = (float)conversionFactor;

			if (isImperialToMetric)
			{
				// Imperial to Metric: multiply by factor
				// Example: 10 inches * 0.0254 = 0.254 meters
				return value * factor;
			}
			else
			{
				// Metric to Imperial: divide by factor
				// Example: 0.254 meters / 0.0254 = 10 inches
				return value / factor;
			}
		}
	}
}
