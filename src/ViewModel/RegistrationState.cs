using System;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The licence step's panels, one bit each, so that converters can combine them.
    /// </summary>
    [Flags]
    public enum RegistrationState
    {
        CloudEntry = 1,
        SignIn = 2,
        NewUser = 4,
        FireWalled = 8,
        SerialNumber = 16,
        Summary = 32,
        ExpiredMessage = 64,
        Message = 128,
        Back = 256,
        Consent = 512
    }
}
