using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for UninstallingUserControl.xaml
    /// </summary>
    public partial class UninstallingUserControl : UserControl
    {
        public UninstallingUserControl()
        {
            InitializeComponent();
        }
    }
}
