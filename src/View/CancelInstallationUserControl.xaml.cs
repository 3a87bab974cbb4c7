/*
 * Code-behind for the cancel-installation view; the constructor only loads the control's XAML
 * through InitializeComponent.
 */
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Prism.Setup.UX.Branding;

namespace Prism.Setup.UX.View
{
    public partial class CancelInstallationUserControl : UserControl
    {
        public CancelInstallationUserControl()
        {
            this.InitializeComponent();
        }
    }
}
