using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Class AppArrowsVibilityProvider.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class AppArrowsVibilityProvider : IMultiValueConverter
    {
        /// <summary>
        /// First and Last select which rule Convert applies to the same three booleans.
        /// </summary>
        public enum Positions { First, Last }

        private Positions _position;

        /// <summary>
        /// Shared instances so bindings can reference one converter per rule instead of creating
        /// new ones.
        /// </summary>
        public static AppArrowsVibilityProvider FirstInstance = new AppArrowsVibilityProvider(Positions.First);

        public static AppArrowsVibilityProvider LastInstance = new AppArrowsVibilityProvider(Positions.Last);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pos">pos</param>
        public AppArrowsVibilityProvider(Positions pos)
        {
            Position = pos;
        }

        /// <summary>
        /// Position
        /// </summary>
        public Positions Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts to visibilty based on values and selected position.
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns><see cref="Visibility.Collapsed"/>, if inputs are invalid or combination of values and position
        /// are not allowed, <see cref="Visibility.Visible"/> otherwise</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly three booleans are required. Anything missing, unset or of another type
            // hides the arrow rather than throwing during binding.
            if (values == null ||
                values == DependencyProperty.UnsetValue ||
                values.Length != 3 ||
                values.Any(v => v == null || v == DependencyProperty.UnsetValue || v is bool == false))
            {
                return Visibility.Collapsed;
            }

            // Every value is a bool after the check above, so OfType keeps all three in binding
            // order and the indices below match the binding positions.
            bool[] vals = values.OfType<bool>().ToArray();
            switch (Position)
            {
                case Positions.First:
                    // First is visible only when the first value is true and at least one of the
                    // other two is true. For example, (true, false, true) shows it and (false,
                    // true, true) hides it.
                    if (vals[0] && (vals[1] || vals[2]))
                    {
                        return Visibility.Visible;
                    }
                    break;
                case Positions.Last:
                    // Last ignores the first value and needs both of the others. For example,
                    // (false, true, true) shows it and (true, true, false) hides it.
                    if (vals[1] && vals[2])
                    {
                        return Visibility.Visible;
                    }
                    break;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converts back not supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.Object[].</returns>
        /// <exception cref="System.NotImplementedException">Converts back not supported</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
