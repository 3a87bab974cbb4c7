/*
 * Chooses the caption of the finish page button from a bool. True gives the continue caption after
 * BrandTools.Convert combines it with the localized brand string. False, null, an unset value or
 * any non-bool gives the close caption.
 */
using Prism.Setup.UX.Branding;
using Prism.Setup.UX.Resources;
using Prism.Setup.UX.ViewModel;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Converter
{
    public class FinishButtonTextProvider : IValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static FinishButtonTextProvider Instance = new FinishButtonTextProvider();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || !(value is bool))
            {
                return Localized.Completed.btn_caption_close;
            }
            else if ((bool)value == true)
            {
                return BrandTools.Convert(Localized.Completed.btn_caption_continue, Localized.Brand.brand);
            }
            return Localized.Completed.btn_caption_close;
        }

        /// <summary>
        /// One-way only; calling it throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
