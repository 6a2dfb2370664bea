namespace LANNENIA.Validators
{
	/// <summary>
	/// Validates that a value is not null, empty, or whitespace
	/// </summary>
	public class RequiredFieldRule : IValidationRule
	{
		public string RuleName => "Required";

		public bool Validate(object value, out string errorMessage)
		{
			errorMessage = null;

			// This is the only shown rule that fails on null, empty or whitespace-only values.
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
			{
				errorMessage = "Field is required";
				return false;
			}

			return true;
		}
	}
}
