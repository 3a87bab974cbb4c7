/*
 * Code-behind for the upgrade step. Two buttons move the InstallationViewModel in the DataContext
 * to Applying or AdvanceInstallation, so the DataContext must be that type. At construction, after
 * the XAML has created the checkboxes, an environment variable can pre-tick the three review
 * checkboxes.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for UpgradeUserControl.xaml
    /// </summary>
    public partial class UpgradeUserControl : UserControl
    {
        public UpgradeUserControl()
        {
            InitializeComponent();
            checkForFenbenoDevEnv();
        }
        private void BtnTypicalIstall_Click(object sender, RoutedEventArgs e)
        {
            ((InstallationViewModel)DataContext).State = InstallationState.Applying;
        }
        private void btnAdvance_Click(object sender, RoutedEventArgs e)
        {
            ((InstallationViewModel)DataContext).State = InstallationState.AdvanceInstallation;
        }
        /// <summary>
        /// Any non-blank FENBENO_DEV_ENV value other than "false" or "0" (case-insensitive) ticks
        /// all three boxes; unset, blank, "false" or "0" leaves them as the XAML set them.
        /// </summary>
        private void checkForFenbenoDevEnv()
        {
            System.Diagnostics.Debug.WriteLine("checkForFenbenoDevEnv");
            string isFenbenoDevEnv = System.Environment.GetEnvironmentVariable("FENBENO_DEV_ENV");
            if (!String.IsNullOrWhiteSpace(isFenbenoDevEnv))
            {
                if (String.Equals(isFenbenoDevEnv, "false", StringComparison.InvariantCultureIgnoreCase) || String.Equals(isFenbenoDevEnv, "0", StringComparison.InvariantCultureIgnoreCase))
                    return;
                else
                {
                    IsReleaseNotesReviewed.IsChecked = true;
                    IsUpgradeGuideReviewed.IsChecked = true;
                    IsBackupDone.IsChecked = true;
                }
            }
        }
    }
}
