/*
 * Holds the flags shown on the completion screen, derived from an InstallationViewModel. Assigning
 * ParentVM, directly or through Update or the constructor, recomputes every flag from a fresh
 * AdvancedViewModel built on that parent, and assigning null resets them all to false. Each flag
 * setter raises change notifications, including for the dependent IsAnyAppSupported and
 * NoRebootRequired.
 */
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.ViewModel
{
    public class CompletedViewModel : PropertyNotifyBase
    {
        #region Constructor

        public CompletedViewModel()
        { }
        public CompletedViewModel(InstallationViewModel parentVM)
            : this()
        {
            Update(parentVM);
        }

        #endregion // Constructor

        #region Properties

        #region ParentVM = new ...;

        private InstallationViewModel _parentVM;

        public InstallationViewModel ParentVM
        {
            get { return _parentVM; }
            set
            {
                // The field is stored before Load or Unload runs, because Load reads the parent
                // back through ParentVM.
                UpdateOnChangeAndRaise(ref _parentVM, value, nameof(ParentVM));

                // Load runs on every non-null assignment, so reassigning the same parent
                // recomputes the flags.
                if (value == null)
                    Unload();
                else
                    Load();
            }
        }

        #endregion // ParentVM = new ...;

        #region IsManagerable = new ...;

        private bool _isManagerable;

        public bool IsManagerable
        {
            get { return _isManagerable; }
            // Also raises IsAnyAppSupported because that property is computed from this one.
            private set { UpdateOnChangeAndRaise(ref _isManagerable, value, new[] { nameof(IsManagerable), nameof(IsAnyAppSupported) }); }
        }

        #endregion // IsManagerable = new ...;

        #region IsElastiCubeable = new ...;

        private bool _isElastiCubeable;

        public bool IsElastiCubeable
        {
            get { return _isElastiCubeable; }
            private set { UpdateOnChangeAndRaise(ref _isElastiCubeable, value, nameof(IsElastiCubeable)); }
        }

        #endregion // IsElastiCubeable = new ...;

        #region IsRebootRequired = new ...;

        private bool _isRebootRequired;

        public bool IsRebootRequired
        {
            get { return _isRebootRequired; }
            private set { UpdateOnChangeAndRaise(ref _isRebootRequired, value, new[] { nameof(IsRebootRequired), nameof(NoRebootRequired) }); }
        }

        /// <summary>
        /// Computed inverse with no field of its own; the IsRebootRequired setter raises its
        /// notification.
        /// </summary>
        public bool NoRebootRequired
        {
            get { return !_isRebootRequired; }
        }

        #endregion // IsRebootRequired = new ...;

        #region IsStudioable = new ...;

        private bool _isStudioable;

        public bool IsStudioable
        {
            get { return _isStudioable; }
            private set { UpdateOnChangeAndRaise(ref _isStudioable, value, new[] { nameof(IsStudioable), nameof(IsAnyAppSupported) }); }
        }

        #endregion // IsStudioable = new ...;

        #region IsWebable = new ...;

        private bool _isWebable;

        public bool IsWebable
        {
            get { return _isWebable; }
            private set { UpdateOnChangeAndRaise(ref _isWebable, value, new[] { nameof(IsWebable) }); }
        }

        #endregion // IsWebable = new ...;

        #region IsAnyAppSupported = new ...;

        /// <summary>
        /// True when the manager or studio flag is set; web support alone does not count.
        /// </summary>
        public bool IsAnyAppSupported
        {
            get { return IsManagerable || IsStudioable; }
        }

        #endregion // IsAnyAppSupported = new ...;

        #endregion // Properties

        #region Methods

        public void Update(InstallationViewModel parentVM)
        {
            ParentVM = parentVM;
        }

        private void Load()
        {
            var parent = ParentVM;
            if (parent == null) return;

            // The AdvancedViewModel is built per load and only read, so the flags are a snapshot
            // taken at assignment and do not follow later changes.
            AdvancedViewModel adv = new AdvancedViewModel(parent);
            IsManagerable = adv.IsElatiCubeManagerSelected;
            IsStudioable = adv.IsDesktopSupported;
            IsWebable = adv.IsWebSupported;
            // True if any of the manager, server console or server selections is set; for example,
            // only a server selection still makes it true.
            IsElastiCubeable = adv.IsElatiCubeManagerSelected || adv.IsServerConsoleSelected || adv.IsServerSupported;
            IsRebootRequired = parent.RebootRequired;
        }
        private void Unload()
        {
            // Clears every flag, so a null parent leaves IsAnyAppSupported false and
            // NoRebootRequired true.
            IsElastiCubeable = false;
            IsManagerable = false;
            IsStudioable = false;
            IsWebable = false;
            IsRebootRequired = false;
        }

        #endregion // Methods
    }
}
