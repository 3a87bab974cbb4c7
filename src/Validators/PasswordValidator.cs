/*
 * Implements a WPF validation rule for passwords that only checks presence and a minimum length of
 * eight characters.
 */
using System.Globalization;
using System.Windows.Controls;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Validators
{
    public class PasswordValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string nValue = (string)value;
            ValidationResult valResult = null;

            if (string.IsNullOrEmpty(nValue))
            {
                valResult = new ValidationResult(false, Localized.Validation.error_empty);
            }
            else if (nValue.Length < 8)
            {
                valResult = new ValidationResult(false, Localized.Validation.error_passwordLength);
            }
            else
            {
                valResult = ValidationResult.ValidResult;
            }

            return valResult;
        }
    }
}
