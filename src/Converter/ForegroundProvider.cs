using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Prism.Setup.UX.Resources;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Class ForegroundProvider.
    /// </summary>
    public class ForegroundProvider : IMultiValueConverter
    {
        /// <summary>
        /// Each brush is created once on first use and frozen, so a single instance is shared
        /// across all bindings and threads.
        /// </summary>
        private static Brush _selectedBackgroundBrush;
        private static Brush _defaultBackgroundBrush;

        private static Brush _textBrush;

        /// <summary>
        /// The instance
        /// </summary>
        public static ForegroundProvider Instance = new ForegroundProvider();

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public static Brush DefaultBackgroundBrush
        {
            get
            {
                if (_defaultBackgroundBrush == null)
                {
                    // White, used for tabs that are not the current step.
                    _defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                    _defaultBackgroundBrush.Freeze();
                }

                return _defaultBackgroundBrush;
            }
        }

        public static Brush SelectedBackgroundBrush
        {
            get
            {
                if (_selectedBackgroundBrush == null)
                {
                    // The highlight color for the tab of the current step.
                    _selectedBackgroundBrush = new SolidColorBrush(Color.FromRgb(255, 202, 4));
                    _selectedBackgroundBrush.Freeze();
                }

                return _selectedBackgroundBrush;
            }
        }

        public static Brush TextBrush
        {
            get
            {
                if (_textBrush == null)
                {
                    _textBrush = new SolidColorBrush(Color.FromRgb(91, 99, 114));
                    _textBrush.Freeze();
                }

                return _textBrush;
            }
        }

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
            // The bound values are ignored; every tab gets the same text brush.
            return ForegroundProvider.TextBrush;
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
            throw new NotImplementedException();
        }
    }
}
