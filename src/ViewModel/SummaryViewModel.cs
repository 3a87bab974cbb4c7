using System;
using Prism.Licensing;
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The licence summary card: the type of the licence held and how its expiry stands.
    /// </summary>
    public class SummaryViewModel : PropertyNotifyBase
    {
        public enum LicenseTypes
        {
            Trial,
            Commercial
        }

        private readonly LicenseTypes _licenseType;
        /// <summary>
        /// When the licence expires; null for one that doesn't.
        /// </summary>
        private readonly DateTime? _expiration;

        public SummaryViewModel()
        {
            _licenseType = LicenseManagement.Instance.IsTrial ? LicenseTypes.Trial : LicenseTypes.Commercial;
            _expiration = LicenseManagement.Instance.Expiration;
        }

        public bool IsTrial
        {
            get { return _licenseType == LicenseTypes.Trial; }
        }

        /// <summary>
        /// The expiry has passed.
        /// </summary>
        public bool IsExpired
        {
            get { return _expiration.HasValue && _expiration.Value <= DateTime.Now; }
        }

        /// <summary>
        /// The licence expires within the coming seven days.
        /// </summary>
        public bool IsLastWeek
        {
            get { return _expiration.HasValue && !IsExpired && _expiration.Value <= DateTime.Now.AddDays(7); }
        }
    }
}
