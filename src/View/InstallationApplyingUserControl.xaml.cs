/*
 * Code-behind that loads the markup of the view shown while installation is applied and exposes
 * the window hosting it.
 */
using Prism.Setup.UX.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for InstallationApplyingControl.xaml
    /// </summary>
    public partial class InstallationApplyingControl : UserControl
    {
        private Window _hostingWindow;
        /// <summary>
        /// The window is looked up on first read and cached; a null result is not cached, so later
        /// reads retry the lookup.
        /// </summary>
        public Window HostingWindow => _hostingWindow ?? (_hostingWindow = Window.GetWindow(this));
        
        public InstallationApplyingControl()
        {
            InitializeComponent();
        }

    }
}
