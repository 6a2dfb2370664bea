namespace LANNENIA.Validators
{
	/// <summary>
	/// Interface for cell-level validation rules
	/// Rule checks WHATEVER logic you want (numeric range, required field, pattern, etc.)
	/// </summary>
	public interface IValidationRule
	{
		/// <summary>
		/// Validates a value according to specific rule logic
		/// </summary>
		/// <param name="value">Value to validate</param>
		/// <param name="errorMessage">Out: Error message if validation fails</param>
		/// <returns>true if valid, false if invalid</returns>
		bool Validate(object value, out string errorMessage);

		/// <summary>
		/// Rule name for debugging/logging
		/// </summary>
		string RuleName { get; }
	}
}
