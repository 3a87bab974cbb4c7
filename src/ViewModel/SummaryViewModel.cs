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

        private LicenseTypes _licenseType;
        private DateTime? _expiration;

        public SummaryViewModel()
        {
            _licenseType = LicenseManagement.Instance.IsTrial ? LicenseTypes.Trial : LicenseTypes.Commercial;
            _expiration = LicenseManagement.Instance.Expiration;
        }

        public LicenseTypes LicenseType
        {
            get { return _licenseType; }
            set { UpdateOnChangeAndRaise(ref _licenseType, value, "LicenseType", "IsTrial"); }
        }

        /// <summary>
        /// When the licence expires; null for one that doesn't.
        /// </summary>
        public DateTime? Expiration
        {
            get { return _expiration; }
            set { UpdateOnChangeAndRaise(ref _expiration, value, "Expiration", "IsExpired", "IsLastWeek"); }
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
