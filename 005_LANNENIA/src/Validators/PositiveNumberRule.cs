namespace LANNENIA.Validators
{
	/// <summary>
	/// Validates that a value is a positive number (greater than 0)
	/// </summary>
	public class PositiveNumberRule : IValidationRule
	{
		public string RuleName => "PositiveNumber";

		public bool Validate(object value, out string errorMessage)
		{
			errorMessage = null;

			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
				return true;  // Empty values pass

			if (!double.TryParse(value.ToString(), out double numericValue))
			{
				errorMessage = "Value must be numeric";
				return false;
			}

			// Zero fails along with negatives; blank cells still pass through the earlier check.
			if (numericValue <= 0)
			{
				errorMessage = "Value must be positive";
				return false;
			}

			return true;
		}
	}
}
