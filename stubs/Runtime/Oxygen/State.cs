// Stand-in for the product runtime's licence-service states (Prism.Runtime.Base.Oxygen), written
// from the setup's component checks.
namespace Prism.Runtime.Base.Oxygen.OxygenLicensing
{
    /// <summary>
    /// What the licence service answers; OxigenDown when it can't be reached.
    /// </summary>
    public enum State
    {
        OxigenDown,
        NotLicensed,
        Licensed,
        Expired
    }
}
