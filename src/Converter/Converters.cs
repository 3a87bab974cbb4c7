/*
 * Converts setup view-model state into what the WPF bindings show: booleans, port and website
 * input, download counters, web server type, installation state and registration state become
 * text, brushes and Visibility values. Each converter exposes static instances so one object can
 * be shared by many bindings. The multi-value converters pick their view model out of the bound
 * values by type, so the order of the bound values does not matter.
 * DownloadProgressDescriptionProvider calls SizeConverter.Instance directly to format byte counts.
 * Every ConvertBack throws, so all of these converters work one way only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows;
using Prism.Setup.UX.ViewModel;
using System.Globalization;
using Prism.Setup.UX.Branding;
using Prism.Setup.UX.Resources.Localized;
using System.Windows.Media;

namespace Prism.Setup.UX.Converter
{
    /*
     * Enable command bindings only when all values in enabler bool list are true
     */
    public class BoolsProvider : IMultiValueConverter
    {
        /// <summary>
        /// Shared instance. The field is not readonly, so reassigning it changes the object that
        /// later users of the field receive.
        /// </summary>
        public static BoolsProvider AllTrueInstance = new BoolsProvider();

        /// <summary>
        /// Returns true only when every bound value is a bool and all of them are true. For
        /// example, {true, true} gives true, {true, false} gives false, and {true, "x"} gives false
        /// because only one of the two values is a bool. An empty array gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values == null || values == DependencyProperty.UnsetValue || values.Length<1)
            {
                return false;
            }
            // OfType drops null, unset and non-bool entries, so a shorter list shows that at least
            // one value was not a usable bool.
            List<bool> bools = values.OfType<bool>().ToList();

            if(bools.Count<values.Length || bools.Any(b => !b))
            {
                return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
    /*
     * Valid or invalid port header text provider
     */
    public class InvalidPortHeaderProvider : IMultiValueConverter{

        public static InvalidPortHeaderProvider Instance = new InvalidPortHeaderProvider();
        /// <summary>
        /// Returns a localized error message for the port text, or null when the port is
        /// acceptable. The checks run in a fixed order: blank, non-numeric, negative, above 65535,
        /// then already in use. So "abc" gives portNotNumeric, "-5" gives portNegative, "70000"
        /// gives portToBig, and "8080" gives portInUse only if IsPortUsed is set.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values == null || values == DependencyProperty.UnsetValue)
            {
                return null;
            }

            // Only the first AdvancedViewModel is read and the other bound values are ignored
            // here. A change in any bound value still makes the MultiBinding call Convert again.
            AdvancedViewModel advanced = values.OfType<AdvancedViewModel>().FirstOrDefault();
            if(advanced == null)
            {
                return null;
            }

            if (String.IsNullOrWhiteSpace(advanced.PortText))
            {
                return Custom.portEmpty;
            }

            int port = -1;
            // Text too large for Int32, such as "99999999999", fails TryParse and is reported as
            // not numeric rather than too big.
            if (!Int32.TryParse(advanced.PortText, out port))
            {
                return Custom.portNotNumeric;
            }


            // 0 passes the range checks and is treated as valid. The upper bound is
            // UInt16.MaxValue, 65535, and it is formatted with N0 in the current culture, for
            // example "65,535", before being placed into the portToBig text.
            if(port < 0)
            {
                return Custom.portNegative;
            }
            else if(port > UInt16.MaxValue)
            {
                return String.Format(Custom.portToBig, UInt16.MaxValue.ToString("N0"));
            }
            else if (advanced.IsPortUsed)
            {
                return Custom.portInUse;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Valid or invalid website header text provider
     */
    public class InvalidWebsiteHeaderProvider : IMultiValueConverter
    {

         public static InvalidWebsiteHeaderProvider Instance = new InvalidWebsiteHeaderProvider();
        /// <summary>
        /// Returns websiteEmpty when the website name is blank; otherwise it always returns
        /// websiteUsed. Unlike the port provider, it yields an empty string rather than null when
        /// there is no view model.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values == DependencyProperty.UnsetValue)
            {
                return String.Empty;
            }

            AdvancedViewModel advanced = values.OfType<AdvancedViewModel>().FirstOrDefault();
            if (advanced == null)
            {
                return String.Empty;
            }

            if (String.IsNullOrWhiteSpace(advanced.WebsiteName))
            {
                return Custom.websiteEmpty;
            }

            return Custom.websiteUsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Provider for the finish text
     */
    public class FinishTitleProvider : IValueConverter
    {
        public static FinishTitleProvider Instance = new FinishTitleProvider();
        /// <summary>
        /// A true value selects title_apps combined with Brand.brand_company. False, null or any
        /// non-bool value falls back to title_no_apps combined with Brand.brand.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || !(value is bool))
            {
                return BrandTools.Convert(Completed.title_no_apps, Brand.brand);
            }

            if ((bool)value)
            {
                return BrandTools.Convert(Completed.title_apps, Brand.brand_company);
            }

            return BrandTools.Convert(Completed.title_no_apps, Brand.brand);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Message text and download progress text
     */
    public class DownloadProgressDescriptionProvider : IMultiValueConverter
    {
        public static DownloadProgressDescriptionProvider Instance = new DownloadProgressDescriptionProvider();
        /// <summary>
        /// Starts from the installation Message and appends the downloaded and total sizes, filled
        /// into the message_bytes format, only while the step is Downloading. For example,
        /// Downloaded 1572864 and Total 10485760 produce "1.5 MB" and "10.0 MB".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values == DependencyProperty.UnsetValue || values.Length<1)
            {
                return string.Empty;
            }

            InstallationViewModel installation = values.OfType<InstallationViewModel>().FirstOrDefault();
            if(installation == null)
            {
                return string.Empty;
            }

            string txt = installation.Message;

            // Both counters must be positive before SizeConverter is called. This keeps a zero
            // byte count, whose logarithm is negative infinity, out of the size grouping.
            if (installation.StepIndication == InstallationViewModel.StepIndications.Downloading && installation.DownloadedProgress > 0 && installation.TotalDownloadedProgress>0)
            {
                txt += String.Format(Installing.message_bytes, SizeConverter.Instance.Convert(installation.DownloadedProgress, typeof(String), parameter, culture), SizeConverter.Instance.Convert(installation.TotalDownloadedProgress, typeof(String), parameter, culture));   
            }

            return txt;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * MB/GB converter for download progress descriptions
     */
    public class SizeConverter : IValueConverter
    {

        /// <summary>
        /// This instance is readonly, unlike the other shared instances, because
        /// DownloadProgressDescriptionProvider calls it directly.
        /// </summary>
        public static readonly SizeConverter Instance = new SizeConverter();
        /// <summary>
        /// Units step by 1024, not 1000.
        /// </summary>
        private const int MULTIPLIER = 1024;
        /// <summary>
        /// 5 is the index of PB, the last SizeGroup member, so larger sizes stay in PB.
        /// </summary>
        private const int LAST_RANK = 5;

        /// <summary>
        /// Null gives an empty string. Any other value goes through System.Convert.ToInt64, which
        /// throws for values it cannot turn into a long. The culture argument is not used;
        /// formatting uses the current culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;

            value = System.Convert.ToInt64(value);

            return GetDisplay((Int64)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Member positions 0 to 5 are the powers of 1024 that GetGroup and GetDisplay rely on.
        /// </summary>
        private enum SizeGroup
        {
            B,
            KB,
            MB,
            GB,
            TB,
            PB
        }

        private SizeGroup GetGroup(Int64 size)
        {
            // The rank is floor(log base 1024 of size). For example, 2048 gives 1.1, so KB;
            // 5368709120 gives about 3.2, so GB.
            int rank = (int)Math.Floor(Math.Log(size, MULTIPLIER));
            if (rank > LAST_RANK) rank = LAST_RANK;
            return (SizeGroup)Enum.ToObject(typeof(SizeGroup), rank);
        }

        /// <summary>
        /// Maps a group to its unit label. The default branch returns "B" for any value outside the
        /// six members.
        /// </summary>
        private string GetDisplay(SizeGroup group)
        {
            switch(group)
            {
                case SizeGroup.B:
                    return "B";

                case SizeGroup.KB:
                    return "KB";

                case SizeGroup.MB:
                    return "MB";

                case SizeGroup.GB:
                    return "GB";

                case SizeGroup.TB:
                    return "TB";

                case SizeGroup.PB:
                    return "PB";

                default:
                    return "B";
            }
        }

        private string GetDisplay(Int64 size)
        {
            // Picks the group from the size, then formats the size in that group.
            return GetDisplay(size, GetGroup(size));
        }

        private string GetDisplay(Int64 size, SizeGroup group)
        {
            // Divides by 1024 raised to the group index. For example, 5368709120 / 1024^3 = 5,
            // which is shown as "5.0 GB".
            double display = (double)size / Math.Pow(MULTIPLIER, (int)group);
            // Equals, unlike ==, treats NaN as equal to NaN, so this check does catch a NaN
            // quotient and returns an empty string.
            if (display.Equals(double.NaN)) return string.Empty;

            // "#,0.0" always keeps one decimal and adds group separators, so 1.5 MB shows as "1.5
            // MB" and 2048 bytes as "2.0 KB".
            return String.Format("{0} {1}", display.ToString("#,0.0", CultureInfo.CurrentCulture.NumberFormat), GetDisplay(group));
        }
    }

    /*
     * Web server specific message provider
     */
    public class AdvancedNotifictionProvider : IValueConverter
    {

        /// <summary>
        /// Chooses which of the three notification strings a converter instance returns for a web
        /// server type.
        /// </summary>
        public enum TextParts{ Pre, Text, Post};
        private TextParts _textPart;

        /// <summary>
        /// The parameterless constructor defaults to the Pre part.
        /// </summary>
        public AdvancedNotifictionProvider() : this(TextParts.Pre)
        {
        }

        public AdvancedNotifictionProvider(TextParts tParts)
        {
            // Goes through the property setter. TextPart stays publicly settable afterwards, so
            // changing it on a shared instance affects every user of that instance.
            TextPart = tParts;
        }

        public TextParts TextPart
        {
            get { return _textPart; }
            set { _textPart = value; }
        }

        /// <summary>
        /// Instance and PreInstance are separate objects that both return the Pre part.
        /// </summary>
        public static AdvancedNotifictionProvider Instance = new AdvancedNotifictionProvider();
        public static AdvancedNotifictionProvider PreInstance = new AdvancedNotifictionProvider();
        public static AdvancedNotifictionProvider PostInstance = new AdvancedNotifictionProvider(TextParts.Post);
        public static AdvancedNotifictionProvider TextInstance = new AdvancedNotifictionProvider(TextParts.Text);

        /// <summary>
        /// Returns the pre, text or post notification for the Manual and IIS web server types. A
        /// null value, a non-WebServerTypes value, or any other web server type yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || !(value is AdvancedViewModel.WebServerTypes))
            {
                return null;
            }

            switch((AdvancedViewModel.WebServerTypes)value)
            {
                case AdvancedViewModel.WebServerTypes.Manual:
                    switch(TextPart)
                    {
                        case TextParts.Pre:
                            return Custom.notification_manual_pre;

                        case TextParts.Post:
                            return Custom.notification_manual_post;

                        case TextParts.Text:
                            return Custom.notification_manual_text;

                        default:
                            return null;
                    }
                 
                case AdvancedViewModel.WebServerTypes.IIS:
                    switch (TextPart)
                    {
                        case TextParts.Pre:
                            return Custom.notification_iis_pre;

                        case TextParts.Post:
                            return Custom.notification_iis_post;

                        case TextParts.Text:
                            return Custom.notification_iis_text;

                        default:
                            return null;
                    }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Provider for registration success text
     */
    public class SuccsessfullyRegistreationProvider : IValueConverter
    {
        public static SuccsessfullyRegistreationProvider Instance = new SuccsessfullyRegistreationProvider();
        /// <summary>
        /// True fills txtSuccessfullyActivate with the brand and the trial text. False fills it
        /// with the brand and an empty string. A non-bool value returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || !(value is bool))
            {
                return null;
            }

            if ((bool)value)
            {
                return String.Format(License.txtSuccessfullyActivate, Brand.brand, License.txtSuccessfullyTrial);
            }

            return String.Format(License.txtSuccessfullyActivate, Brand.brand, "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Back color provider for login page template links
     */
    public class registratiobBackProvider : IValueConverter
    {
        /// <summary>
        /// These brushes are public instance fields, so each instance owns its own pair. The shared
        /// Instance's brushes are used by every binding that goes through it.
        /// </summary>
        public System.Windows.Media.Brush DEFAULT = new SolidColorBrush( System.Windows.Media.Colors.RoyalBlue);
        public System.Windows.Media.Brush HIGHLIGHT = new SolidColorBrush( System.Windows.Media.Colors.DarkBlue);
        public static registratiobBackProvider Instance = new registratiobBackProvider();
        /// <summary>
        /// The converter parameter must exactly equal one of the localized link texts
        /// (txt_register, txt_serialNumber or txt_firewalled). A link is highlighted only when its
        /// text matches and the registration state is the one tied to that text. For example,
        /// parameter txt_serialNumber with state SerialNumber returns HIGHLIGHT.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || parameter == null || !(parameter is String) || String.IsNullOrWhiteSpace((String)parameter))
            {
                return DEFAULT;
            }

            // The value must be a RegistrationState; this cast throws for any other non-null type.
            RegistrationState registration = (RegistrationState)value;
            // This is an exact equality test, unlike the flag-mask test in
            // StateVisibilityProvider, so a combined state value does not match.
            if ((String)parameter == License.txt_register && registration == RegistrationState.SignIn)
            {
                return HIGHLIGHT;
            }

            if ((String)parameter == License.txt_serialNumber && registration == RegistrationState.SerialNumber)
            {
                return HIGHLIGHT;
            }

            if ((String)parameter == License.txt_firewalled && registration == RegistrationState.FireWalled)
            {
                return HIGHLIGHT;
            }

            return DEFAULT;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /*
     * Cancel button visibility provider
     */
    public class CancelButtonVisibilityProvider : IMultiValueConverter
    {

        public static CancelButtonVisibilityProvider Instance = new CancelButtonVisibilityProvider();
        /// <summary>
        /// The cancel button is visible when there is no view model and in any state not listed
        /// here. During Registration it is hidden only while the license view model shows an alert
        /// prompt.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values == null || values == DependencyProperty.UnsetValue)
            {
                return Visibility.Visible;
            }

            InstallationViewModel installation = values.OfType<InstallationViewModel>().FirstOrDefault();
            if(installation == null)
            {
                return Visibility.Visible;
            }

            switch(installation.State)
            {
                case InstallationState.Initializing:
                case InstallationState.Uninstall:
                case InstallationState.Uninstalling:
                case InstallationState.Uninstaled:
                case InstallationState.Cancel:
                case InstallationState.Applying:
                case InstallationState.Applied:
                    return Visibility.Collapsed;

                case InstallationState.Registration:
                    if(installation.LicenseViewModel != null && installation.LicenseViewModel.IsAlertPrompt)
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;

                case InstallationState.Checking:
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Get visibility dependent on installation state
     */
    public class StateToBarVisibilityProvider : IValueConverter
    {
        public static StateToBarVisibilityProvider Instance = new StateToBarVisibilityProvider();
        /// <summary>
        /// Collapses the bar in the listed states. It shows the bar for every other state and for a
        /// missing or non-state value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || value == DependencyProperty.UnsetValue || !(value is InstallationState))
            {
                return Visibility.Visible;
            }

            switch((InstallationState)value)
            {
                case InstallationState.Initializing:
                case InstallationState.PreWelcomeScreen:
                case InstallationState.Registration:
                case InstallationState.Uninstall:
                case InstallationState.Uninstalling:
                case InstallationState.Cancel:
                case InstallationState.Failed:
                    return Visibility.Collapsed;

                default:
                    return Visibility.Visible;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Get visibility dependent on installation state
     */
    public class StateToLicenseBarVisibilityProvider : IValueConverter
    {
        public static StateToLicenseBarVisibilityProvider Instance = new StateToLicenseBarVisibilityProvider();
        /// <summary>
        /// Hidden keeps the bar's layout space and Collapsed removes it, so the three outcomes lay
        /// out differently.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || !(value is InstallationState))
            {
                return Visibility.Visible;
            }

            bool isReactivation = false;

            // The reactivation flag is read from the root view model through WixUx.View, not
            // through the binding. A change to IsReactivateOnly alone does not re-run this
            // converter; only a change to the bound state does.
            if (WixUx.View != null)
            {
                RootViewModel rootVm = WixUx.View.DataContext as RootViewModel;
                if (rootVm != null)
                    isReactivation = rootVm.InstallationViewModel.IsReactivateOnly;
            }

            switch ((InstallationState)value)
            {
                case InstallationState.Initializing:
                case InstallationState.Cancel:
                    // Initializing and Cancel show the license bar only in reactivate-only mode;
                    // otherwise it is hidden but keeps its space.
                    return isReactivation ? Visibility.Visible : Visibility.Hidden;
                case InstallationState.Uninstall:
                case InstallationState.Uninstalling:
                case InstallationState.Failed:
                    return Visibility.Hidden;
                case InstallationState.PreWelcomeScreen:
                case InstallationState.Registration:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /*
     * Get visibility dependent on registration state
     */
    public class StateVisibilityProvider : IValueConverter
    {

        /// <summary>
        /// SignInInstance uses a mask of two flags, so both CloudEntry and SignIn states make its
        /// content visible.
        /// </summary>
        public static StateVisibilityProvider SignInInstance = new StateVisibilityProvider(RegistrationState.CloudEntry | RegistrationState.SignIn);
        public static StateVisibilityProvider NewUserInstance = new StateVisibilityProvider(RegistrationState.NewUser);
        public static StateVisibilityProvider FirewallInstance = new StateVisibilityProvider(RegistrationState.FireWalled);

        private RegistrationState _state;
        public StateVisibilityProvider(RegistrationState state)
        {
            State = state;
        }

        /// <summary>
        /// State is the mask a value is tested against. It is publicly settable, so changing it on
        /// one of the shared static instances affects every binding that uses that instance.
        /// </summary>
        public RegistrationState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || value == DependencyProperty.UnsetValue || !(value is RegistrationState))
            {
                return Visibility.Collapsed;
            }

            RegistrationState state = (RegistrationState)value;
            // Visible when every bit set in the value is also set in State. For example,
            // SignInInstance shows for SignIn or CloudEntry. A value whose numeric value is zero
            // passes for every mask.
            if((state & State) == state)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
