/*
 * Implements a WPF validation rule that accepts only strings parsing to an int of at least 1,
 * giving a separate localized error for empty, non-integer and non-positive input.
 */
using System.Globalization;
using System.Windows.Controls;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Validators
{
    public class NaturalNumberValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A direct cast, so a non-string bound value throws here instead of producing a
            // validation result.
            string nValue = (string)value;
            int nNumericValue = 0;
            ValidationResult valResult = null;

            if (string.IsNullOrEmpty(nValue))
            {
                valResult = new ValidationResult(false, Localized.Validation.error_empty);
            }
            else if (!int.TryParse(nValue, out nNumericValue))
            {
                valResult = new ValidationResult(false, Localized.Validation.error_nonNatural);
            }
            else if (nNumericValue < 1)
            {
                valResult = new ValidationResult(false, Localized.Validation.error_nonPositive);
            }
            else
            {
                valResult = ValidationResult.ValidResult;
            }

            return valResult;
        }
    }
}
