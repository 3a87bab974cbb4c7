/*
 * Converts a WPF MultiBinding's values into a Visibility. Convert takes the first
 * AdvancedViewModel among the values and then checks the branding flag for support-website access,
 * the model's IsWebSupported, and whether its WebServerType is IIS or Manual. Every path through
 * Convert ends in Visibility.Collapsed, including a null value array and a missing view model.
 * ConvertBack throws, so the binding can only run one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Setup.UX.ViewModel;
using Prism.Setup.UX.Branding;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// AdvancedNotifictionVisibilityProvider Class.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class AdvancedNotifictionVisibilityProvider : IMultiValueConverter
    {
        /// <summary>
        /// Gets a singleton instance.
        /// </summary>
        public static AdvancedNotifictionVisibilityProvider Instance = new AdvancedNotifictionVisibilityProvider();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }

            // OfType skips null entries and values of other types, so the view model may sit at
            // any position in the binding; vm is null when none is bound.
            var vm = values.OfType<AdvancedViewModel>().FirstOrDefault();
            if (BrandTools.IsSupportWebsiteAccessAllowed)
            {
                if (vm != null)
                {
                    if (vm.IsWebSupported)
                    {
                        if (vm.WebServerType == AdvancedViewModel.WebServerTypes.IIS ||
                            vm.WebServerType == AdvancedViewModel.WebServerTypes.Manual)
                        { 
                            return Visibility.Collapsed;
                        }
                    }
                }
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
