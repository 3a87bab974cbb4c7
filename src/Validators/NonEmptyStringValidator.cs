/*
 * Implements a WPF validation rule that rejects null, empty or whitespace-only strings.
 */
using System.Globalization;
using System.Windows.Controls;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Validators
{
    public class NonEmptyStringValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The cast fails for a non-string value, so only string bindings are supported.
            if (string.IsNullOrWhiteSpace((string)value))
            {
                return new ValidationResult(false, Localized.Validation.error_empty);
            }

            return ValidationResult.ValidResult;
        }
    }
}
