/*
 * Maps a bound bool to a bar background brush. True gives white at alpha 148 of 255, and anything
 * else gives opaque white, including false, null, UnsetValue or a non-bool. Each brush is built on
 * first use, frozen, and kept in a static field, so every instance returns the same object.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Prism.Setup.UX.Converter
{
    public class BarBackProvider : IValueConverter
    {
		public static BarBackProvider Instance = new BarBackProvider();

		public Brush DefaultBrush
		{
			get
			{
				if (_defaultBrush == null)
				{
					_defaultBrush = new SolidColorBrush(Colors.White);
					// Freezing makes the shared brush read-only, which WPF requires before a brush
					// can be used on threads other than the one that created it.
					_defaultBrush.Freeze();
				}
				return _defaultBrush;
			}
		}
		private static Brush _defaultBrush = null;

		public Brush GrayedBrush
		{
			get
			{
				if (_grayedBrush == null)
				{
					_grayedBrush = new SolidColorBrush(Color.FromArgb(148, 255, 255, 255));
					_grayedBrush.Freeze();
				}
				return _grayedBrush;
			}
		}
		private static Brush _grayedBrush = null;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The first clause catches null, UnsetValue and non-bool input and short-circuits, so
			// the cast in the second clause runs only on a real bool.
			if (!(value != null && value != DependencyProperty.UnsetValue && value is bool) || (!(bool)value))
			{
				return DefaultBrush;
			}
			else
			{
				return GrayedBrush;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
