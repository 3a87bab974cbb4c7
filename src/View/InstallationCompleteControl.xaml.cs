/*
 * Code-behind whose only work is loading the markup of the view shown once installation completes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for InstallationCompleteControl.xaml
    /// </summary>
    public partial class InstallationCompleteControl : UserControl
    {
        public InstallationCompleteControl()
        {
            InitializeComponent();
        }
    }
}
