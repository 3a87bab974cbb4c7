/*
 * Code-behind for the license view, adding keyboard, mouse and focus behaviour on top of its
 * markup. Handlers reach the view model through the commands bound on named buttons, using
 * TryExecute so each command's CanExecute is respected. Focus moves go through TryFocus, which
 * defers them until the dispatcher is idle. The password is pushed into the LicenseViewModel of an
 * InstallationViewModel data context, and a popup gets a custom placement that follows the hosting
 * window when it moves.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for LicenseUserControl.xaml
    /// </summary>
    public partial class LicenseUserControl : UserControl
    {
        private Window _hostingWindow;
        /// <summary>
        /// The window is looked up on first read and cached; a null result is retried on the next
        /// read.
        /// </summary>
        public Window HostingWindow => _hostingWindow ?? (_hostingWindow = Window.GetWindow(this));

        public LicenseUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes canParam to CanExecute and excParam to Execute; a missing button or command, or a
        /// refused CanExecute, makes this do nothing.
        /// </summary>
        void TryExecute(ButtonBase btn, object canParam, object excParam)
        {
            if (btn == null || btn.Command == null || !btn.Command.CanExecute(canParam))
                return;
            btn.Command.Execute(excParam);
        }

        private void TryFocus(UIElement el)
        {
            if (el == null)
                return;

            try
            {
                // SystemIdle priority lets focus land after pending layout and visibility changes
                // are processed; any exception from the dispatch is swallowed.
                WixUx.Dispatcher.BeginInvoke(new System.Action(() => el.Focus()), DispatcherPriority.SystemIdle);
            }
            catch
            {
            }
        }
        
        private void firstBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as UIElement)?.Focus();
        }
        
        private void input_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key submits, running the action button's command with null
            // parameters.
            if (e.Key != Key.Return)
                return;
            TryExecute(actionButton, null, null);
        }

        private void Shader_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on the shading dismisses the error only while the alert is visible.
            if (errAlert.Visibility == Visibility.Visible)
            {
                TryExecute(btnCloseError, null, null);
            }
        }
        

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {
            var pp = sender as Popup;
            if (pp == null || HostingWindow == null)
                return;
            // Attached once: a later Loaded of the same popup adds no second window handler.
            pp.Loaded -= Popup_Loaded;

            if (pp.CustomPopupPlacementCallback == null)
            {
                pp.CustomPopupPlacementCallback = delegate(Size ppSize, Size targetSize, Point offset)
                {
                    // The popup's left edge sits 17 units left of the target's right edge,
                    // vertically centred on the target's top; for example, a 200-wide target and a
                    // 40-high popup give (183, -20).
                    return new[] { new CustomPopupPlacement(new Point(targetSize.Width - 17, -0.5 * ppSize.Height), PopupPrimaryAxis.None) };
                };
            }

            // Nudging HorizontalOffset by one and back makes the popup recompute its position, so
            // it follows the window as it moves; this handler is not detached here.
            HostingWindow.LocationChanged += (s, a) =>
            {
                var xo = pp.HorizontalOffset;
                pp.HorizontalOffset = xo + 1;
                pp.HorizontalOffset = xo;
            };
        }

        /// <summary>
        /// A PasswordBox's password can't be bound, so it is handed to the view model here.
        /// </summary>
        private void inputPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Without a view model of this type, or one with no LicenseViewModel, the typed
            // password is not stored.
            var ivm = DataContext as InstallationViewModel;
            if (ivm != null && ivm.LicenseViewModel != null)
            {
                ivm.LicenseViewModel.Password = inputPassword.Password;
            }
        }

        private void signbox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the sign-in box collapses the serial panel if it is showing.
            if (grdSerial != null && grdSerial.Visibility == Visibility.Visible)
            {
                TryExecute(btnCollapseSerial, null, null);
            }
        }

        void ActivationState_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || !(e.NewValue is bool))
                return;
            // When an element is hidden, only the serial panel moves focus, back to the email box;
            // when an element is shown, each known host focuses its first input.
            if (!((bool)e.NewValue))
            {
                // want to focus login box after closing Licensing Info Bubble
                if (sender == grdSerial)
                    TryFocus(inputEmail);
                return;
            }

            if (sender == fHost)
            {
                TryFocus(fkey);
                return;
            }
            if (sender == nuHost)
            {
                TryFocus(newEmail);
                return;
            }
            if (sender == grdSerial)
            {
                TryFocus(inputSerialNumber);
                return;
            }
            if (sender == siHost)
            {
                TryFocus(inputEmail);
                return;
            }
        }
    }
}
