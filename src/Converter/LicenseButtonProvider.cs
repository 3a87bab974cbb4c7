/*
 * Maps an InstallationState to one of three outputs chosen per instance: a pack URI for the button
 * icon, a pack URI for its hover icon, or a localized header. Repair and upgrade states get their
 * own icon and text; other states get the unbox icon and the install text. Non-state input yields
 * UnsetValue, so the binding uses its fallback or default value.
 */
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class LicenseButtonProvider : IValueConverter
    {
        public static LicenseButtonProvider ImageInstance = new LicenseButtonProvider(Types.Image);
		public static LicenseButtonProvider HoverImageInstance = new LicenseButtonProvider(Types.HoverImage);
		public static LicenseButtonProvider HeaderInstance = new LicenseButtonProvider(Types.Header);

		public enum Types
		{
			Image,
			HoverImage,
			Header,
		}

		private Types _type;

		public LicenseButtonProvider(Types type)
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
						return "pack://application:,,,/WixUX;component/Resources/Images/License/repair_32x32.png";
					}
					else if (Type == Types.HoverImage)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/License/repair_hover_32x32.png";
					}
					return Repair.btn_header;
				case InstallationState.DetectedNewer:
					if (Type == Types.Image)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/License/upgrade_32x32.png";
					}
					else if (Type == Types.HoverImage)
					{
						return "pack://application:,,,/WixUX;component/Resources/Images/License/upgrade_hover_32x32.png";
					}
					return Upgrade.btn_header;
			}

			// Image and HoverImage both point to the same picture here, so the default button
			// shows no change on hover.
			if (Type == Types.Image)
			{
				return "pack://application:,,,/WixUX;component/Resources/Images/License/unbox_32x32.png";
			}
			else if (Type == Types.HoverImage)
			{
				return "pack://application:,,,/WixUX;component/Resources/Images/License/unbox_32x32.png";
			}

			return WelcomeScreen.txt_installPrismFenbeno;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
