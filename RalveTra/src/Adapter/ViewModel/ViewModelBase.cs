using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveTra.Adapter.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged, DDD.ViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and tells the change, when the value differs.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Tells a change that keeps the value, such as a restart that stays Online.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public abstract void Save();
    }
}
