/*
 * Code-behind whose only work is loading the markup of the view shown when installation fails.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for InstallationFailedUserControl.xaml
    /// </summary>
    public partial class InstallationFailedUserControl : UserControl
    {
        public InstallationFailedUserControl()
        {
            InitializeComponent();
        }
    }
}
