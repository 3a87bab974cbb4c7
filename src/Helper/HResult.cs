namespace Prism.Setup.UX.Helper
{
    /// <summary>
    /// Reads the engine's status codes, which are HRESULTs.
    /// </summary>
    public static class HResult
    {
        /// <summary>
        /// True for a success code (zero or above), false for an error code.
        /// </summary>
        public static bool Succeeded(this int status)
        {
            return status >= 0;
        }
    }
}
