/*
 * Picks the background brush for a tab header in a multi-binding. The first bound value is the
 * installer's InstallationState and the second is the tab's caption text, which is matched against
 * the localized tab captions. A tab gets ForegroundProvider's selected brush only while the state
 * belongs to that tab's step, and the default brush otherwise, so for any given state at most one
 * of the four captions is highlighted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Prism.Setup.UX.Resources;
using Prism.Setup.UX.ViewModel;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Class BackgroundProvider.
    /// </summary>
    public class BackgroundProvider : IMultiValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static BackgroundProvider Instance = new BackgroundProvider();


        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.Object.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than at least two values, with a state first and a string second,
            // yields the default brush instead of failing on the casts below; this covers a
            // binding whose sources have not resolved yet.
            if (values == null || values == DependencyProperty.UnsetValue || values.Length < 2 || !(values[0] is InstallationState) || !(values[1] is string))
            {
                return ForegroundProvider.DefaultBackgroundBrush;
            }

            InstallationState state = (InstallationState)values[0];
            string text = (string)values[1];


            // Captions are compared by exact string equality with the localized resources, so a
            // caption that differs in any character reaches the final default return.
            if (text == Localized.Bar.tab_welcome)
            {
                // Welcome stays highlighted through every detection result and
                // AdvanceInstallation; for example, state DetectedNewer with caption tab_welcome
                // gives the selected brush.
                if (state == InstallationState.DetectedAbsent || state == InstallationState.DetectedNewer || state == InstallationState.DetectedPresent || state == InstallationState.AdvanceInstallation)
                {
                    return ForegroundProvider.SelectedBackgroundBrush;
                }

                return ForegroundProvider.DefaultBackgroundBrush;
            }
            else if (text == Localized.Bar.tab_downloadandinstall)
            {
                if (state == InstallationState.ProceedInstallation || state == InstallationState.Applying)
                {
                    return ForegroundProvider.SelectedBackgroundBrush;
                }

                return ForegroundProvider.DefaultBackgroundBrush;
            }
            else if (text == Localized.Bar.tab_checkcomponents)
            {
                // For example, Checking highlights only this caption; the same state with
                // tab_welcome falls to that branch's default return.
                if (state == InstallationState.Checking)
                {
                    return ForegroundProvider.SelectedBackgroundBrush;
                }

                return ForegroundProvider.DefaultBackgroundBrush;
            }
            else if (text == Localized.Bar.tab_finish)
            {
                if (state == InstallationState.Applied)
                {
                    return ForegroundProvider.SelectedBackgroundBrush;
                }

                return ForegroundProvider.DefaultBackgroundBrush;
            }

            return ForegroundProvider.DefaultBackgroundBrush;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>ImageSource.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way, and a binding that writes back through it throws.
            throw new NotImplementedException();
        }
    }
}
