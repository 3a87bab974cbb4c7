using System.Net.Sockets;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Prism.Setup.UX.View
{
    public partial class AdvanceUserControl : UserControl
    {
        /// <summary>
        /// Created and cached by InstallationStateToControlConverter for the advanced installation
        /// step.
        /// </summary>
        public AdvanceUserControl()
        {
            this.InitializeComponent();
        }
        Window _hostingWindow;
        public Window HostingWindow
        {
            get
            {
                // Window.GetWindow returns null until the control is attached to a window. A null
                // result is not cached and is looked up again on the next access.
                if (_hostingWindow == null)
                {
                    _hostingWindow = Window.GetWindow(this);
                }
                return _hostingWindow;
            }
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added; the LocationChanged handler is
        /// attached for the popup only the first time.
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
            // The lambda captures this popup, so it is nudged on every move of the hosting window.
            HostingWindow.LocationChanged += (s, a) =>
            {
                // Setting the offset away and back leaves its value unchanged but makes the popup
                // recompute its position relative to the target.
                var o = pp.HorizontalOffset;
                pp.HorizontalOffset = o + 1; // hack to re-calc popup placement, since popup does not track parent movements (bug!?)
                pp.HorizontalOffset = o;
            };
        }
    }
}
