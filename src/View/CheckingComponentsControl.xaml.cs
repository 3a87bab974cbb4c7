/*
 * Code-behind for the component-checking view; the constructor only loads the control's XAML
 * through InitializeComponent.
 */
using System.Net.Sockets;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Prism.Setup.UX.View
{
    public partial class CheckingComponentsControl : UserControl
    {
        public CheckingComponentsControl()
        {
            this.InitializeComponent();
        }
    }
}
