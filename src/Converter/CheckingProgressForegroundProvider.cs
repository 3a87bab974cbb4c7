using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Class CheckingProgressForegroundProvider.
    /// </summary>
    public class CheckingProgressForegroundProvider : IValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static CheckingProgressForegroundProvider Instance = new CheckingProgressForegroundProvider();
        

        /// <summary>
        /// Each brush is created once, frozen and kept static, so every instance shares it.
        /// </summary>
        private static Brush _brush;
        private static Brush _errorBrush;

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public Brush Brush
        {
            get
            {
                    if (_brush == null)
{
                        _brush = new SolidColorBrush(Color.FromRgb(91, 99, 114));
                        _brush.Freeze();
}

                    return _brush;
            }
        }

        public Brush ErrorBrush
        {
            get
            {
                    if (_errorBrush == null)
                    {
                        _errorBrush = new SolidColorBrush(Color.FromRgb(250, 86, 86));
                        _errorBrush.Freeze();
                    }

                    return _errorBrush;
            }
        }

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.Object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, including unset, gives the normal brush.
            if (value == null || value == DependencyProperty.UnsetValue || !(value is bool))
            {
                return Brush;
            }

            if ((bool) value == true)
            {
                return ErrorBrush;
            }

            return Brush;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>ImageSource.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
