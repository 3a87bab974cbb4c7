/*
 * Converts the installer's InstallationState into the side image shown on a page: a checking tree
 * while Checking, one tree for DetectedAbsent or DetectedPresent, and another under Installing for
 * Applying. Every other state gives null, so no image is shown. Images come through
 * GetBitmapImage, which builds pack URIs into the WixUX assembly's resources and keeps one frozen
 * BitmapImage per URI in a static dictionary. That dictionary is separate from
 * CloudSourceProvider's cache, so a path loaded by both converters is decoded once in each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Class PivotImageProvider.
    /// </summary>
    public class PivotImageProvider : IValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static PivotImageProvider Instance = new PivotImageProvider();

        /// <summary>
        /// The cached images
        /// </summary>
        private static Dictionary<string, BitmapImage> _cachedImages = new Dictionary<string, BitmapImage>();

        /// <summary>
        /// Gets the bitmap image.
        /// </summary>
        /// <param name="localName">Name of the local.</param>
        /// <returns>BitmapImage.</returns>
        public static BitmapImage GetBitmapImage(string localName)
        {
            Uri resourceUri = GetResourceUri(localName);

            // The cache key is the absolute URI text, so two localName strings that produce the
            // same URI share one entry.
            string key = resourceUri.ToString();
            BitmapImage cachedImage;

            if (!_cachedImages.TryGetValue(key, out cachedImage))
            {
                cachedImage = new BitmapImage();
                cachedImage.BeginInit();
                cachedImage.UriSource = resourceUri;
                cachedImage.EndInit();
                // A frozen image is immutable and may be handed to bindings on any thread; the
                // same cached instance is returned to every caller.
                cachedImage.Freeze();
                _cachedImages[key] = cachedImage;
            }

            return cachedImage;
        }

        /// <summary>
        /// Gets the resource uri.
        /// </summary>
        /// <param name="localName">Name of the local.</param>
        /// <returns>Uri.</returns>
        public static Uri GetResourceUri(string localName)
        {
            if (String.IsNullOrEmpty(localName))
            {
                return null;
            }

            var uriString = string.Format("pack://application:,,,/WixUX;component/{0}", localName);

            return new Uri(uriString, UriKind.Absolute);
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
            // Null, unset or non-state values leave the image empty rather than failing the cast
            // below.
            if (value == null || value == DependencyProperty.UnsetValue || !(value is InstallationState))
            {
                return null;
            }

            InstallationState state = (InstallationState) value;

            {
                if (state == InstallationState.Checking)
                {
                    return GetBitmapImage("Resources/treeChecking_257x327.png");
                }
                else if ((state == InstallationState.DetectedAbsent) || (state == InstallationState.DetectedPresent))
                {
                    return GetBitmapImage("Resources/tree-01.png");
                }
                else if (state == InstallationState.Applying)
                {
                    return GetBitmapImage("Resources/Installing/tree-02.png");
                }
                else if (state == InstallationState.Uninstall)
                {
                    return null;
                }
                else if (state == InstallationState.Uninstalling)
                {
                    return null;
                }
                else if (state == InstallationState.Initializing || state == InstallationState.Cancel || state == InstallationState.DetectedNewer || state == InstallationState.Applied || state == InstallationState.Failed)
                {
                    return null;
                }
            }
            // Reached by any state not tested above, also giving no image.
            return null;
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
            // One-way only; calling it throws.
            throw new NotImplementedException();
        }
    }
}
