/*
 * Maps a bound bool to a bar border brush. True gives a dark gray at alpha 136 of 255, and
 * anything else gives opaque light gray (217, 217, 217), including null, UnsetValue or a non-bool.
 * Each brush is created once on first read, frozen, and shared through a static field by all
 * instances.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Prism.Setup.UX.Converter
{
    public class BarBorderBrushProvider : IValueConverter
    {
		public static BarBorderBrushProvider Instance = new BarBorderBrushProvider();
		
		public Brush DefaultBrush
		{
			get
			{
				if (_defaultBrush == null)
				{
					_defaultBrush = new SolidColorBrush(Color.FromRgb(217, 217, 217));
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
					_grayedBrush = new SolidColorBrush(Color.FromArgb(136, 77, 77, 77));
					_grayedBrush.Freeze();
				}
				return _grayedBrush;
			}
		}
		private static Brush _grayedBrush = null;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// When value is not a bool, the left clause is already true, so the right-hand cast to
			// bool is never evaluated.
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
