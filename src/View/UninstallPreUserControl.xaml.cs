using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for UninstallPreUserControl.xaml
    /// </summary>
    public partial class UninstallPreUserControl : UserControl
    {
        public UninstallPreUserControl()
        {
            InitializeComponent();
        }
    }
}
