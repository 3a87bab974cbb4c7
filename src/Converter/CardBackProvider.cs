/*
 * Picks a card background brush from a SummaryViewModel, with the check set per instance:
 * ExpiredInstance looks at expiry and TrialInstance at trial status. Non-summary input and cards
 * with nothing to flag get a translucent light gray. The three brushes are built lazily, frozen,
 * and held in static fields shared by both instances. The attention and errored brushes hold
 * identical color values.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Prism.Setup.UX.Converter
{
    public class CardBackProvider : IValueConverter
    {
		public static CardBackProvider ExpiredInstance = new CardBackProvider(ValidationTypes.Expiration);
		public static CardBackProvider TrialInstance = new CardBackProvider(ValidationTypes.Trial);

		public enum ValidationTypes
		{
			Expiration,
			Trial,
		}

		private ValidationTypes _validationType;

		public CardBackProvider(ValidationTypes type)
		{
			ValidationType = type;
		}

		/// <summary>
		/// Setting this on one of the static instances changes the result for every binding that
		/// uses that instance.
		/// </summary>
		public ValidationTypes ValidationType
		{
			get
			{
				return _validationType;
			}
			set
			{
				_validationType = value;
			}
		}

		public Brush DefaultBrush
		{
			get
			{
				if (_defaultBrush == null)
				{
					_defaultBrush = new SolidColorBrush(Color.FromArgb(230, 240, 240, 240));
					_defaultBrush.Freeze();
				}
				return _defaultBrush;
			}
		}
		private static Brush _defaultBrush = null;

		public Brush ErroredBrush
		{
			get
			{
				if (_erroredBrush == null)
				{
					_erroredBrush = new SolidColorBrush(Color.FromArgb(230, 250, 86, 86));
					_erroredBrush.Freeze();
				}
				return _erroredBrush;
			}
		}
		private static Brush _erroredBrush = null;

		public Brush AttentionBrush
		{
			get
			{
				if (_attentionBrush == null)
				{
					_attentionBrush = new SolidColorBrush(Color.FromArgb(230, 250, 86, 86));
					_attentionBrush.Freeze();
				}
				return _attentionBrush;
			}
		}
		private static Brush _attentionBrush = null;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue && value is SummaryViewModel))
			{
				return DefaultBrush;
			}

			var vm = value as SummaryViewModel;

			// For Expiration, IsLastWeek is tested before IsExpired, so a card matching both gets
			// AttentionBrush. Because && binds tighter than ||, the next condition reads as (Trial
			// and IsTrial) or (Expiration and IsExpired).
			if (ValidationType == ValidationTypes.Expiration && vm.IsLastWeek)
			{
				return AttentionBrush;
			}
			else if (ValidationType == ValidationTypes.Trial && vm.IsTrial || (ValidationType == ValidationTypes.Expiration && vm.IsExpired))
			{
				return ErroredBrush;
			}

			return DefaultBrush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

}
