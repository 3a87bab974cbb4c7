/*
 * Maps the installer state to a cloud background image: a gray rain-cloud picture for Failed, no
 * image for Applied, and a plain gray cloud for every other state. Images load from pack URIs into
 * the WixUX assembly's resources through GetBitmapImage. That method keeps one frozen BitmapImage
 * per URI in a static cache that all three static instances share.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Prism.Setup.UX.Converter
{
    public class CloudSourceProvider : IValueConverter
    {
        /// <summary>
        /// The three instances differ only in the SizeType passed to the constructor.
        /// </summary>
        public static CloudSourceProvider SmallInstance = new CloudSourceProvider(SizeTypes.Small);
        public static CloudSourceProvider BigInstance = new CloudSourceProvider(SizeTypes.Big);
        public static CloudSourceProvider WildcardInstance = new CloudSourceProvider(SizeTypes.Wildcard);

        public enum SizeTypes { Small, Big, Wildcard};
        private SizeTypes _sizeType;
        private static Dictionary<string, BitmapImage> _cachedImages = new Dictionary<string, BitmapImage>();

        public double FIT_WIDTH_SMALL = 131;
        public double FIT_WIDTH_BIG = 220;


        public CloudSourceProvider(SizeTypes sType)
        {
            this.SizeType = sType;
        }

        public CloudSourceProvider.SizeTypes SizeType
        {
            get
            {
                return _sizeType;
            }
            set
            {
                _sizeType = value;
            }
        }

        public static BitmapImage GetBitmapImage(string localName)
        {
            Uri resourceUri = GetResourceUri(localName);
            string key = resourceUri.ToString();
            BitmapImage cachedImage;
            // The key is the full pack URI string, so repeated conversions for the same path reuse
            // one decoded image.
            if (!_cachedImages.TryGetValue(key, out cachedImage))
            {
                cachedImage = new BitmapImage();
                cachedImage.BeginInit();
                cachedImage.UriSource = resourceUri;

                cachedImage.EndInit();
                // Freezing makes the image read-only, which WPF requires before a Freezable can be
                // used from threads other than the one that created it.
                cachedImage.Freeze();
                _cachedImages[key] = cachedImage;
            }

            return cachedImage;
        }

        public static Uri GetResourceUri(string localName)
        {
            if (String.IsNullOrEmpty(localName))
            {
                return null;
            }

            var uriString = string.Format("pack://application:,,,/WixUX;component/{0}", localName);

            return new Uri(uriString, UriKind.Absolute);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, unset or non-state values give null, leaving the image source empty.
            if (value == null || value == DependencyProperty.UnsetValue || !(value is InstallationState))
            {
                return null;
            }
            InstallationState state = (InstallationState)value;

            if(state == InstallationState.Failed)
            {
                    return GetBitmapImage("Resources/98-error/rain-cloud-big-15%gray.png");
            }
            else if (state == InstallationState.Applied)
            {
                return null;
            }

                return GetBitmapImage("Resources/99- common/cloud-nonVector-gray10%.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
