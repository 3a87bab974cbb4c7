using System.Globalization;
using Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Branding
{
    /// <summary>
    /// What the brand resources say about the brand the setup is shipped under.
    /// </summary>
    public static class BrandTools
    {
        /// <summary>
        /// The product's own brand; any other brand name in the resources is a rebranded build.
        /// </summary>
        public const string OwnBrand = "Fenbeno";

        public static bool IsRebranded
        {
            get { return Brand.brand != OwnBrand; }
        }

        /// <summary>
        /// Links to the brand's support site are shown only for the product's own brand.
        /// </summary>
        public static bool IsSupportWebsiteAccessAllowed
        {
            get { return !IsRebranded; }
        }

        /// <summary>
        /// Fills a resource text's format items ({0} the brand, then the other values).
        /// </summary>
        public static string Convert(string format, params object[] values)
        {
            return string.Format(CultureInfo.CurrentCulture, format, values);
        }
    }
}
