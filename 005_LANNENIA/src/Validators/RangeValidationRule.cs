namespace LANNENIA.Validators
{
	/// <summary>
	/// Validates that a numeric value falls within a specified range
	/// </summary>
	public class RangeValidationRule : IValidationRule
	{
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public string RuleName => $"Range({MinValue}-{MaxValue})";

		public RangeValidationRule(double min, double max)
		{
			MinValue = min;
			MaxValue = max;
		}

		public bool Validate(object value, out string errorMessage)
		{
			errorMessage = null;

			// Empty or whitespace input passes here so that a blank cell is only reported by
			// RequiredFieldRule when that rule is attached.
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
				return true;  // Empty values pass (null handling checked separately)

			// Parsing uses the current culture, so a decimal comma is accepted only under a
			// culture that expects it.
			if (!double.TryParse(value.ToString(), out double numericValue))
			{
				errorMessage = "Value must be numeric";
				return false;
			}

			// Both bounds are inclusive: with a range of 0-100, values 0 and 100 pass and 100.01
			// fails.
			if (numericValue < MinValue || numericValue > MaxValue)
			{
				errorMessage = $"Value must be between {MinValue} and {MaxValue}";
				return false;
			}

			return true;
		}
	}
}
