/*
 * Maps an InstallationState to one of three outputs chosen per instance: a pack URI for the
 * welcome-button image, a pack URI for its hover image, or a localized description. Repair and
 * upgrade states get their own images and text; other states get the general images and the
 * install description. Non-state input yields UnsetValue, so the binding uses its fallback or
 * default value.
 */
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class PreWelcomeButtonProvider : IValueConverter
    {
        public static PreWelcomeButtonProvider ImageInstance = new PreWelcomeButtonProvider(Types.Image);
		public static PreWelcomeButtonProvider HoverImageInstance = new PreWelcomeButtonProvider(Types.HoverImage);
		public static PreWelcomeButtonProvider DescInstance = new PreWelcomeButtonProvider(Types.Description);

		public enum Types
		{
			Image,
			HoverImage,
			Description,
		}

		private Types _type;

		public PreWelcomeButtonProvider(Types type)
		{
			Type = type;
		}

		/// <summary>
		/// Changing Type on one of the shared static instances changes every binding that uses it.
		/// </summary>
		public Types Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue) || !(value is InstallationState))
			{
				return DependencyProperty.UnsetValue;
			}

			// Only DetectedPresent and DetectedNewer have dedicated outputs; every other state
			// falls through to the defaults below.
			switch ((InstallationState)value)
			{
				case InstallationState.DetectedPresent:
					if (Type == Types.Image)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/Repair/repair_81x75.png";
					}
					else if (Type == Types.HoverImage)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/Repair/repair_hover_81x75.png";
					}
					return WelcomeScreen.txt_continue_repair;
				case InstallationState.DetectedNewer:
					if (Type == Types.Image)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/Upgrade/upgrade_81x75.png";
					}
					else if (Type == Types.HoverImage)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/Upgrade/upgrade_hover_81x75.png";
					}
					return WelcomeScreen.txt_continue_upgrade;
			}

			// The default image comes from the All folder and, unlike the license button's
			// default, has a separate hover image.
			if (Type == Types.Image)
			{
				return "pack://application:,,,/WixUX;component/Resources/Images/All/all_81x75.png";
			}
			else if (Type == Types.HoverImage)
			{
				return "pack://application:,,,/WixUX;component/Resources/Images/All/all_hover_81x75.png";
			}

			return WelcomeScreen.txt_installPrismFenbeno_desc;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
