/*
 * Implements a WPF validation rule for email input. IsMailValid first requires a match against a
 * pattern of the form local-part@label followed by one or more dot suffixes of at least two word
 * characters, then also requires that System.Net.Mail.MailAddress can parse the text. Validate
 * runs this check on the bound value.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Validators
{
    public class EmailValidator : ValidationRule
    {
        public static bool IsMailValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                var regexMatch = System.Text.RegularExpressions.Regex.Match(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
                if (regexMatch.Success)
                {
                    // The object is never used; any parse exception it throws lands in the catch
                    // below and yields false.
                    var mailAddress = new System.Net.Mail.MailAddress(email);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value passes, but an empty or blank string reaches IsMailValid and fails.
            if ((value == null) || (value == DependencyProperty.UnsetValue) || IsMailValid(value.ToString()))
            {
                // DependencyProperty.UnsetValue means that the view model hasn't yet been set to a value.
                // We should not show an error in this case.
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(
                false,
                Localized.Validation.error_emailValidation
                );
        }
    }
}
