using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarvaNor
{
    /// <summary>
    /// Base for bindable objects: raises PropertyChanged for the names given, and SetValue assigns
    /// a field and notifies only on a real change.
    /// </summary>
    [Serializable]
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyChanged(params string[] names)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            foreach (var name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Two nulls are no change; otherwise the old value's Equals decides.
        /// </summary>
        protected void SetValue<T>(ref T val, T newvalue, [CallerMemberName] string name = null)
        {
            SetValue(ref val, newvalue, new[] { name });
        }

        protected void SetValue<T>(ref T val, T newvalue, params string[] names)
        {
            if (val == null && newvalue == null)
            {
                return;
            }
            if (val == null || newvalue == null || !val.Equals(newvalue))
            {
                val = newvalue;
                NotifyChanged(names);
            }
        }
    }
}
