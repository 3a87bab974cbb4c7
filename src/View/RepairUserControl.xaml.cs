using System.Windows;
using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for RepairUserControl.xaml
    /// </summary>
    public partial class RepairUserControl : UserControl
    {
        /// <summary>
        /// Repair view. It has no code-behind logic beyond loading its markup.
        /// </summary>
        public RepairUserControl()
        {
            InitializeComponent();
        }
    }
}
