namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The setup's steps, from detection to the end of the run.
    /// </summary>
    public enum InstallationState
    {
        None,
        Initializing,
        PreWelcomeScreen,
        Registration,
        DetectedAbsent,
        DetectedNewer,
        DetectedPresent,
        AdvanceInstallation,
        ProceedInstallation,
        Applying,
        Applied,
        Checking,
        Failed,
        Cancel,
        Uninstall,
        Uninstalling,
        Uninstaled,
        Closed
    }
}
