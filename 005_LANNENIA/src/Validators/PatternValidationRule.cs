/*
 * Checks the string form of a value against a regular expression built once in the constructor.
 * Null or whitespace values pass.
 */
using System.Text.RegularExpressions;

namespace LANNENIA.Validators
{
	/// <summary>
	/// Validates that string matches a regex pattern
	/// </summary>
	public class PatternValidationRule : IValidationRule
	{
		private readonly Regex _regex;
		public string Pattern { get; }
		public string RuleName => $"Pattern({Pattern})";

		public PatternValidationRule(string pattern)
		{
			Pattern = pattern;
			// An invalid pattern throws here, when the rule is built, not during validation.
			// IsMatch matches anywhere in the string unless the pattern is anchored with ^ and $.
			_regex = new Regex(pattern);
		}

		public bool Validate(object value, out string errorMessage)
		{
			errorMessage = null;

			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
				return true;  // Empty values pass

			if (!_regex.IsMatch(value.ToString()))
			{
				errorMessage = "Value does not match expected pattern";
				return false;
			}

			return true;
		}
	}
}
