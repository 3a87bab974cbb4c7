using System.Windows;
using System.Windows.Media;


namespace Prism.Setup.UX.Dependencies
{
    /// <summary>
    /// Class DependencyProperties.
    /// </summary>
    public class DependencyProperties
    {

        #region Image

        /// <summary>
        /// The image property
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached("Image",
            typeof(ImageSource), typeof(DependencyProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>ImageSource.</returns>
        public static ImageSource GetImage(DependencyObject d)
        {
            // A null target yields null instead of throwing; setters likewise do nothing for null.
            return d?.GetValue(ImageProperty) as ImageSource;
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetImage(DependencyObject d, ImageSource value)
        {
            d?.SetValue(ImageProperty, value);
        }

        #endregion

        #region HoverImage

        /// <summary>
        /// The hover image property
        /// </summary>
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.RegisterAttached("HoverImage",
            typeof(ImageSource), typeof(DependencyProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets the hover image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>ImageSource.</returns>
        public static ImageSource GetHoverImage(DependencyObject d)
        {
            return d?.GetValue(HoverImageProperty) as ImageSource;
        }

        /// <summary>
        /// Sets the hover image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetHoverImage(DependencyObject d, ImageSource value)
        {
            d?.SetValue(HoverImageProperty, value);
        }

        #endregion

        #region ImageHeight

        /// <summary>
        /// The image height property
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.RegisterAttached("ImageHeight",
            typeof(double), typeof(DependencyProperties));

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Double.</returns>
        public static double GetImageHeight(DependencyObject d)
        {
            // A null target reads as 0; otherwise the registered default for double applies.
            return d == null ? 0 : (double)d.GetValue(ImageHeightProperty);
        }

        /// <summary>
        /// Sets the height of the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetImageHeight(DependencyObject d, double value)
        {
            d?.SetValue(ImageHeightProperty, value);
        }

        #endregion

        #region ImageWidth

        /// <summary>
        /// The image width property
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.RegisterAttached("ImageWidth",
            typeof(double), typeof(DependencyProperties));

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Double.</returns>
        public static double GetImageWidth(DependencyObject d)
        {
            return d == null ? 0 : (double)d.GetValue(ImageWidthProperty);
        }

        /// <summary>
        /// Sets the width of the image.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetImageWidth(DependencyObject d, double value)
        {
            d?.SetValue(ImageWidthProperty, value);
        }

        #endregion

        #region PreText

        /// <summary>
        /// The pre text property
        /// </summary>
        public static readonly DependencyProperty PreTextProperty =
            DependencyProperty.RegisterAttached("PreText", typeof(string), typeof(DependencyProperties));

        /// <summary>
        /// Gets the pre text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.String.</returns>
        public static string GetPreText(DependencyObject d)
        {
            // A null target reads as empty, but an element with the value unset returns null,
            // because no default metadata is given.
            return d == null ? string.Empty : (string)d.GetValue(PreTextProperty);
        }

        /// <summary>
        /// Sets the pre text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetPreText(DependencyObject d, string value)
        {
            d?.SetValue(PreTextProperty, value);
        }

        #endregion

        #region Text
        /// <summary>
        /// The text property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(DependencyProperties));

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.String.</returns>
        public static string GetText(DependencyObject d)
        {
            return d == null ? string.Empty : (string)d.GetValue(TextProperty);
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetText(DependencyObject d, string value)
        {
            d?.SetValue(TextProperty, value);
        }
        #endregion

        #region PostText
        /// <summary>
        /// The post text property
        /// </summary>
        public static readonly DependencyProperty PostTextProperty =
            DependencyProperty.RegisterAttached("PostText", typeof(string), typeof(DependencyProperties));

        /// <summary>
        /// Gets the post text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.String.</returns>
        public static string GetPostText(DependencyObject d)
        {
            return d == null ? string.Empty : (string)d.GetValue(PostTextProperty);
        }

        /// <summary>
        /// Sets the post text.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetPostText(DependencyObject d, string value)
        {
            d?.SetValue(PostTextProperty, value);
        }

        #endregion

        #region ImageVisibility

        /// <summary>
        /// The image visibility property
        /// </summary>
        public static readonly DependencyProperty ImageVisibilityProperty = DependencyProperty.RegisterAttached("ImageVisibility",
            typeof(Visibility), typeof(DependencyProperties));

        /// <summary>
        /// Gets the image visibility.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>Visibility.</returns>
        public static Visibility GetImageVisibility(DependencyObject d)
        {
            // A null target reads as Collapsed, while an unset value on a real element returns the
            // enum default, Visible.
            return d == null ? Visibility.Collapsed : (Visibility)d.GetValue(ImageVisibilityProperty);
        }

        /// <summary>
        /// Sets the image visibility.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetImageVisibility(DependencyObject d, Visibility value)
        {
            d?.SetValue(ImageVisibilityProperty, value);
        }

        #endregion

        #region IsErrored

        /// <summary>
        /// The is errored property
        /// </summary>
        public static readonly DependencyProperty IsErroredProperty = DependencyProperty.RegisterAttached("IsErrored",
            typeof(bool), typeof(DependencyProperties));

        /// <summary>
        /// Gets the is errored.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns><c>true</c> if [is errored], otherwise <c>false</c>.</returns>
        public static bool GetIsErrored(DependencyObject d)
        {
            // A null target reads as false.
            return d != null && (bool)d.GetValue(IsErroredProperty);
        }

        /// <summary>
        /// Sets the is errored.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetIsErrored(DependencyObject d, bool value)
        {
            d?.SetValue(IsErroredProperty, value);
        }

        #endregion

        #region CustomRadius

        /// <summary>
        /// The custom radius property
        /// </summary>
        public static readonly DependencyProperty CustomRadiusProperty = DependencyProperty.RegisterAttached("CustomRadius", typeof(CornerRadius), typeof(DependencyProperties));

        /// <summary>
        /// Gets the custom radius.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>CornerRadius.</returns>
        public static CornerRadius GetCustomRadius(DependencyObject d)
        {
            if (d == null)
            {
                // A null target gets a zero corner radius.
                return new CornerRadius(0);
            }

            return (CornerRadius)d.GetValue(CustomRadiusProperty);
        }

        /// <summary>
        /// Sets the custom radius.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetCustomRadius(DependencyObject d, CornerRadius value)
        {
            d?.SetValue(CustomRadiusProperty, value);
        }

        #endregion

        #region Is

        /// <summary>
        /// Is image property
        /// </summary>
        public static DependencyProperty IsProperty = DependencyProperty.RegisterAttached("Is", typeof(bool), typeof(DependencyProperties));

        /// <summary>
        /// Gets the is.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns><c>true</c> if [is], otherwise <c>false</c>.</returns>
        public static bool GetIs(DependencyObject d)
        {
            return d != null && (bool)d.GetValue(IsProperty);
        }

        /// <summary>
        /// Sets the is.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetIs(DependencyObject d, bool value)
        {
            d?.SetValue(IsProperty, value);
        }

        #endregion

        #region Focus

        /// <summary>
        /// The focus property
        /// </summary>
        public static DependencyProperty FocusProperty = DependencyProperty.RegisterAttached("Focus", typeof(double), typeof(DependencyProperties));

        /// <summary>
        /// Gets the focus.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Double.</returns>
        public static double GetFocus(DependencyObject d)
        {
            // A null target reads as 0.5, but an unset value on an element reads as 0, because no
            // default metadata is given.
            return d == null ? 0.5 : (double)d.GetValue(FocusProperty);
        }

        /// <summary>
        /// Sets the focus.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetFocus(DependencyObject d, double value)
        {
            d?.SetValue(FocusProperty, value);
        }

        #endregion

        #region LinkForeground

        /// <summary>
        /// The LinkForeground property
        /// </summary>
        public static DependencyProperty LinkForegroundProperty = DependencyProperty.RegisterAttached("LinkForeground", typeof(Brush), typeof(DependencyProperties));

        /// <summary>
        /// Gets the LinkForeground.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>Brush.</returns>
        public static Brush GetLinkForeground(DependencyObject d)
        {
            // A null target yields a transparent brush.
            return d == null ? Brushes.Transparent : (Brush)d.GetValue(LinkForegroundProperty);
        }

        /// <summary>
        /// Sets the LinkForeground.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetLinkForeground(DependencyObject d, Brush value)
        {
            d?.SetValue(LinkForegroundProperty, value);
        }

        #endregion

        #region LinkWeight

        /// <summary>
        /// The LinkWeight property
        /// </summary>
        public static DependencyProperty LinkWeightProperty = DependencyProperty.RegisterAttached("LinkWeight", typeof(FontWeight), typeof(DependencyProperties));

        /// <summary>
        /// Gets the LinkWeight.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>FontWeight.</returns>
        public static FontWeight GetLinkWeight(DependencyObject d)
        {
            // A null target reads as Normal weight.
            return d == null ? FontWeights.Normal : (FontWeight)d.GetValue(LinkWeightProperty);
        }

        /// <summary>
        /// Sets the LinkWeight.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetLinkWeight(DependencyObject d, FontWeight value)
        {
            d?.SetValue(LinkWeightProperty, value);
        }

        #endregion


    }
}
