namespace LANNENIA.Validators
{
	/// <summary>
	/// Represents a single validation error at the cell level
	/// Provides context: which table, which cell, what was wrong, and why
	/// </summary>
	public class ValidationError
	{
		/// <summary>
		/// Table identifier (e.g., "TableId_MatLeg")
		/// </summary>
		public string TableId { get; set; }

		/// <summary>
		/// User-friendly table name (e.g., "Mat Legs")
		/// </summary>
		public string TableTitle { get; set; }

		/// <summary>
		/// Row index (0-based)
		/// </summary>
		public int Row { get; set; }

		/// <summary>
		/// Column index (0-based)
		/// </summary>
		public int Column { get; set; }

		/// <summary>
		/// Column name for reference
		/// </summary>
		public string ColumnName { get; set; }

		/// <summary>
		/// The value that failed validation
		/// </summary>
		public string CellValue { get; set; }

		/// <summary>
		/// Human-readable explanation of what went wrong
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Severity/Type of error
		/// </summary>
		public ValidationErrorType ErrorType { get; set; }

		/// <summary>
		/// Timestamp when this error was recorded
		/// </summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Every new error is stamped with local time at construction, so Timestamp records when
		/// the object was built and not when the rule ran.
		/// </summary>
		public ValidationError()
		{
			Timestamp = DateTime.Now;
		}

		/// <summary>
		/// Get formatted error message for display
		/// Format: [Table Name] Row X, Column 'Index': Error message (Value: 'X')
		/// </summary>
		public string GetDisplayText()
		{
			// Column is printed as its numeric index inside the quotes, not ColumnName, so a cell
			// at index 3 shows as "Column '3'".
			return $"[{TableTitle}] Row {Row}, Column '{Column}': {ErrorMessage} (Value: '{CellValue}')";
		}
	}

	/// <summary>
	/// Classification of validation errors
	/// </summary>
	public enum ValidationErrorType
	{
		/// <summary>
		/// Error categories that a rule failure can be reported under.
		/// </summary>
		OutOfRange,
		InvalidFormat,
		RequiredField,
		InvalidValue,
		NotUnique,
		Custom
	}
}
