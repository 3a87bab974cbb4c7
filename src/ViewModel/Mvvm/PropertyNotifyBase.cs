/*
 * Base class for view models that raise INotifyPropertyChanged events. Setters pass their backing
 * field by ref to UpdateOnChangeAndRaise, which stores and notifies only when the value differs.
 * Without explicit names, the calling property's name is filled in; with a name list, one event is
 * raised per name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Prism.Setup.UX.ViewModel.Mvvm
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        protected PropertyNotifyBase()
        {
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region NotifyPropertyChanged

        /// <summary>
        ///     Warns the developer if this object does not have a public property with the specified name.
        ///     This method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Because of the Conditional attribute, calls to this method are removed from builds
            // without DEBUG.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null) Debug.Fail("Invalid property name: " + propertyName);
        }

        /// <summary>
        ///     Signal a property change in the view model
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the delegate into a local first keeps the null check and the call on the
            // same instance, even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        protected virtual void OnPropertiesChanged(IEnumerable<string> pNames)
        {
            // A null list raises nothing; otherwise one event is raised per name, in list order.
            if (pNames != null)
                pNames.ToList().ForEach(pn => OnPropertyChanged(pn));
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when pName is omitted.
        /// </summary>
        protected virtual bool UpdateOnChangeAndRaise<T>(ref T field, T value, [CallerMemberName] string pName = null)
        {
            if (!UpdateOnChange(ref field, value)) return false;
            OnPropertyChanged(pName);
            return true;
        }

        protected virtual bool UpdateOnChangeAndRaise<T>(ref T field, T value, params string[] pNames)
        {
            if (!UpdateOnChange(ref field, value)) return false;
            OnPropertiesChanged(pNames);
            return true;
        }

        private bool UpdateOnChange<T>(ref T field, T value)
        {
            // Returns false when the values are equal, so no event fires: "a" replacing "a" does
            // nothing, and null replacing "x" stores null and returns true.
            if (field == null && value == null) return false;
            if (field != null && field.Equals(value) || value != null && value.Equals(field)) return false;
            field = value;
            return true;
        }

        #endregion NotifyPropertyChanged
    }
}
