/*
 * Accepts a value only when its string form is in a fixed set of allowed strings, ignoring case.
 * Null or blank values pass, so RequiredFieldRule is the rule that rejects empty cells.
 */
using System.Collections.Generic;

namespace LANNENIA.Validators
{
	/// <summary>
	/// Validates that value is in a predefined list
	/// </summary>
	public class ListValidationRule : IValidationRule
	{
		private readonly HashSet<string> _allowedValues;
		public string RuleName => "List";

		public ListValidationRule(params string[] allowedValues)
		{
			// OrdinalIgnoreCase makes "a" match "A", and entries that differ only in case collapse
			// into one entry.
			_allowedValues = new HashSet<string>(allowedValues, StringComparer.OrdinalIgnoreCase);
		}

		public bool Validate(object value, out string errorMessage)
		{
			errorMessage = null;

			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
				return true;  // Empty values pass

			if (!_allowedValues.Contains(value.ToString()))
			{
				errorMessage = $"Value must be one of: {string.Join(", ", _allowedValues)}";
				return false;
			}

			return true;
		}
	}
}
