using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Prism.Setup.UX.View
{
    public partial class WelcomeScreenUserControl : UserControl
    {
        /// <summary>
        /// Created once by the converter and reused for the welcome step.
        /// </summary>
        public WelcomeScreenUserControl()
        {
            this.InitializeComponent();
        }
        Window _hostingWindow;
        public Window HostingWindow
        {
            get
            {
                if (_hostingWindow == null)
                {
                    _hostingWindow = Window.GetWindow(this);
                }
                return _hostingWindow;
            }
        }

        /// <summary>
        /// Placement is Custom in the XAML, so the popup has no position until the callback below
        /// is set.
        /// </summary>
        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {
            var pp = sender as Popup;
            if (pp == null || HostingWindow == null)
            {
                return;
            }
            // Attached once: a later Loaded of the same popup adds no second window handler.
            pp.Loaded -= Popup_Loaded;

            // Explanation of why this is done afterwards: https://github.com/dotnet/wpf/issues/951
            if (pp.CustomPopupPlacementCallback == null)
            {
                // Set only when empty, so a repeated Loaded keeps the existing callback. The
                // popup's corner goes 17 px left of the target's right edge, raised by half the
                // popup height. For example, a 100 px wide target and a 40 px tall popup give the
                // point (83, -20).
                pp.CustomPopupPlacementCallback =
                    (ppSize, targetSize, offset) => new[] { new CustomPopupPlacement(new Point(targetSize.Width - 17, -0.5 * ppSize.Height), PopupPrimaryAxis.None) };
            }

            // The popup does not follow the window by itself. Nudging the offset on each window
            // move makes it recompute its placement.
            HostingWindow.LocationChanged += (s, a) =>
            {
                var o = pp.HorizontalOffset;
                pp.HorizontalOffset = o + 1; // hack to re-calc popup placement, since popup does not track parent movements (bug!?)
                pp.HorizontalOffset = o;
            };
        }
    }
}
