/*
 * Turns a license expiry DateTime into parts of a countdown label, with the part chosen per
 * instance. Pre gives the number, or a word on the last day; Post gives the unit word; PreSize
 * gives a font size depending on whether Pre's text parses as an integer. The gap is measured from
 * the local clock at conversion time, in whole years, then months, then days. A past expiry gives
 * null.
 */
using Prism.Setup.UX.Resources.Localized;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class ExpirationProvider : IValueConverter
    {
		public static ExpirationProvider PreInstance = new ExpirationProvider(TextTypes.Pre);
		public static ExpirationProvider PostInstance = new ExpirationProvider(TextTypes.Post);
		public static ExpirationProvider PreSizeInstance = new ExpirationProvider(TextTypes.PreSize);

		/// <summary>
		/// Both constants are 32, so NumericSize and TextSize resolve to the same point size.
		/// </summary>
		public const string NUMERIC_SIZE = "32";
		public const string TEXT_SIZE = "32";

		public enum TextTypes
		{
			Pre,
			PreSize,
			Post,
		}

		private TextTypes _textType;

		public ExpirationProvider(TextTypes type)
		{
			TextType = type;
		}

		public object TextSize
		{
			get
			{
				if (_textSize == null)
				{
					_textSize = new System.Windows.FontSizeConverter().ConvertFromString(TEXT_SIZE + "pt");
				}
				return _textSize;
			}
		}
		private static object _textSize = null;

		public object NumericSize
		{
			get
			{
				if (_numericSize == null)
				{
					_numericSize = new System.Windows.FontSizeConverter().ConvertFromString(NUMERIC_SIZE + "pt");
				}
				return _numericSize;
			}
		}
		private static object _numericSize = null;

		public TextTypes TextType
		{
			get
			{
				return _textType;
			}
			set
			{
				_textType = value;
			}
		}
		private string YearToText(int years)
		{
			if (TextType == TextTypes.Pre)
			{
				return years.ToString();
			}

			if (years == 1)
			{
				return License.summary_year;
			}

			return License.summary_years;
		}

		private string DayToText(int days)
		{
			if (days < 0)
			{
				return null;
			}

			if (days <= 1)
			{
				if (TextType == TextTypes.Pre)
				{
					if (days == 1)
					{
						return days.ToString();
					}
					return License.summary_last;
				}

				return License.summary_day;
			}

			if (TextType == TextTypes.Pre)
			{
				return days.ToString();
			}

			return License.summary_days;
		}
		private string MonthToText(int months)
		{
			if (months < 1)
			{
				return null;
			}

			if (TextType == TextTypes.Pre)
			{
				return months.ToString();
			}

			if (months == 1)
			{
				return License.summary_month;
			}

			return License.summary_months;
		}

		private string GenerateDisplayDiff(DateTime exp)
		{
			DateTime today = DateTime.Now;

			if (today > exp)
			{
				return null;
			}

			if (today.AddYears(1) <= exp)
			{
				// Only calendar years are subtracted: today in month 3 of year Y with expiry in
				// month 5 of Y+2 gives 2.
				return YearToText(exp.Year - today.Year);
			}

			if (today.AddMonths(1) < exp)
			{
				// Months wrap across a year end: today in month 11 with expiry in month 2 gives 2
				// - 11 = -9, then plus 12 = 3.
				var months = exp.Month - today.Month;
				if (months < 0)
				{
					months += 12;
				}
				return MonthToText(months);
			}

			// Days are floored, so 1.9 days shows as 1, and less than a full day shows as 0, which
			// Pre renders as summary_last.
			return DayToText((int)Math.Floor(exp.Subtract(today).TotalDays));
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (TextType == TextTypes.PreSize)
			{
				// Delegates to the shared Pre instance. A null result from a past expiry also gets
				// the numeric size.
				var text = PreInstance.Convert(value, targetType, parameter, culture);
				int num = 1;
				// if it's a number use numeric size
				if (text == null || int.TryParse(text.ToString(), out num))
				{
					return NumericSize;
				}

				// it's not, use text size
				return TextSize;
			}

			if (!(value != null && value != DependencyProperty.UnsetValue) || !(value is DateTime))
			{
				return string.Empty;
			}

			return GenerateDisplayDiff((DateTime)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
