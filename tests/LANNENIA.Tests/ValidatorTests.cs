/*
 * Runs each validation rule against good, bad and blank input through one theory, with Rule
 * mapping a short name to a configured rule instance.
 */
using LANNENIA.Validators;

namespace LANNENIA.Tests;

public class ValidatorTests
{
    private static IValidationRule Rule(string name) => name switch
    {
        "required" => new RequiredFieldRule(),
        "range" => new RangeValidationRule(0, 100),
        "positive" => new PositiveNumberRule(),
        "list" => new ListValidationRule("A", "V"),
        "pattern" => new PatternValidationRule(@"^\d+[A-Z]$"),
        _ => throw new ArgumentException(name)
    };

    [Theory]
    [InlineData("required", "x", null)]
    [InlineData("required", null, "Field is required")]
    [InlineData("required", "  ", "Field is required")]
    [InlineData("range", "100", null)]                      // bounds are inclusive
    [InlineData("range", "100.01", "Value must be between 0 and 100")]
    [InlineData("range", "abc", "Value must be numeric")]
    [InlineData("range", " ", null)]
    [InlineData("positive", "0.5", null)]
    [InlineData("positive", "0", "Value must be positive")]
    [InlineData("positive", "x", "Value must be numeric")]
    [InlineData("positive", "", null)]
    [InlineData("list", "v", null)]                         // case is ignored
    [InlineData("list", "Q", "Value must be one of: A, V")]
    [InlineData("list", null, null)]
    [InlineData("pattern", "12A", null)]
    [InlineData("pattern", "12a", "Value does not match expected pattern")]
    [InlineData("pattern", "", null)]
    public void Rule_AcceptsGoodAndBlank_RejectsBad(string rule, string value, string expectedError)
    {
        bool valid = Rule(rule).Validate(value, out var error);

        // Comparing the pair checks, in every case here, that a valid result comes with a null
        // error and a failure with the exact message. Blank input passes every rule but the
        // required one.
        Assert.Equal((expectedError == null, expectedError), (valid, error));
    }
}
